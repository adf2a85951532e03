/*
 * Shows a message text under a title, and OK just closes the window; WindowDisplayText derives
 * from it.
 */
using System.Windows;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowMessage.xaml
    /// </summary>
    public partial class WindowMessage : Window
    {
        public WindowMessage(string message, string title)
        {
            InitializeComponent();
            textBoxMessage.Text = message;
            Title = title;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
