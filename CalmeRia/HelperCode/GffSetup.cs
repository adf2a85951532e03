/*
 * Resolves the data root folder and picks a default grower, farm and field for the application.
 * The root is kept in GlobalProperties.Instance.VADataPath and is chosen through a folder dialog
 * whenever it is missing. Growers are the subfolders of the root and farms are the subfolders of a
 * grower, both skipping names that start with "DDS_". When either level is empty, the user can
 * create a grower and farm through WindowAddGrowerAndFarm, and the matching folders are created on
 * disk.
 */
using CommonLib.HelperCode;
using CommonLib.HelperCode.IO;
using CommonWindows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using WinForms = System.Windows.Forms;

namespace CalmeRia.HelperCode
{
    public class GffSetup
    {
        #region [Grower, Farm, Field] - (statics)
        /// <summary>
        /// Returns (grower, farm, field) as folder names, not full paths. The field is "All
        /// fields", and grower or farm stay empty when nothing is found or created.
        /// </summary>
        public static Tuple<string, string, string> GetDefaultGffInfo(string rootDataPath, Window parentWindow)
        {
            Tuple<string, string, string> returnVal = new Tuple<string, string, string>("", "", "All fields");

            //search for root data path, if not found launch user to find it
            while (!Directory.Exists(rootDataPath))
            {
                // A cancelled dialog returns an empty string, which Directory.Exists rejects, so
                // the loop keeps asking until an existing folder is chosen. Each answer is stored
                // globally as it is made.
                rootDataPath = ChooseDataDirectory();
                GlobalProperties.Instance.VADataPath = rootDataPath;
            }

            //find a some grower
            List<string> growerRootPaths = FindAllGrowers(rootDataPath);
            // The first grower returned by the directory listing becomes the default.
            // Directory.GetDirectories does not promise any order.
            if (growerRootPaths.Count > 0)
            {
                returnVal = new Tuple<string, string, string>(growerRootPaths[0], returnVal.Item2, returnVal.Item3);

                //find a some farms
                List<string> farmRootPaths = FindAllFarms(Path.Combine(rootDataPath, growerRootPaths[0]));

                // The farm search runs only under the chosen grower, so farms under other growers
                // are not considered.
                if (farmRootPaths.Count > 0)
                {
                    returnVal = new Tuple<string, string, string>(returnVal.Item1, farmRootPaths[0], returnVal.Item3);
                }
                else
                {
                    if (MessageBox.Show("Parts of this software rely on you to have an appropriate Grower / Farm folder structure present under the root data path. Right now it seems that you have no Farm folders present." + Environment.NewLine + Environment.NewLine + "Would you like to manually add a farm now?" + Environment.NewLine + Environment.NewLine + "[These can also be created by importing data (Data >> Farm Import and Export) or by downloading data (Data >> Data Manager)]",
                                                "",
                                                MessageBoxButton.YesNo)
                        == MessageBoxResult.Yes)
                    {
                        //show the add grower&farm window
                        WindowAddGrowerAndFarm addEditGrowerAndFarm = new WindowAddGrowerAndFarm() { Grower = returnVal.Item1 };
                        // The dialog is modal and owned by parentWindow. It comes prefilled with
                        // the grower already found, so the user can reuse that grower or type
                        // another.
                        addEditGrowerAndFarm.Owner = parentWindow;
                        addEditGrowerAndFarm.ShowInTaskbar = false;
                        addEditGrowerAndFarm.ShowDialog();
                        if (!addEditGrowerAndFarm.IsCancelled)
                        {
                            //these should have new names
                            if (!string.IsNullOrWhiteSpace(addEditGrowerAndFarm.Grower)
                                && !string.IsNullOrWhiteSpace(addEditGrowerAndFarm.Farm))
                            {
                                // Both names must be non-blank and valid file names before any
                                // folder is created. Otherwise only a message is shown and the
                                // tuple keeps its earlier values.
                                if (FileIoHelpers.StringIsValidFilename(addEditGrowerAndFarm.Grower)
                                    && FileIoHelpers.StringIsValidFilename(addEditGrowerAndFarm.Farm))
                                {
                                    // Each folder is created only if missing, so choosing an
                                    // existing grower just adds the farm beneath it.
                                    if (!Directory.Exists(Path.Combine(rootDataPath, addEditGrowerAndFarm.Grower)))
                                    {
                                        Directory.CreateDirectory(Path.Combine(rootDataPath, addEditGrowerAndFarm.Grower)); //create the grower directory
                                    }

                                    if (!Directory.Exists(Path.Combine(rootDataPath, addEditGrowerAndFarm.Grower, addEditGrowerAndFarm.Farm)))
                                    {
                                        Directory.CreateDirectory(Path.Combine(rootDataPath, addEditGrowerAndFarm.Grower, addEditGrowerAndFarm.Farm)); //create the farm sub-directory
                                    }
                                    // The tuple takes the names the user entered, which may differ
                                    // from the grower found earlier.
                                    returnVal = new Tuple<string, string, string>(addEditGrowerAndFarm.Grower, addEditGrowerAndFarm.Farm, returnVal.Item3);
                                }
                                else
                                {
                                    MessageBox.Show("Either your grower or farm name contains characters that are unacceptable as a folder name in windows! If you have an issue with this don't talk to me, take it up with Bill Gates...");
                                }
                            }
                            else
                            {
                                MessageBox.Show("You left out the grower or the farm? Oh well, we'll skip that step then...");
                            }
                        }
                    }
                }
            }
            else
            {
                // With no grower folders at all, the same flow runs with an empty dialog, and both
                // levels are created from the user's input.
                if (MessageBox.Show("Parts of this software rely on you to have an appropriate Grower / Farm folder structure present under the root data path. Right now it seems that you have no Grower folders present." + Environment.NewLine + Environment.NewLine + "Would you like to manually add a grower and farm now?" + Environment.NewLine + Environment.NewLine + "[These can also be created by importing data (Data >> Farm Import and Export) or by downloading data (Data >> Data Manager)]",
                                                "",
                                                MessageBoxButton.YesNo)
                    == MessageBoxResult.Yes)
                {
                    //show the add grower&farm window
                    WindowAddGrowerAndFarm addEditGrowerAndFarm = new WindowAddGrowerAndFarm();
                    addEditGrowerAndFarm.Owner = parentWindow;
                    addEditGrowerAndFarm.ShowInTaskbar = false;
                    addEditGrowerAndFarm.ShowDialog();
                    if (!addEditGrowerAndFarm.IsCancelled)
                    {
                        //these should have new names
                        if (!string.IsNullOrWhiteSpace(addEditGrowerAndFarm.Grower)
                            && !string.IsNullOrWhiteSpace(addEditGrowerAndFarm.Farm))
                        {
                            if (FileIoHelpers.StringIsValidFilename(addEditGrowerAndFarm.Grower)
                                && FileIoHelpers.StringIsValidFilename(addEditGrowerAndFarm.Farm))
                            {
                                if (!Directory.Exists(Path.Combine(rootDataPath, addEditGrowerAndFarm.Grower)))
                                {
                                    Directory.CreateDirectory(Path.Combine(rootDataPath, addEditGrowerAndFarm.Grower)); //create the grower directory
                                }

                                if (!Directory.Exists(Path.Combine(rootDataPath, addEditGrowerAndFarm.Grower, addEditGrowerAndFarm.Farm)))
                                {
                                    Directory.CreateDirectory(Path.Combine(rootDataPath, addEditGrowerAndFarm.Grower, addEditGrowerAndFarm.Farm)); //create the farm sub-directory
                                }
                                returnVal = new Tuple<string, string, string>(addEditGrowerAndFarm.Grower, addEditGrowerAndFarm.Farm, returnVal.Item3);
                            }
                            else
                            {
                                MessageBox.Show("Either your grower or farm name contains characters that are unacceptable as a folder name in windows! If you have an issue with this don't talk to me, take it up with Bill Gates...");
                            }
                        }
                        else
                        {
                            MessageBox.Show("You left out the grower or the farm? Oh well, we'll skip that step then...");
                        }
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Let the user choose the data root path and take its first grower / farm as the current ones
        /// </summary>
        public static void SelectDataDirectory(Window parentWindow)
        {
            // An empty result means the dialog was cancelled, and then the path and last grower,
            // farm and field are left unchanged.
            string rootDataPath = ChooseDataDirectory();
            if (rootDataPath.Length > 0)
            {
                GlobalProperties.Instance.VADataPath = rootDataPath;
                // The path was just chosen and exists, so GetDefaultGffInfo skips its prompt loop
                // and goes straight to finding or creating a grower and farm.
                Tuple<string, string, string> gff = GetDefaultGffInfo(rootDataPath, parentWindow);
                GlobalProperties.Instance.LastGrower = gff.Item1;
                GlobalProperties.Instance.LastFarm = gff.Item2;
                GlobalProperties.Instance.LastField = gff.Item3;
            }
        }

        /// <summary>
        /// Redirect the user to find the right data root path
        /// </summary>
        /// <returns></returns>
        public static string ChooseDataDirectory()
        {
            WinForms.FolderBrowserDialog folderBrowser = new WinForms.FolderBrowserDialog();
            folderBrowser.Description = "Choose a folder where all your BralaZa data will be stored." + Environment.NewLine + "We recommend something like 'C:\\BRIROREN_Data'. DO NOT use a disk that that is a setup or recovery partition!";
            folderBrowser.ShowNewFolderButton = true;
            // The dialog opens at the current data path, so the user sees where data lives now.
            folderBrowser.SelectedPath = GlobalProperties.Instance.VADataPath;
            WinForms.DialogResult result = folderBrowser.ShowDialog();

            // Only OK returns a path. Any other result returns an empty string, which callers
            // treat as cancelled.
            if (result == WinForms.DialogResult.OK)
            {
                return folderBrowser.SelectedPath;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns bare folder names, not full paths. Folders whose names start with "DDS_", in any
        /// letter case, are skipped. For example, subfolders "Smith", "dds_cache" and "Jones" give
        /// ["Smith", "Jones"].
        /// </summary>
        public static List<string> FindAllGrowers(string dataRootPath)
        {
            List<string> candidateDirectories = new List<string>(Directory.GetDirectories(dataRootPath));
            List<string> containsFarms = new List<string>();

            foreach (string directory in candidateDirectories)
            {
                if (!Path.GetFileName(directory).StartsWith("DDS_", StringComparison.InvariantCultureIgnoreCase))
                {
                    containsFarms.Add(Path.GetFileName(directory));
                }
            }
            return containsFarms;
        }

        /// <summary>
        /// Same filter as FindAllGrowers, applied one level down. The argument must be the full
        /// grower path, which is why callers combine it with the root.
        /// </summary>
        public static List<string> FindAllFarms(string growerRootPath)
        {
            List<string> candidateDirectories = new List<string>(Directory.GetDirectories(growerRootPath));
            List<string> containsFarms = new List<string>();

            foreach (string directory in candidateDirectories)
            {
                if (!Path.GetFileName(directory).StartsWith("DDS_", StringComparison.InvariantCultureIgnoreCase))
                {
                    containsFarms.Add(Path.GetFileName(directory));
                }
            }
            return containsFarms;
        }

        #endregion //[Grower, Farm, Field] - (statics)
    }
}
