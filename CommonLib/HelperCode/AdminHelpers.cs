using System.Security.Principal;

namespace CommonLib.HelperCode
{
    public static class AdminHelpers
    {
        /// <summary>
        /// True when the current user runs with the rights of the local Administrators group.
        /// </summary>
        public static bool IsUserInAdminGroup()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
