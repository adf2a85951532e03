/*
 * Shows the file server login dialog: the caller can preset loginDetails, show the window, and
 * read the same object back after DialogResult becomes true.
 */
using System.Windows;

namespace Module_DataManager
{
    /// <summary>
    /// Interaction logic for WindowLogin.xaml
    /// </summary>
    public partial class WindowLogin : Window
    {
        public LoginDetails loginDetails = new LoginDetails();

        public WindowLogin()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(WindowLogin_Loaded);
        }

        void WindowLogin_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = loginDetails;
            // PasswordBox.Password cannot be data bound, so it is copied in by hand here and
            // copied back in buttonOk_Click.
            passwordBox.Password = loginDetails.Password;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            loginDetails.Password = passwordBox.Password;
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
            // returns true.
            this.DialogResult = true;
        }
    }
}
