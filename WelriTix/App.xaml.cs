/*
 * Acts as a launcher. On startup it looks in the "Program" folder beside its own executable for
 * subfolders that hold "BralaZa Gateway.exe". It keeps those whose folder names parse as versions,
 * starts the executable from the highest one, and then shuts itself down. Application_Startup
 * drives the search and reports each failure in a message box. GetLatestVersionFolder calls
 * PruneVersionFolders to filter the names and then picks the maximum. The folder-name
 * normalisation is repeated in both helpers and must stay identical, or a folder kept by pruning
 * could fail to parse during the comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Diagnostics;

namespace WelriTix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Whichever branch is taken, the Shutdown call at the end runs afterwards, so the launcher
        /// never stays open once it has started the program or shown an error.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // This outer handler catches anything not handled below, such as file-system errors
            // while listing folders or reading the process path.
            try
            {
                // look for selected version folder in application folder
                string curFolderPath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                // The search root is derived from the launcher's own executable location rather
                // than the working directory, so the result does not depend on where it was
                // started from.
                string vaFolderPath = System.IO.Path.Combine(curFolderPath, "Program");
                if (Directory.Exists(vaFolderPath))
                {
                    // Add the found directories to a list to work with.
                    List<string> listOfFolders = new List<string>(Directory.GetDirectories(vaFolderPath));
                    if (listOfFolders.Count > 0)
                    {
                        // go through the found folders for an exe and store just the valid ones
                        List<string> listOfVerifiedFolders = new List<string>();
                        foreach(string folder in listOfFolders)
                        {
                            // Only the top level of each folder is searched, so an executable in a
                            // nested subfolder does not make its folder qualify.
                            string[] filesWithTheProperFilenames = Directory.GetFiles(folder, "BralaZa Gateway.exe");
                            if (filesWithTheProperFilenames.Length >= 1)
                            {
                                listOfVerifiedFolders.Add(folder);
                            }
                        }
                        // Attempt to run from the valid folder
                        if (listOfVerifiedFolders.Count > 0)
                        {
                            // Pick the folder with the highest version number.
                            string latestVersion = GetLatestVersionFolder(listOfVerifiedFolders);
                            try
                            {
                                Process.Start(System.IO.Path.Combine( latestVersion,"BralaZa Gateway.exe"));
                            }
                            catch (Exception exp)
                            {
                                MessageBox.Show("There was a problem when attempting to start the program." + System.Environment.NewLine + exp.Message);
                            }
                        }
                        else
                        {
                            MessageBox.Show("You do not appear to have a valid install on this computer as I cannot find an executable for the program.");
                        }
                    }
                    else
                    {
                        MessageBox.Show("You do not appear to have a valid install on this computer as I cannot find a version folder for the program.");
                    }
                }
                else
                {
                    MessageBox.Show("You do not appear to have a valid install on this computer as I cannot find the program folder.");
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show("How embarrassing. It is over before it's begun. There was some problem when attempting to load the program." + System.Environment.NewLine + exp.Message);
            }
            Application.Current.Shutdown();
        }

        private string GetLatestVersionFolder(List<string> listOfVerifiedFolders)
        { // assumption: at least 1 string is available as it is checked in the calling method
            // Folders whose names are not versions are dropped first; if none remain, the empty
            // string is returned instead of a folder path.
            listOfVerifiedFolders = PruneVersionFolders(listOfVerifiedFolders);
            if (listOfVerifiedFolders.Count == 0)
            {
                return string.Empty;
            }
            string latestVersion = listOfVerifiedFolders[0];
            if (listOfVerifiedFolders.Count > 1)
            {
                // Get the version of the first folder to start comparing with.
                string firstFolderVersion = System.IO.Path.GetFileName(listOfVerifiedFolders[0]);
                if (firstFolderVersion == "0")
                {
                    firstFolderVersion = "0.0.0.0";
                }
                // One leading "v" or "V" is stripped, so a folder named "v1.10" parses as 1.10.
                if (firstFolderVersion.ToLowerInvariant().StartsWith("v"))
                {
                    firstFolderVersion = firstFolderVersion.Remove(0, 1);
                }
                Version existingVersion = new Version(firstFolderVersion);
                // Loop through all the folders and see if there are greater version numbers folders.
                foreach (string folderPath in listOfVerifiedFolders)
                {
                    string folderVersion = System.IO.Path.GetFileName(folderPath);
                    if (folderVersion == "0")
                    {
                        folderVersion = "0.0.0.0";
                    }
                    if (folderVersion.ToLowerInvariant().StartsWith("v"))
                    {
                        folderVersion = folderVersion.Remove(0, 1);
                    }
                    Version newVersion = new Version(folderVersion);
                    switch (newVersion.CompareTo(existingVersion))
                    {
                        case 1:
                            latestVersion = folderPath;
                            existingVersion = (Version)newVersion.Clone();
                            break;
                        case -1:
                            break;
                        case 0:
                            break;
                        default:
                            break;
                    }
                }
            }
            // At this point latestVersion is the folder with the highest version number.
            return latestVersion;
        }
        
        /// <summary>
        /// Returns, in their original order, the folders whose names construct a Version after the
        /// same normalisation used for the comparison.
        /// </summary>
        private List<string> PruneVersionFolders(List<string> listOfVerifiedFolders)
        {
            List<string> onlyVersionedFolders = new List<string>();
            foreach (string folderPath in listOfVerifiedFolders)
            {
                string folderName = System.IO.Path.GetFileName(folderPath);
                if (folderName == "0")
                {
                    folderName = "0.0.0.0";
                }
                if (folderName.ToLowerInvariant().StartsWith("v"))
                {
                    folderName = folderName.Remove(0, 1);
                }
                try
                {
                    // The Version is built only to test parsing and is then discarded. Non-numeric
                    // parts raise FormatException, and fewer than two or more than four parts
                    // raise ArgumentException. Negative parts raise ArgumentOutOfRangeException,
                    // which is an ArgumentException, and values beyond Int32 raise
                    // OverflowException, so each such folder is skipped silently.
                    new Version(folderName);
                    onlyVersionedFolders.Add(folderPath);
                }
                catch (FormatException)
                {
                }
                catch (ArgumentException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            return onlyVersionedFolders;
        }
    }

}
