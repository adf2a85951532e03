using System;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// A user's login name and password.
    /// </summary>
    [Serializable]
    public class CredentialDetails
    {
        /// <summary>
        /// Both values are serialized with the object, as the [Serializable] mark allows.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
