using ClientServerLib;
using CommonLib.HelperCode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using License = ClientServerLib.License;

namespace CalmeRia.HelperCode
{
    public class ModuleSetup
    {
        #region [Paths] - (statics)
        /// <summary>
        /// <root>\Program\v<version>, where BralaZa Gateway.exe and the installer are
        /// </summary>
        public static string ProgramPath
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// <root>\Modules, a folder per installed module
        /// </summary>
        public static string ClientModulesPath
        {
            get { return Path.Combine(Directory.GetParent(Directory.GetParent(ProgramPath).FullName).FullName, "Modules"); }
        }
        #endregion //[Paths] - (statics)

        #region [Modules and licences] - (statics)
        /// <summary>
        /// Read the installed modules (<modulesPath>\<ModuleName>\*.xml) and the licences of the licence area
        /// into CredentialsAndLicenses, and mark each module that may run as Licensed; list the print templates of VA Resources
        /// </summary>
        public static void ScanModules(string clientModulesPath, string licenseAreaPath)
        {
            Dictionary<string, ModuleMetaData> clientModules = new Dictionary<string, ModuleMetaData>();
            List<License> licenseCollection = new List<License>();

            //the licences are encrypted with the username, so without one nothing can be read
            if (CredentialsAndLicenses.Instance.UserCredentials != null && Directory.Exists(licenseAreaPath))
            {
                licenseCollection.AddRange(LicenseHelpers.ScanForLicenses(licenseAreaPath, CredentialsAndLicenses.Instance.UserCredentials.Username).Keys);
            }
            CredentialsAndLicenses.Instance.LicenseCollection = licenseCollection;

            if (Directory.Exists(clientModulesPath))
            {
                foreach (string moduleFolder in Directory.GetDirectories(clientModulesPath))
                {
                    foreach (string metaDataFile in Directory.GetFiles(moduleFolder, "*.xml"))
                    {
                        string error;
                        ModuleMetaData moduleMetaData = ModuleMetaDataHelpers.LoadModuleMetaData(metaDataFile, out error);
                        if (moduleMetaData != null && !string.IsNullOrEmpty(moduleMetaData.Executable))
                        {
                            string exePath = Path.Combine(moduleFolder, moduleMetaData.Executable);
                            if (File.Exists(exePath))
                            {
                                moduleMetaData.Licensed = CredentialsAndLicenses.Instance.LicenseExistsAndIsCurrent(moduleMetaData);
                                clientModules[exePath] = moduleMetaData;
                            }
                        }
                    }
                }
            }
            CredentialsAndLicenses.Instance.ClientModules = clientModules;

            //the print templates the modules load come with the VA Resources module
            string printTemplatesPath = Path.Combine(clientModulesPath, "VA Resources", "Resources", "PrintTemplates");
            GlobalProperties.Instance.PageTemplates = new ObservableCollection<string>(Directory.Exists(printTemplatesPath) ? Directory.GetFiles(printTemplatesPath, "*.xaml").Select(Path.GetFileNameWithoutExtension) : new string[0]);
            if (string.IsNullOrEmpty(GlobalProperties.Instance.SelectedPageTemplate) && GlobalProperties.Instance.PageTemplates.Count > 0)
            {
                GlobalProperties.Instance.SelectedPageTemplate = GlobalProperties.Instance.PageTemplates[0];
            }
        }

        /// <summary>
        /// How to start a module: its exe with the pipe to talk back on and the current selection
        /// </summary>
        public static ProcessStartInfo ModuleStartInfo(string exePath, string serverPipeName)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
            startInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
            startInfo.ArgumentList.Add("server=" + serverPipeName);
            startInfo.ArgumentList.Add("datapath=" + GlobalProperties.Instance.VADataPath);
            startInfo.ArgumentList.Add("lastgrower=" + GlobalProperties.Instance.LastGrower);
            startInfo.ArgumentList.Add("lastfarm=" + GlobalProperties.Instance.LastFarm);
            startInfo.ArgumentList.Add("lastfield=" + GlobalProperties.Instance.LastField);
            if (CredentialsAndLicenses.Instance.UserCredentials != null)
            {
                startInfo.ArgumentList.Add("username=" + CredentialsAndLicenses.Instance.UserCredentials.Username);
            }
            return startInfo;
        }
        #endregion //[Modules and licences] - (statics)
    }
}
