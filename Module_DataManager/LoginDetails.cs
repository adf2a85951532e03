namespace Module_DataManager
{
    /// <summary>
    /// What WindowLogin asks for: the file server account
    /// </summary>
    public class LoginDetails
    {
        public string Username { get; set; }
        /// <summary>
        /// WindowLogin copies this to and from its PasswordBox by hand.
        /// </summary>
        public string Password { get; set; }
        public bool RememberPassword { get; set; }
    }
}
