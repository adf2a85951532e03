/*
 * Moves grower and farm folder trees under a data root into and out of zip archives through a WPF
 * window. The constructor takes the data root and the last grower, farm and field from the command
 * line, and loading the window lists the grower folders. Choosing an import file sets
 * ImportFileName, whose property callback runs CheckImportFile; that guesses the grower from the
 * file name and the farm from the archive's first folder entry, and the Import command then
 * extracts that farm into the grower folder. Both exports build a zip on a BackgroundWorker and
 * report progress and cancellation through the shared BusyIndicationStatus object.
 */
namespace Module_FarmImportExport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.ComponentModel;
    using Microsoft.Win32;
    using System.IO;
    using MapLib;
    using ControlTordaraLayerBrowser;
    using System.Windows.Threading;
    using CommonLib.HelperCode;
    using Ionic.Zip;
    using ClientLib;
    using CommonLib.HelperCode.IO;
    using CommonWindows;
    /// <summary>
    /// Interaction logic for WindowMain.xaml
    /// </summary>
    public partial class WindowMain : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Settings is fetched and then overwritten from the command line. Each of the four values
        /// becomes an empty string when ValueOfArg returns null, so later Length checks and
        /// Path.Combine calls see "" rather than null.
        /// </summary>
        public WindowMain()
        {
            InitializeComponent();

            Loaded += WindowMain_Loaded;
            Closing += WindowMain_Closing;

            Settings = ServerSettings.GetServerSettings();
            Settings.VADataPath = ComandLineArgs.ValueOfArg("datapath") == null ? string.Empty : ComandLineArgs.ValueOfArg("datapath");
            Settings.LastGrower = ComandLineArgs.ValueOfArg("lastgrower") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastgrower");
            Settings.LastFarm = ComandLineArgs.ValueOfArg("lastfarm") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastfarm");
            Settings.LastField = ComandLineArgs.ValueOfArg("lastfield") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastfield");
        }

        /// <summary>
        /// Closing this window shuts down the whole application, so any other open windows close
        /// with it.
        /// </summary>
        void WindowMain_Closing(object sender, CancelEventArgs e)
        {
            Application.Current.Shutdown();
        }

        #region Events

        /// <summary>
        /// Runs after the constructor has set Settings.VADataPath, so the grower list is read from
        /// the command-line data root. DataContext is set last, after ExistingGrowers has been
        /// filled.
        /// </summary>
        void WindowMain_Loaded(object sender, RoutedEventArgs e)
        {
            // Get list of growers
            FindAllGrowers(Settings.VADataPath);

            // Bindings inside RootGrid resolve against this window's own properties.
            this.RootGrid.DataContext = this;
        }

        #endregion

        #region Dependency properties
        /// <summary>
        /// Holds the data root and the last grower, farm and field. The constructor fills it, and
        /// growerFarmFieldChooser_FieldSelectedEvent updates the last-selection values.
        /// </summary>
        public GlobalProperties Settings
        {
            get { return (GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(GlobalProperties), typeof(WindowMain), new UIPropertyMetadata());

        /// <summary>
        /// Both SaveZip overloads mutate the members of this one object rather than assigning a new
        /// one. The worker's ProgressChanged handler reads IsCancelled from it, which is how a
        /// cancel request reaches the background work.
        /// </summary>
        public BusyStatus BusyIndicationStatus
        {
            get { return (BusyStatus)GetValue(BusyIndicationStatusProperty); }
            set { SetValue(BusyIndicationStatusProperty, value); }
        }
        public static readonly DependencyProperty BusyIndicationStatusProperty =
            DependencyProperty.Register("BusyIndicationStatus", typeof(BusyStatus), typeof(WindowMain), new FrameworkPropertyMetadata(new BusyStatus(), new PropertyChangedCallback(OnBusyIndicationStatusPropertyChanged)));
        public static void OnBusyIndicationStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Every change runs CheckImportFile through the callback below, including the reset to
        /// empty inside CheckImportFile itself.
        /// </summary>
        public string ImportFileName
        {
            get { return (string)GetValue(ImportFileNameProperty); }
            set { SetValue(ImportFileNameProperty, value); }
        }
        public static readonly DependencyProperty ImportFileNameProperty =
            DependencyProperty.Register("ImportFileName", typeof(string), typeof(WindowMain), new PropertyMetadata("", new PropertyChangedCallback(ImportFileName_PropertyChanged)));
        /// <summary>
        /// Static callback required by the dependency property system; it casts the owner back to
        /// the window and validates the new path.
        /// </summary>
        static void ImportFileName_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            WindowMain wm = (WindowMain)dobj;
            wm.CheckImportFile();
        }

        /// <summary>
        /// Names of grower folders under the data root. FindAllGrowers replaces the whole list
        /// rather than adding to it.
        /// </summary>
        public List<string> ExistingGrowers
        {
            get { return (List<string>)GetValue(ExistingGrowersProperty); }
            set { SetValue(ExistingGrowersProperty, value); }
        }
        public static readonly DependencyProperty ExistingGrowersProperty =
            DependencyProperty.Register("ExistingGrowers", typeof(List<string>), typeof(WindowMain), new UIPropertyMetadata(new List<string>()));

        /// <summary>
        /// Grower folder that an import extracts into. CheckImportFile derives it from the
        /// archive's file name, and ImportFile combines it with VADataPath.
        /// </summary>
        public string SelectedGrower
        {
            get { return (string)GetValue(SelectedGrowerProperty); }
            set { SetValue(SelectedGrowerProperty, value); }
        }
        public static readonly DependencyProperty SelectedGrowerProperty =
            DependencyProperty.Register("SelectedGrower", typeof(string), typeof(WindowMain), new PropertyMetadata("", new PropertyChangedCallback(SelectedGrower_PropertyChanged)));
        static void SelectedGrower_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            
        }


        /// <summary>
        /// Top-level folder inside the archive that gets imported. While it is empty,
        /// ImportCommandCanExecute keeps the Import command disabled.
        /// </summary>
        public string FarmToImport
        {
            get { return (string)GetValue(FarmToImportProperty); }
            set { SetValue(FarmToImportProperty, value); }
        }
        public static readonly DependencyProperty FarmToImportProperty =
            DependencyProperty.Register("FarmToImport", typeof(string), typeof(WindowMain), new UIPropertyMetadata(string.Empty));
        #endregion

        #region Private methods (user selected events)
        /// <summary>
        /// Accepts only an existing file whose extension, lowercased, is ".zip", so "A.ZIP" also
        /// passes. The grower name is the text before the first underscore: "GrowerA_FarmB.zip"
        /// gives "GrowerA".
        /// </summary>
        private void CheckImportFile()
        {
            if (ImportFileName.Length > 0 && File.Exists(ImportFileName) && Path.GetExtension(ImportFileName).ToLowerInvariant() == ".zip")
            {
                // Get name of farm
                string growerFarmName = Path.GetFileNameWithoutExtension(ImportFileName);
                // A leading underscore would give an empty grower name, so "_FarmB.zip" keeps the
                // whole name "_FarmB", as does a name with no underscore.
                if (growerFarmName.Contains("_") && growerFarmName.IndexOf("_") > 0)
                {
                    SelectedGrower = growerFarmName.Substring(0, growerFarmName.IndexOf("_"));
                }
                else
                {
                    SelectedGrower = growerFarmName;
                }

                // List<string>.Contains compares case-sensitively, so "growera" does not match an
                // existing "GrowerA" folder and selects the new-grower option.
                if (ExistingGrowers.Contains(SelectedGrower))
                {
                    radioButtonExistingGrower.IsChecked = true;
                }
                else
                {
                    // Choose the new grower radio box
                    radioButtonNewGrower.IsChecked = true;
                }

                // FarmToImport is overwritten only when the archive yields a name, so an archive
                // without folder entries leaves the previous value in place.
                string farmName = GetFarmName();
                if (farmName.Length > 0)
                {
                    FarmToImport = farmName;
                }
            }
            else
            {
                // Invalid file
                ImportFileName = string.Empty;
            }
        }
        /// <summary>
        /// Returns the first path segment of the first entry, in archive order, whose name contains
        /// '/'. For example, "FarmB/Field1/a.shp" gives "FarmB". Returns an empty string when no
        /// entry has a folder part. CheckImportFile calls it only after the existence and extension
        /// checks.
        /// </summary>
        private string GetFarmName()
        {
            string retVal = string.Empty;

            using (ZipFile zip = ZipFile.Read(ImportFileName))
            {
                var entries1 = from e in zip.Entries where e.FileName.Contains("/") select e;

                foreach (var en in entries1)
                {
                    retVal = en.FileName.Split('/')[0];
                    break;
                }
            }

            return retVal;
        }
        /// <summary>
        /// Keeps only the last path segment of each immediate subdirectory, so "C:\data\GrowerA"
        /// becomes "GrowerA". Folders starting with "DDS_" in any letter case are left out. The
        /// path must name an existing directory, because Directory.GetDirectories throws otherwise.
        /// </summary>
        private void FindAllGrowers(string path)
        {
            var list = new List<string>(Directory.GetDirectories(path));
            List<string> retVal = new List<string>();
            foreach (string dir in list)
            {
                if (!Path.GetFileName(dir).StartsWith("DDS_", StringComparison.InvariantCultureIgnoreCase))
                {
                    retVal.Add(Path.GetFileName(dir));
                }
            }
            ExistingGrowers = retVal;
        }
        #endregion

        #region Private Helper methods
        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region Command handlers
        /// <summary>
        /// The command handlers are routed through this static command. Import is enabled only when
        /// a farm name has been found and the file exists.
        /// </summary>
        public static RoutedUICommand ImportCommand = new RoutedUICommand("ImportCommand", "ImportCommand", typeof(WindowMain));
        private void ImportCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Existence is checked again at execution, because the file can disappear after
            // CanExecute last ran.
            if (File.Exists(ImportFileName))
            {
                ImportFile(ImportFileName);
            }
            else
            {
                System.Windows.MessageBox.Show("The file you are attempting to import does not exist!");
            }
        }
        private void ImportCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FarmToImport.Length > 0 && File.Exists(ImportFileName);
        }

        public static RoutedUICommand ExportSelectedLayersCommand = new RoutedUICommand("ExportSelectedLayersCommand", "ExportSelectedLayersCommand", typeof(WindowMain));
        private void ExportSelectedLayersCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            ExportSelectedLayers();
        }
        private void ExportSelectedLayersCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled once the layer browser has at least one selected layer.
            e.CanExecute = layerBrowser.SelectedDataLayers.Count > 0;
        }

        public static RoutedUICommand ExportFarmCommand = new RoutedUICommand("ExportFarmCommand", "ExportFarmCommand", typeof(WindowMain));
        private void ExportFarmCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            ExportFarm();
        }
        private void ExportFarmCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; ExportFarm itself checks the chosen save path.
            e.CanExecute = true;
        }
        #endregion

        /// <summary>
        /// Creates VADataPath\SelectedGrower when it is missing, then extracts each entry whose
        /// name contains FarmToImport + "/" into that folder, overwriting existing files. Entry
        /// paths keep their farm folder, so "FarmB/Field1/a.shp" lands at
        /// growerPath\FarmB\Field1\a.shp. The filter is a substring test on the whole entry name,
        /// not a prefix test.
        /// </summary>
        private void ImportFile(string filename)
        {
            // Bring in the farm defined by FarmToImport via the ImportFileName zip
            if (File.Exists(filename))
            {
                // Get the grower
                string growerPath = Path.Combine(Settings.VADataPath, SelectedGrower);
                // The folder is created before the try block, so an exception here is not caught
                // by the handler below.
                if (!Directory.Exists(growerPath))
                {
                    Directory.CreateDirectory(growerPath);
                }

                try
                {
                    // Extraction runs synchronously on the UI thread. The window is disabled with
                    // a wait cursor for that span, and finally restores both even when extraction
                    // throws.
                    IsEnabled = false;
                    Cursor = Cursors.Wait;

                    // Get the entries
                    int filesCount = 0;

                    using (ZipFile zip = ZipFile.Read(filename))
                    {
                        var entries = from e in zip.Entries where e.FileName.Contains(FarmToImport + "/") select e;

                        foreach (var en in entries)
                        {
                            // Entries that would resolve outside growerPath are skipped and are
                            // not counted.
                            if (!EntryStaysInFolder(growerPath, en.FileName))
                            {
                                continue;
                            }
                            en.Extract(growerPath, ExtractExistingFileAction.OverwriteSilently);
                            // Folder entries such as "FarmB/" also match the filter and are
                            // extracted, so they add to this count along with files.
                            filesCount++;
                        }
                    }
                    MessageBox.Show("You have successfully imported " + filesCount.ToString() + " files.");
                }
                catch (Exception ex)
                {
                    // Any failure, including an unreadable archive, is reported here. Files
                    // already extracted before the failure stay on disk.
                    MessageBox.Show("Error importing!" + Environment.NewLine + ex.Message);
                }
                finally
                {
                    IsEnabled = true;
                    Cursor = Cursors.Arrow;
                }
            }
        }
        /// <summary>
        /// Makes the folder a full path ending in a separator and turns '/' in the entry into the
        /// platform separator. The combined path is then resolved so ".." segments collapse, and
        /// the result must still start with the base. For example, folder "C:\data\GrowerA" with
        /// entry "FarmB/../../x.txt" resolves to "C:\data\x.txt" and is rejected. The trailing
        /// separator keeps "C:\data\GrowerAB\..." from passing as inside "C:\data\GrowerA". An
        /// empty folder means the current directory.
        /// </summary>
        private static bool EntryStaysInFolder(string folder, string entryName)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string relative = entryName.Replace('/', Path.DirectorySeparatorChar);
            // If the entry name is rooted, Path.Combine returns it unchanged, so it fails the
            // prefix test unless it already lies under the base.
            string targetFull = Path.GetFullPath(Path.Combine(baseFull, relative));
            return targetFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        private void ExportSelectedLayers()
        {
            // The suggested name "<grower>_<farm>.zip" matches the split that CheckImportFile uses
            // on import. An empty result means the save dialog was cancelled.
            string exportFilename = FileIoHelpers.GetFilenameToSaveTo(layerBrowser.SelectedGrower + "_" +  layerBrowser.SelectedFarm + ".zip", ".zip", "Zip files (*.zip)|*.zip", string.Empty);
            if (exportFilename.Length == 0)
            {
                return;
            }

            // A path whose folder is missing or whose extension is not .zip does nothing and shows
            // no message.
            if (Directory.Exists(Path.GetDirectoryName(exportFilename)) && Path.GetExtension(exportFilename).ToLowerInvariant() == ".zip")
            {
                List<ILayerPreviewInfo> selectedLayers = layerBrowser.SelectedDataLayers;

                ExportSelectedLayers(selectedLayers, exportFilename);
            }
        }
        /// <summary>
        /// Several layers can share one file, so each file name is added to the archive only once.
        /// The comparison is case-sensitive.
        /// </summary>
        private void ExportSelectedLayers(List<ILayerPreviewInfo> listOfLayers, string exportFilename)
        {
            // First make a unique list of the files
            HashSet<string> uniqueList = new HashSet<string>();
            foreach (ILayerPreviewInfo layer in listOfLayers)
            {
                if (!uniqueList.Contains(layer.Filename))
                {
                    uniqueList.Add(layer.Filename);
                }
            }

            SaveZip(exportFilename, new List<string>(uniqueList));
        }

        /// <summary>
        /// Each file is added under "&lt;farm&gt;\&lt;its parent folder name&gt;" in the archive.
        /// With farm "FarmB", "C:\data\GrowerA\FarmB\Field1\yield.shp" goes under FarmB\Field1,
        /// which is the farm-first layout that GetFarmName and ImportFile read back. Only the
        /// immediate parent folder is kept, so deeper folder levels are not kept.
        /// </summary>
        private void SaveZip(string exportFilename, List<string> filenames)
        {
            // Read on the UI thread before the worker starts, because the DoWork delegate must not
            // touch the layer browser control.
            string rootFolder = layerBrowser.SelectedFarm;
            BusyIndicationStatus.ShowBusyIndicator = true;
            BusyIndicationStatus.BusyIndicatorText = "Exporting to " + exportFilename;
            BusyIndicationStatus.IsCancelled = false;

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                // "ok" marks success, and any other string is an exception message. Exceptions are
                // caught inside DoWork, so the completion handler gets them through Result rather
                // than Error.
                string retVal = "ok";
                int total = filenames.Count;
                int count = 0;
                try
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        foreach (string file in filenames)
                        {
                            count++;
                            // Percentages follow the file count: with 3 files they are 33, 67 and
                            // 100. An empty list skips the loop, so no division by zero happens
                            // here.
                            worker.ReportProgress(Convert.ToInt32(100.0 * count / total), "Preparing " + Path.GetFileName(file));
                            string containingFolder = new FileInfo(file).Directory.Name;
                            string entryPath = rootFolder + "\\" + containingFolder;
                            zip.AddFile(file, entryPath);
                            // Breaking out still continues to the save below with the files added
                            // so far. The save handler then sets Cancel at its first event,
                            // because CancellationPending stays true.
                            if (worker.CancellationPending)
                            {
                                break;
                            }
                        }
                        // Marks the end of the adding phase; the save phase below reports its own
                        // percentages starting again from 0.
                        worker.ReportProgress(100, "Finalizing and saving export file...");
                        zip.SaveProgress += (object s, SaveProgressEventArgs spea) =>
                        {
                            // The guard avoids dividing by zero for save events that carry no byte
                            // totals.
                            if (spea.TotalBytesToTransfer > 0)
                            {
                                worker.ReportProgress(Convert.ToInt32(100.0 * spea.BytesTransferred / spea.TotalBytesToTransfer), "Saving " + Path.GetFileName(spea.CurrentEntry.FileName));
                            }
                            if (worker.CancellationPending)
                            {
                                spea.Cancel = true;
                            }
                        };
                        zip.Save(exportFilename);
                    }
                }
                catch (Exception ex)
                {
                    retVal = ex.Message;
                }

                e.Result = retVal;
            };
            // Runs on the UI thread. This is the only place where IsCancelled becomes CancelAsync,
            // so a cancel takes effect only at the next progress report.
            worker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                int result = e.ProgressPercentage;
                BusyIndicationStatus.BusyIndicatorProgressValue = result;
                BusyIndicationStatus.BusyIndicatorText = e.UserState.ToString();
                if (BusyIndicationStatus.IsCancelled)
                {
                    worker.CancelAsync();
                }
            };
            // Hides the busy indicator first in every outcome. Only the "ok" result offers to open
            // the folder; any other result is shown as an error text.
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                BusyIndicationStatus.ShowBusyIndicator = false;
                if (e.Cancelled)
                {

                    return;
                }

                // Check for error
                Exception error = e.Error;
                if (error != null)
                {
                    MessageBox.Show(error.Message);
                    return;
                }

                string results = e.Result.ToString();
                if (results == "ok")
                {
                    if (MessageBox.Show("Would you like to browse the folder where the export file was saved?", "Export complete", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // UseShellExecute lets the shell open the directory in its file browser
                        // instead of trying to run it as a program.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.GetDirectoryName(exportFilename)) { UseShellExecute = true });
                    }
                    return;
                }
                MessageBox.Show("Your export encountered a bit of an issue:" + Environment.NewLine + Environment.NewLine + results);
            };
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Zips a whole directory under its own name. Root\GrowerA\FarmB gives entries starting
        /// with "FarmB/", the same layout that import expects. Unlike the file-list overload,
        /// progress comes only from the save phase.
        /// </summary>
        private void SaveZip(string exportFilename, DirectoryInfo dirToZip)
        {
            BusyIndicationStatus.ShowBusyIndicator = true;
            BusyIndicationStatus.BusyIndicatorText = "Exporting to " + exportFilename;
            BusyIndicationStatus.IsCancelled = false;

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                string retVal = "ok";
                try
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        zip.AddDirectory(dirToZip.FullName, dirToZip.Name);
                        // DateTime.Now is formatted with "G" in the current culture, so the
                        // comment text follows local settings.
                        zip.Comment = "This zip was created using VA Gateway Farm Export at " + DateTime.Now.ToString("G");
                        zip.SaveProgress += (object s, SaveProgressEventArgs spea) =>
                        {
                            if (spea.TotalBytesToTransfer > 0)
                            {
                                worker.ReportProgress(Convert.ToInt32(100.0 * spea.BytesTransferred / spea.TotalBytesToTransfer), "Saving " + Path.GetFileName(spea.CurrentEntry.FileName));
                            }
                            if (worker.CancellationPending)
                            {
                                spea.Cancel = true;
                            }
                        };
                        zip.Save(exportFilename);
                    }
                }
                catch (Exception ex)
                {
                    retVal = ex.Message;
                }
                
                // As in the other overload, a caught exception's message replaces "ok", and the
                // completion handler shows it.
                e.Result = retVal;
            };
            worker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                int result = e.ProgressPercentage;
                BusyIndicationStatus.BusyIndicatorProgressValue = result;
                BusyIndicationStatus.BusyIndicatorText = e.UserState.ToString();
                if (BusyIndicationStatus.IsCancelled)
                {
                    worker.CancelAsync();
                }
            };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                BusyIndicationStatus.ShowBusyIndicator = false;
                if (e.Cancelled)
                {

                    return;
                }

                // Check for error
                Exception error = e.Error;
                if (error != null)
                {
                    MessageBox.Show(error.Message);
                    return;
                }

                string results = e.Result.ToString();
                if (results == "ok")
                {
                    if (MessageBox.Show("Would you like to browse the folder where the export file was saved?", "Export complete", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.GetDirectoryName(exportFilename)) { UseShellExecute = true });
                    }
                    return;
                }
                MessageBox.Show("Your export encountered a bit of an issue:" + Environment.NewLine + Environment.NewLine + results);
            };
            worker.RunWorkerAsync();
        }

        private void ExportFarm()
        {
            // The default name "<grower>_<farm>.zip" puts the grower before the underscore, the
            // form CheckImportFile splits on import.
            string exportFilename = FileIoHelpers.GetFilenameToSaveTo(growerFarmFieldChooser.SelectedGrower + "_" + growerFarmFieldChooser.SelectedFarm + ".zip", ".zip", "Zip files (*.zip)|*.zip", string.Empty);
            if (exportFilename.Length == 0)
            {
                return;
            }

            if (Directory.Exists(Path.GetDirectoryName(exportFilename)) && Path.GetExtension(exportFilename).ToLowerInvariant() == ".zip")
            {
                // The farm folder is built from the chooser's root, grower and farm. It is not
                // checked for existence here, so a failure surfaces from the worker as an error
                // message.
                string directoryToZip = Path.Combine(Path.Combine(growerFarmFieldChooser.RootFolder, growerFarmFieldChooser.SelectedGrower), growerFarmFieldChooser.SelectedFarm);
                SaveZip(exportFilename, new DirectoryInfo(directoryToZip));
            }
        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Assigning ImportFileName runs CheckImportFile through the property callback. A cancelled
        /// dialog leaves it unchanged, and picking the same file again does not change the value,
        /// so no new check runs.
        /// </summary>
        private void buttonChooseFileToImport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.FileName = string.Empty;
            ofd.DefaultExt = ".zip";
            ofd.Filter = "Zipped farm archive (.zip)|*.zip";
            bool? showDialog = ofd.ShowDialog();
            if (showDialog == true)
            {
                ImportFileName = ofd.FileName;
            }
        }

        #region User controls
        private void radioButtonExistingGrower_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void radioButtonNewGrower_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void buttonImportClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonExportClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets the layer browser's root to the data path only while it is still empty, so a root
        /// chosen later is kept when the tab is shown again.
        /// </summary>
        private void tabItemExportSelectedLayers_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (layerBrowser.RootFolder.Length == 0)
            {
                layerBrowser.RootFolder = Settings.VADataPath;
            }
        }

        /// <summary>
        /// Same lazy root setup for the farm export chooser.
        /// </summary>
        private void tabItemExportFarm_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (growerFarmFieldChooser.RootFolder.Length == 0)
            {
                growerFarmFieldChooser.RootFolder = Settings.VADataPath;
            }
        }

        private void tabItemCreateGrowerFarm_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Copies the chooser's selection into Settings, keeping the last grower, farm and field
        /// current.
        /// </summary>
        private void growerFarmFieldChooser_FieldSelectedEvent(object sender, EventArgs e)
        {
            Settings.LastGrower = growerFarmFieldChooser.SelectedGrower;
            Settings.LastFarm = growerFarmFieldChooser.SelectedFarm;
            Settings.LastField = growerFarmFieldChooser.SelectedField;
        }

        #region Grower managment
        /// <summary>
        /// The folders are created only when the dialog was not cancelled, both names are non-blank
        /// and both are valid file names. Each folder is created only if missing, so existing
        /// contents are kept. ExistingGrowers is not refreshed here, so a new grower shows in that
        /// list only after FindAllGrowers runs again.
        /// </summary>
        private void buttonAddGrowerFarm_Click(object sender, RoutedEventArgs e)
        {
            WindowAddGrowerAndFarm window = new WindowAddGrowerAndFarm();
            window.Owner = this;
            window.ShowInTaskbar = false;
            window.ShowDialog();

            if (!window.IsCancelled)
            {
                if (!string.IsNullOrWhiteSpace(window.Grower) && !string.IsNullOrWhiteSpace(window.Farm))
                {
                    if (FileIoHelpers.StringIsValidFilename(window.Grower) && FileIoHelpers.StringIsValidFilename(window.Farm))
                    {
                        // Create the grower directory
                        if (!Directory.Exists(System.IO.Path.Combine(Settings.VADataPath, window.Grower)))
                        {
                            Directory.CreateDirectory(System.IO.Path.Combine(Settings.VADataPath, window.Grower));
                        }
                        // Create the grower farm directory
                        if (!Directory.Exists(System.IO.Path.Combine(Settings.VADataPath, window.Grower, window.Farm)))
                        {
                            Directory.CreateDirectory(System.IO.Path.Combine(Settings.VADataPath, window.Grower, window.Farm));
                        }
                        MessageBox.Show("There now exists a folder called: '" + System.IO.Path.Combine(Settings.VADataPath, window.Grower, window.Farm) + "'", "Success!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        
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
        #endregion
    }
}
