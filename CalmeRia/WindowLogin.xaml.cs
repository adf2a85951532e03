/*
 * A login dialog that copies the entered credentials into the shared CredentialsAndLicenses
 * instance when the user confirms. OK is enabled only while both username and password are
 * non-blank after trimming, and Cancel closes without storing anything.
 */
using ClientServerLib;
using CommonLib.HelperCode;
using System;
using System.Windows;
using System.Windows.Input;
using CalmeRia.Controls;

namespace CalmeRia
{
    /// <summary>
    /// Interaction logic for WindowLogin.xaml
    /// </summary>
    public partial class WindowLogin : Window
    {
        #region [Constructor] - (public)
        public WindowLogin()
        {
            InitializeComponent();
            loginDetails.RequestSubmitEvent += new LoginDetails.RequestSubmitHandler(loginDetails_RequestSubmitEvent);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/ImageLib;component/icons/lockclosed.png"));
        }

        /// <summary>
        /// Moves focus to OK when the embedded login control asks to submit.
        /// </summary>
        void loginDetails_RequestSubmitEvent(object sender, bool submit)
        {
            buttonOk.Focus();
        }

        #endregion //[Constructor] - (public)

        #region [Command Definitions]
        public static RoutedUICommand OKCommand = new RoutedUICommand("OKCommand", "OKCommand", typeof(WindowLogin));

        private void OKCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Whitespace is trimmed before storing, matching the check in OKCommandCanExecute.
            loginDetails.UserCredentials.Username = loginDetails.UserCredentials.Username.Trim();
            loginDetails.UserCredentials.Password = loginDetails.UserCredentials.Password.Trim();

            // The control's credentials object itself is handed to the shared instance.
            CredentialsAndLicenses.Instance.UserCredentials = loginDetails.UserCredentials;
            this.Close();
        }

        private void OKCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null checks come first, so Trim is never called on a null value.
            e.CanExecute = loginDetails.UserCredentials.Username != null
                            && loginDetails.UserCredentials.Username.Trim().Length > 0 
                            && loginDetails.UserCredentials.Password != null
                            && loginDetails.UserCredentials.Password.Trim().Length > 0;
        }

        public static RoutedUICommand CancelCommand = new RoutedUICommand("CancelCommand", "CancelCommand", typeof(WindowLogin));

        private void CancelCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// CanExecute partner of the Cancel command, sharing its name through overloading. Cancel
        /// is never disabled.
        /// </summary>
        private void CancelCommandHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion //[Command Definitions]
    }
}
