/*
 * Runs one pass of pending updates when its window loads, then starts the main program and closes.
 * First it deletes every module folder listed in a text file in the shared updates folder. Then it
 * installs the zip archives in that folder one at a time on a BackgroundWorker: each is unpacked
 * beside itself, judged by its contents to be a program version or a module, moved into place and
 * deleted. The worker's completion handler rescans the folder, so archives are handled strictly in
 * sequence until none is left and Finish runs. Message, SecondaryMessage and Progress are the
 * dependency properties the window binds to for status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using CommonLib.HelperCode.IO;
using Ionic.Zip;
using Module_ModuleInstaller.Properties;
using ClientServerLib;
using System.Xml.Serialization;
using System.Threading;

namespace Module_ModuleInstaller
{
    public partial class WindowMain : Window
    {
        #region declarations
        /// <summary>
        /// Backing field for ClientModulesPath; while it is empty, the next read rebuilds the
        /// default path under BootStrapProgramPath.
        /// </summary>
        private string _clientModulesPath = string.Empty;
        /// <summary>
        /// Archives whose install threw, stored as the full paths Directory.GetFiles returned.
        /// InstallUpdates skips them, so a broken archive stays on disk but is not retried in this
        /// run, which lets the rescan loop come to an end.
        /// </summary>
        private readonly HashSet<string> _failedUpdates = new HashSet<string>();
        #endregion declarations

        public WindowMain()
        {
            InitializeComponent();
            // The work starts on Loaded rather than in the constructor, so the window is shown and
            // its bindings exist before any status value changes.
            this.Loaded += new RoutedEventHandler(WindowMain_Loaded);
        }

        void WindowMain_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding to itself lets the XAML read Message, SecondaryMessage and Progress
            // directly.
            this.DataContext = this;
            ShowInTaskbar = false;
            Topmost = true;
            this.UpdateLayout();

            // Removals run before installs, so a module folder that is listed for removal and also
            // shipped in an update archive ends up freshly installed.
            DeleteModules();
            // InstallUpdates returns as soon as the first worker starts; the rest of the pass, and
            // the final Finish, run from that worker's completion handler.
            InstallUpdates();
        }

        #region DependencyProperties
        /// <summary>
        /// Primary status line, set to the current stage such as deleting or installing.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(WindowMain),
            new UIPropertyMetadata(string.Empty));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Detail line, filled from the worker's ProgressChanged with the stage text or the zip
        /// entry being unpacked.
        /// </summary>
        public static readonly DependencyProperty SecondaryMessageProperty = DependencyProperty.Register("SecondaryMessage", typeof(string), typeof(WindowMain),
            new UIPropertyMetadata(string.Empty));

        public string SecondaryMessage
        {
            get { return (string)GetValue(SecondaryMessageProperty); }
            set { SetValue(SecondaryMessageProperty, value); }
        }

        /// <summary>
        /// Percentage from 0 to 100 for the current archive; it falls back to 0 and rises again at
        /// each stage.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(WindowMain),
            new UIPropertyMetadata(0));

        public int Progress
        {
            get { return (int)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }
        #endregion DependencyProperties
        #region properties
        /// <summary>
        /// Two directories above the folder holding the running assembly. With the assembly in
        /// C:\App\Program\Installer, this gives C:\App, where Finish starts the main program and
        /// where the Modules and Program version folders are built.
        /// </summary>
        public string BootStrapProgramPath
        {
            get {
                return System.IO.Directory.GetParent(System.IO.Directory.GetParent(
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).FullName).FullName;
            }
        }

        public string ProgramPath
        {
            get {
                return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// Read lazily: the first read with an empty backing field yields
        /// BootStrapProgramPath\Modules. A value set from outside wins until it is set back to
        /// empty.
        /// </summary>
        public string ClientModulesPath
        {
            get
            {
                if (_clientModulesPath.Length == 0)
                {
                    _clientModulesPath = Path.Combine(BootStrapProgramPath, "Modules");
                }
                return _clientModulesPath;
            }
            set
            {
                _clientModulesPath =value;
            }
        }

        public string UpdatesPath
        {
            // A fixed folder under the machine-wide application data folder, shared by all users.
            // It holds the removal list, the incoming archives and the temporary unpack folders.
            get { return System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BralaZa\VA Gateway\Updates"); }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Reads remove_module.txt from UpdatesPath, where each line is a directory path, and
        /// deletes each existing directory with its contents. A line naming a missing directory is
        /// skipped; one that cannot be deleted shows a message and the loop goes on. Nothing
        /// happens when the list file is absent.
        /// </summary>
        private void DeleteModules()
        {
            if (System.IO.File.Exists(System.IO.Path.Combine(UpdatesPath, "remove_module.txt")))
            {
                Message = "Deleting modules...";
                string[] lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(UpdatesPath, "remove_module.txt"));

                if (lines.Length > 0)
                {
                    foreach (string line in lines)
                    {
                        if (System.IO.Directory.Exists(line))
                        {
                            try
                            {
                                System.IO.Directory.Delete(line, true);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("There was a problem with deleting a module. The path '" + line + "' could not be deleted. The module may still be open in memory somehow?" + Environment.NewLine + ex.Message);
                            }
                        }
                    }
                }

                try
                {
                    // Deleting the list after processing makes each removal one-shot, even for
                    // lines that failed; if this delete fails, the same list is processed again on
                    // the next run.
                    System.IO.File.Delete(System.IO.Path.Combine(UpdatesPath, "remove_module.txt"));
                }
                catch (Exception)
                {

                    MessageBox.Show("There was a problem with deleting 'remove_module.txt'.");
                }
            }
        }

        /// <summary>
        /// One step of the install loop. It rescans UpdatesPath for *.zip files, skips those in
        /// _failedUpdates, keeps non-empty files that DotNetZip accepts and that pass CheckZip, and
        /// deletes the rest, ignoring delete errors. Only the first candidate is started; its
        /// completion calls back here, so the folder is rescanned after every archive. The loop
        /// ends when a scan finds no candidate and Finish runs. Each pass relies on the finished
        /// archive having been deleted or added to _failedUpdates, since otherwise the scan picks
        /// it again.
        /// </summary>
        private void InstallUpdates()
        {
            Message = "Installing Updates...";
            string[] coreProgramUpdates = Directory.GetFiles(UpdatesPath, "*.zip");
            List<string> zipFiles = new List<string>();

            foreach (string file in coreProgramUpdates)
            {
                FileInfo fileInfo = new FileInfo(file);
                // Directory.GetFiles returns full paths, the same form that InstallUpdate stores
                // in _failedUpdates, so the lookup matches.
                if (_failedUpdates.Contains(file))
                {
                    continue;
                }
                // The length test runs first, so an empty download is discarded without being
                // opened as a zip.
                if (fileInfo.Length > 0 &&  ZipFile.IsZipFile(file) && ZipFile.CheckZip(file))
                {
                    zipFiles.Add(file);
                }
                else
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            if (zipFiles.Count > 0)
            {
                // Only one archive is handed on; the others are found again by the next scan.
                InstallUpdate(zipFiles[0]);
                zipFiles.RemoveAt(0);
            }
            else
            {
                Finish();
            }
        }

        /// <summary>
        /// Installs one archive on a BackgroundWorker. DoWork does the file work on a pool thread
        /// and reports each stage through ReportProgress. The worker is started from the window's
        /// thread, so ProgressChanged and RunWorkerCompleted run back on that thread and may set
        /// the dependency properties. DoWork catches all of its own exceptions, so a failure never
        /// reaches RunWorkerCompleted as an error; it is recorded in _failedUpdates instead.
        /// </summary>
        private void InstallUpdate(string filename)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
            {
                // Cancelled is true only when DoWork set Cancel, which happens only in the
                // ZipError handler. The archive is then deleted so the next scan does not pick it
                // again.
                if (e.Cancelled)
                {
                    File.Delete(filename);
                }

                // Continues the sequential loop, now on the UI thread.
                InstallUpdates();
                return;
            });

            worker.ProgressChanged += new ProgressChangedEventHandler((sender, e) =>
            {
                Progress = e.ProgressPercentage;
                // UserState is the stage or entry text passed with each ReportProgress call.
                SecondaryMessage = e.UserState.ToString();
                return;
            });

            worker.DoWork += new DoWorkEventHandler((sender, eArgs) =>
            {
                string targetFolder = string.Empty;
                try
                {
                    // Argument is the archive path given to RunWorkerAsync.
                    string archivePath = eArgs.Argument.ToString();
                    int progressPercent = 0;
                    string message = "Unpacking archive";
                    worker.ReportProgress(progressPercent, message);
                    // The unpack folder is the archive name without its extension, inside
                    // UpdatesPath: Updates\Mod.zip unpacks to Updates\Mod. An existing folder of
                    // that name is reused, and its files are overwritten.
                    string tempArchiveUnpackDir = Path.Combine(UpdatesPath, Path.GetFileNameWithoutExtension(archivePath));
                    try
                    {
                        if (!Directory.Exists(tempArchiveUnpackDir))
                        {
                            Directory.CreateDirectory(tempArchiveUnpackDir);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error while creating the unpack folder: " + ex.Message);
                    }

                    try
                    {
                        using (Ionic.Zip.ZipFile zip1 = Ionic.Zip.ZipFile.Read(archivePath))
                        {
                            // ZipError sets Cancel on the worker's arguments; once DoWork returns,
                            // RunWorkerCompleted sees it and deletes the archive.
                            zip1.ZipError += (errsender, eCancel) => 
                            {
                                MessageBox.Show("ZipFile Error: " + eCancel.Exception.Message);
                                eArgs.Cancel = true;
                            };

                            zip1.ExtractProgress += (objsender, e) =>
                            {
                                Console.WriteLine(e.CurrentEntry.FileName);
                                Console.WriteLine(e.BytesTransferred + " of " + e.TotalBytesToTransfer);
                                Console.WriteLine(e.EntriesExtracted + " of " + e.EntriesTotal);
                                message = "Unpacking archive ... " + e.CurrentEntry.FileName;
                                if (e.TotalBytesToTransfer > 0)
                                {
                                    // Integer percentage of the bytes moved for the entry being
                                    // extracted: 250 of 1000 gives 25, and 999 of 1000 gives 99.
                                    // An entry that reports zero total bytes sends no progress.
                                    progressPercent = Convert.ToInt32((100 * e.BytesTransferred) / e.TotalBytesToTransfer);
                                    worker.ReportProgress(progressPercent, message);
                                }
                                return;
                            };

                            foreach (ZipEntry e in zip1)
                            {
                                try
                                {
                                    // Each entry name is joined to the unpack folder and resolved
                                    // to a full path. A name such as ..\x resolves outside the
                                    // folder and rejects the archive before that entry is written;
                                    // entries already extracted stay in the unpack folder.
                                    if (!IsInsideFolder(tempArchiveUnpackDir, Path.Combine(tempArchiveUnpackDir, e.FileName)))
                                    {
                                        throw new IOException("Archive entry '" + e.FileName + "' is outside the unpack folder.");
                                    }
                                    e.Extract(tempArchiveUnpackDir, ExtractExistingFileAction.OverwriteSilently);
                                }
                                catch (Exception e1)
                                {
                                    MessageBox.Show("Archive Extraction Error: " + e1.Message);
                                    // Rethrown so the outer handlers report it too and the archive
                                    // ends up in _failedUpdates.
                                    throw e1;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error with de-archiving: " + ex.Message);
                        // Rethrown to the top-level catch, which skips every install step, leaves
                        // the unpack folder in place and adds the archive to _failedUpdates.
                        throw;
                    }

                    // get a target folder

                    message = "Determining target folders... ";
                    progressPercent = Convert.ToInt32(00);
                    worker.ReportProgress(progressPercent, message);
                    try
                    {
                        // see if this archive was meant to hold a core program update
                        if (Directory.GetFiles(tempArchiveUnpackDir, "BralaZa Gateway.exe").Length > 0)
                        {
                            System.Diagnostics.FileVersionInfo programVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(tempArchiveUnpackDir, "BralaZa Gateway.exe"));
                            targetFolder = System.IO.Path.Combine(BootStrapProgramPath, @"Program\v" + programVersionInfo.FileVersion);
                            while (Directory.Exists(targetFolder))
                            {
                                targetFolder += "a";
                            }

                        }
                        else
                        {
                            // see if this update is meant to be a module install
                            List<string> allmetafiles = new List<string>(Directory.GetFiles(tempArchiveUnpackDir, "*.xml"));
                            foreach (string filename1 in allmetafiles)
                            {
                                // Only the first XML file that deserializes as ModuleMetaData
                                // decides. The loop stops there even if its name is refused below,
                                // and the files are taken in the order Directory.GetFiles returns
                                // them.
                                ModuleMetaData mmd = LoadModuleMetaData(filename1);
                                if (mmd != null)
                                {
                                    // The module name must be non-empty and must stay below
                                    // ClientModulesPath; a name such as ..\Program is refused and
                                    // leaves targetFolder empty.
                                    if (mmd.ModuleName.Length > 0 && IsInsideFolder(ClientModulesPath, Path.Combine(ClientModulesPath, mmd.ModuleName)))
                                    {
                                        targetFolder = Path.Combine(ClientModulesPath, mmd.ModuleName);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception exfile)
                    {
                        // Metadata errors are only reported; targetFolder keeps its value, which
                        // is usually empty, so the install step is skipped.
                        MessageBox.Show("Error reading meta data: " + exfile.Message);
                    }

                    message = "Installing... ";
                    progressPercent = Convert.ToInt32(50);
                    worker.ReportProgress(progressPercent, message);

                    // When no target was found, nothing is installed, but the unpack folder and
                    // the archive are still deleted below.
                    if (targetFolder.Length > 0)
                    {
                        if (Directory.Exists(targetFolder))
                        {
                            try
                            {
                                // A first failed delete is only logged. The folder is checked
                                // again after a second's wait; a second failure there is not
                                // caught locally, so it reaches the top-level catch and marks the
                                // archive failed.
                                Directory.Delete(targetFolder, true);
                            }
                            catch (Exception ex1)
                            {
                                Console.WriteLine(ex1.Message);
                            }

                            if (Directory.Exists(targetFolder))
                            {
                                Thread.Sleep(1000);
                                Directory.Delete(targetFolder, true);
                            }
                        }
                        try
                        {
                            // Directory.Move renames the unpacked folder into place, so the target
                            // must not exist and both paths must be on the same volume. After the
                            // move the unpack folder is gone, and the cleanup below finds nothing
                            // to delete.
                            Directory.Move(tempArchiveUnpackDir, targetFolder);
                        }
                        catch (Exception ex2)
                        {
                            MessageBox.Show("Copy file problem. " + Environment.NewLine + "tempArchiveUnpackDir: " + tempArchiveUnpackDir + Environment.NewLine + "targetFolder: " + targetFolder + Environment.NewLine + ex2.Message + Environment.NewLine);
                            throw;
                        }
                        // The permissions are applied to the final folder only after the move
                        // succeeds.
                        FileIoHelpers.SetFullAccessPermissionsForCurrentUser(targetFolder);
                    }

                    message = "Cleaning up... ";
                    progressPercent = Convert.ToInt32(90);
                    worker.ReportProgress(progressPercent, message);

                    try
                    {
                        if (Directory.Exists(tempArchiveUnpackDir))
                        {
                            // Same single retry after a second as for the target folder, but here
                            // a failure only shows a message.
                            Directory.Delete(tempArchiveUnpackDir, true);

                            if (Directory.Exists(tempArchiveUnpackDir))
                            {
                                Thread.Sleep(1000);
                                Directory.Delete(tempArchiveUnpackDir, true);
                            }
                        }
                    }
                    catch (Exception ex4)
                    {
                        MessageBox.Show("Folder Delete problem. " + ex4.Message);
                    }

                    message = "Cleaning up... ";
                    progressPercent = Convert.ToInt32(100);
                    worker.ReportProgress(progressPercent, message);

                    try
                    {
                        // Removing the archive is what takes it out of the next scan.
                        File.Delete(archivePath);
                    }
                    catch (Exception ex5)
                    {
                        MessageBox.Show("Archive Delete problem. " + ex5.Message);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Worker Exception! " + ex.Message);
                    // filename is InstallUpdate's parameter, the same path string the scan
                    // produced, so the next scan skips this archive.
                    _failedUpdates.Add(filename);
                }
                return;
            });

            worker.RunWorkerAsync(filename);
        }

        /// <summary>
        /// Tests whether path, once resolved to a full path, lies below folder. The folder gets
        /// exactly one trailing separator, so C:\Mods does not match C:\ModsOld\x, and the folder
        /// itself does not count as inside it. Letter case is ignored.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the deserialized metadata with Licensed forced to false. It returns null when
        /// the file is missing or unreadable, or when it holds no ModuleMetaData, because every
        /// exception is swallowed.
        /// </summary>
        private ModuleMetaData LoadModuleMetaData(string filename)
        {
            ModuleMetaData config = null;
            XmlSerializer serializer = new XmlSerializer(typeof(ModuleMetaData));

            try
            {
                if (File.Exists(filename))
                {
                    using (StreamReader reader = new StreamReader(filename))
                    {
                        config = serializer.Deserialize(reader) as ModuleMetaData;
                        config.Licensed = false;
                    }
                }
            }
            catch (Exception)
            { }

            return config;
        }

        /// <summary>
        /// Copies only the top-level files of fromFolder into toFolder, creating toFolder if needed
        /// and overwriting files of the same name. Subfolders are not copied, and errors are shown
        /// in a message rather than thrown.
        /// </summary>
        private void CopyAllFiles(string fromFolder, string toFolder)
        {
            if (System.IO.Directory.Exists(fromFolder))
            {
                try
                {
                    //  copy contents of the temporary unpack folder to the target folder
                    if (!Directory.Exists(toFolder))
                    {
                        Directory.CreateDirectory(toFolder);
                    }

                    DirectoryInfo di = new DirectoryInfo(fromFolder);
                    FileInfo[] files = di.GetFiles();
                    foreach (FileInfo file in files)
                    {
                        File.Copy(file.FullName, Path.Combine(toFolder, file.Name), true);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Copy All Error: " + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("That's odd. The folder '" + fromFolder + "' does not exist. This is the spot your downloaded files are meant to be sitting...");
            }
        }

        /// <summary>
        /// Reached when a scan finds nothing left to install: it starts the main program from
        /// BootStrapProgramPath and closes this window.
        /// </summary>
        private void Finish()
        {
            System.Diagnostics.Process.Start(Path.Combine(BootStrapProgramPath, "VA Gateway.exe"));
            Close();
        }

        #endregion methods

        /// <summary>
        /// Lets the user leave early, starting the main program in the same way as Finish.
        /// </summary>
        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Path.Combine(BootStrapProgramPath, "VA Gateway.exe"));
            Close();
        }
    }
}
