/*
 * Holds one process-wide snapshot of the client's licenses, known modules, user credentials and
 * seen clients, and answers whether a module is licensed. Each query first treats the "Basic
 * Solutions" group as always licensed. It then searches LicenseCollection for a license whose
 * Product equals the module's name or group, optionally limited by a date window. The string
 * overloads look the module up by name in ClientModules and delegate to the ModuleMetaData
 * overloads, so both collections must be filled before those overloads give meaningful answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib.HelperCode;

namespace ClientServerLib
{
    public sealed class CredentialsAndLicenses
    {
        /// <summary>
        /// Created eagerly by the static initializer through the private constructor, so every
        /// caller of Instance shares this one object and its collections.
        /// </summary>
        static readonly CredentialsAndLicenses instance = new CredentialsAndLicenses();

        public static CredentialsAndLicenses Instance
        {
            get 
            {
                return instance;
            }
        }

        private CredentialsAndLicenses()
        {
        }

        // public variables that contain a snapshot of the client's
        // credentials and licenses.  These parameters are passed
        // to and from the main module, and other modules based on
        // a possible update that occurs that may cause the display
        // to show credentials, licenses, and available modules
        public bool LicenseExists( ModuleMetaData metaData )
        {
            if ( metaData.ModuleGroup == "Basic Solutions" ) return true;
            // A null LicenseCollection means no licenses were loaded, so any module outside Basic
            // Solutions is reported as unlicensed.
            if ( LicenseCollection == null ) return false;
            License associatedLicense = LicenseCollection
                .Where( c => c.Product == metaData.ModuleName || c.Product == metaData.ModuleGroup )
                .FirstOrDefault();
            return ( associatedLicense != null );
        }

        public bool LicenseExists( string productName )
        {
            // Several entries may share a module name; the first licensed one ends the search, and
            // no match at all returns false. ClientModules must not be null here, or the foreach
            // throws.
            foreach (ModuleMetaData moduleMetaData in ClientModules.Values)
            {
                if (moduleMetaData.ModuleName == productName)
                {
                    if (LicenseExists(moduleMetaData))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool LicenseExistsAndIsCurrent( ModuleMetaData metaData )
        {
            if ( metaData.ModuleGroup == "Basic Solutions" ) return true;
            if ( LicenseCollection == null ) return false;
            // End.AddDays(1) keeps a license current for one day past End: with End at midnight of
            // a day, it stays current until midnight of the following day.
            License associatedLicense = LicenseCollection
                .Where( c => ( c.Product == metaData.ModuleName || c.Product == metaData.ModuleGroup ) && ( c.Start <= DateTime.Now && c.End.AddDays(1) >= DateTime.Now ) )
                .FirstOrDefault();
            return ( associatedLicense != null );
        }

        public bool LicenseExistsAndIsCurrent(string productName)
        {
            foreach (ModuleMetaData moduleMetaData in ClientModules.Values)
            {
                if (moduleMetaData.ModuleName == productName)
                {
                    if (LicenseExistsAndIsCurrent(moduleMetaData))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same test as LicenseExistsAndIsCurrent, but against the supplied date
        /// instead of the current time.
        /// </summary>
        public bool LicenseDatesMatch( ModuleMetaData metaData, DateTime match )
        {
            if ( metaData.ModuleGroup == "Basic Solutions" ) return true;
            if ( LicenseCollection == null ) return false;
            License associatedLicense = LicenseCollection
                .Where( c => ( c.Product == metaData.ModuleName || c.Product == metaData.ModuleGroup ) && ( c.Start <= match && c.End.AddDays(1) >= match ) )
                .FirstOrDefault();
            return ( associatedLicense != null );
        }


        public List<License> LicenseCollection { get { return _licenseCollection; } set { if ( _licenseCollection != value ) _licenseCollection = value; } }
        public Dictionary<string, ModuleMetaData> ClientModules { get { return _clientModules; } set { _clientModules = value; } }
        public CredentialDetails UserCredentials { get { return _userCredentials; } set { _userCredentials = value; } }
        public List<PidNamePair> SeenClients { get { return _seenClients; } set { if ( _seenClients != value ) _seenClients = value; } }

        List<License> _licenseCollection;
        Dictionary<string, ModuleMetaData> _clientModules = new Dictionary<string, ModuleMetaData>();
        public CredentialDetails _userCredentials;
        List<PidNamePair> _seenClients = new List<PidNamePair>();
    }
}
