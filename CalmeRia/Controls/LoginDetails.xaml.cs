/*
 * Login form whose text boxes write straight into one CredentialDetails object as the user types,
 * so UserCredentials always holds the boxes' current content. Pressing Enter in the password box
 * raises RequestSubmitEvent with true.
 */
using CommonLib.HelperCode;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalmeRia.Controls
{
    /// <summary>
    /// Interaction logic for LoginDetails.xaml
    /// </summary>
    public partial class LoginDetails : UserControl
    {
        #region [events] - (public)
        public delegate void RequestSubmitHandler(object sender, bool submit);
        public event RequestSubmitHandler RequestSubmitEvent;
        #endregion //[events] - (public)

        #region [Constructor] - (public)
        public LoginDetails()
        {
            InitializeComponent();
            textBoxUsername.Focus();
        }
        #endregion //[Constructor] - (public)

        #region [Properties] - (public)
        /// <summary>
        /// One instance lives as long as the control, and the getter hands out that same object, so
        /// a caller holding it sees every later keystroke.
        /// </summary>
        private CredentialDetails _userCredentials = new CredentialDetails();
        public CredentialDetails UserCredentials
        {
            get { return _userCredentials; }
        }
        #endregion //[Properties] - (public)

        #region [Handlers] - (private)
        private void textBoxUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every change, including clearing the box, which stores an empty username.
            _userCredentials.Username = textBoxUsername.Text;
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _userCredentials.Password = passwordBox.Password;
        }

        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter in the password box submits; other keys, or Enter with no subscriber, do
            // nothing.
            if (e.Key == Key.Enter && RequestSubmitEvent != null)
            {
                RequestSubmitEvent(this, true);
            }
        }
        #endregion //[Handlers] - (private)
    }
}
