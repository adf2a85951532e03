/*
 * Loads License objects from encrypted license files on disk, either every .lic file in a folder
 * or one named file, using the given password.
 */
using System.Collections.Generic;
using System.IO;

namespace ClientServerLib
{
    public static class LicenseHelpers
    {
        public static Dictionary<License, string> ScanForLicenses( string licenseAreaPath, string password )
        {
            List<string> allFiles = new List<string>( Directory.GetFiles( licenseAreaPath, "*.lic" ) );
            Dictionary<License, string> licenses = new Dictionary<License, string>();
            foreach ( string path in allFiles )
            {
                string encryptedText = File.ReadAllText( path );
                string errorStatus = string.Empty;
                License newLicense = LicenseCryptography.GetLicenseFromEncryptedText( encryptedText, password, out errorStatus );
                // Files that fail to decrypt or parse are skipped silently. Because License keeps
                // reference equality, identical licenses found in two files become two separate
                // entries.
                if ( errorStatus.Length <= 0 )
                    licenses.Add( newLicense, path );

            }
            return licenses;
        }

        public static License GetLicenseFromFile( string filename, string password )
        {
            // Read errors from File.ReadAllText still throw; only decryption and XML errors turn
            // into a null result.
            string encryptedText = File.ReadAllText( filename );
            string errorStatus = string.Empty;
            License license = LicenseCryptography.GetLicenseFromEncryptedText( encryptedText, password, out errorStatus );
            if ( errorStatus.Length > 0 )
                return null;
            return license;
        }

    }
}
