/*
 * Plain serializable containers that pair a user name and product with a license string, and group
 * several such entries in one list.
 */
using System;
using System.Collections.Generic;

namespace ClientServerLib
{
    [Serializable]
    public class LicenseFile
    {
        public LicenseFile() { }

        public LicenseFile(string username, string product, string license)
        {
            this.Username = username;
            this.Product = product;
            this.License = license;
        }

        public string Username { get; set; }
        public string Product { get; set; }
        public string License { get; set; }
    }

    [Serializable]
    public class LicenseFiles
    {
        /// <summary>
        /// Licenses starts as an empty list, so callers can add entries without a null check.
        /// </summary>
        public LicenseFiles()
        {
            Licenses = new List<LicenseFile>();
        }

        public List<LicenseFile> Licenses { get; set; }
    }
}
