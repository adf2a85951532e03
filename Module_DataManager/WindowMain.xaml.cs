/*
 * The main window of a data manager module. It shows a local file tree rooted at a data folder and
 * an online file tree from a file server, and moves files between the two. The constructor and
 * Loaded read the start arguments, build the local tree and log in through a background request.
 * That request stores the server's cookies in StoredCookies, and SessionAuthorized, which decides
 * whether most commands are enabled, reads them. Plain uploads gather the chosen files and hand
 * them to an upload window. Downloads and folder syncs first queue online folders in FoldersToFill
 * and load each one fully; each load raises ExpandCompleteEvent, which calls FillNextQueuedFolder
 * again, and when the queue is empty _nextProcess picks the step that builds the transfer list. A
 * FileSystemWatcher keeps the local tree in step with the disk unless UseFileSystemWatcher is
 * switched off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonLib.HelperCode;
using ClientLib;
using Module_DataManager.Controls;
using Module_DataManager.Controls.LocalFileExplorer;
using Module_DataManager.Controls.LocalFileExplorer.ViewModel;
using Module_DataManager.Controls.OnlineFileExplorer;
using Module_DataManager.Controls.OnlineFileExplorer.ViewModel;
using Module_DataManager.HelperCode;
using System.Threading;
using SolneNex;
using System.Windows.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Module_DataManager.DownloadCode;
using ZentaTra.HelperCode;
using CommonWindows;

namespace Module_DataManager
{
    /// <summary>
    /// Interaction logic for WindowMain.xaml
    /// </summary>
    public partial class WindowMain : Window, INotifyPropertyChanged
    {

        #region --Members--

        /// <summary>
        /// Each routed command below pairs with a ...CommandHandler method and a ...CanExecute
        /// method in the Event Handlers region. The text and the name passed to each command are
        /// both the field's own name.
        /// </summary>
        public static RoutedUICommand UploadSelectedFilesCommand = new RoutedUICommand("UploadSelectedFilesCommand", "UploadSelectedFilesCommand", typeof(WindowMain));
        public static RoutedUICommand DownloadSelectedFilesCommand = new RoutedUICommand("DownloadSelectedFilesCommand", "DownloadSelectedFilesCommand", typeof(WindowMain));
        public static RoutedUICommand UpsynchSelectedFoldersCommand = new RoutedUICommand("UpsynchSelectedFoldersCommand", "UpsynchSelectedFoldersCommand", typeof(WindowMain));
        public static RoutedUICommand DownsynchSelectedFoldersCommand = new RoutedUICommand("DownsynchSelectedFoldersCommand", "DownsynchSelectedFoldersCommand", typeof(WindowMain));
        public static RoutedUICommand ConnectCommand = new RoutedUICommand("ConnectCommand", "ConnectCommand", typeof(WindowMain));
        public static RoutedUICommand LoginCommand = new RoutedUICommand("LoginCommand", "LoginCommand", typeof(WindowMain));
        public static RoutedUICommand LogoutCommand = new RoutedUICommand("LogoutCommand", "LogoutCommand", typeof(WindowMain));

        public static RoutedUICommand ExploreLocalFolderCommand = new RoutedUICommand("ExploreLocalFolderCommand", "ExploreLocalFolderCommand", typeof(WindowMain));
        public static RoutedUICommand DeleteSelectedLocalCommand = new RoutedUICommand("DeleteSelectedLocalCommand", "DeleteSelectedLocalCommand", typeof(WindowMain));
        public static RoutedUICommand CreateLocalFolderCommand = new RoutedUICommand("CreateLocalFolderCommand", "CreateLocalFolderCommand", typeof(WindowMain));
        public static RoutedUICommand SelectNoneLocalCommand = new RoutedUICommand("SelectNoneLocalCommand", "SelectNoneLocalCommand", typeof(WindowMain));
        public static RoutedUICommand RefreshLocalCommand = new RoutedUICommand("RefreshLocalCommand", "RefreshLocalCommand", typeof(WindowMain));
        public static RoutedUICommand RefreshRemoteCommand = new RoutedUICommand("RefreshRemoteCommand", "RefreshRemoteCommand", typeof(WindowMain));
        public static RoutedUICommand ChooseLocalRootCommand = new RoutedUICommand("ChooseLocalRootCommand", "ChooseLocalRootCommand", typeof(WindowMain));

        public static RoutedUICommand DeleteSelectedRemoteCommand = new RoutedUICommand("DeleteSelectedRemoteCommand", "DeleteSelectedRemoteCommand", typeof(WindowMain));
        public static RoutedUICommand CreateOnlineFolderCommand = new RoutedUICommand("CreateOnlineFolderCommand", "CreateOnlineFolderCommand", typeof(WindowMain));
        public static RoutedUICommand SelectNoneOnlineCommand = new RoutedUICommand("SelectNoneOnlineCommand", "SelectNoneOnlineCommand", typeof(WindowMain));
        public static RoutedUICommand RemoteFilesCommand = new RoutedUICommand("RemoteFilesCommand", "RemoteFilesCommand", typeof(WindowMain));

        /// <summary>
        /// Backs the Settings property. The default is null, and the constructor fills it from
        /// ClientLib.ServerSettings, whose Password is the fallback when no password is passed in.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(GlobalProperties), typeof(WindowMain), new UIPropertyMetadata(null));

        /// <summary>
        /// Every fsw_ handler checks this first and returns at once while it is false.
        /// DeleteSelectedLocalFilesAndFolders clears it while it deletes a folder tree, so the tree
        /// is updated by one RemoveFolder call and not by one watcher event per deleted entry.
        /// </summary>
        public bool UseFileSystemWatcher { get; set; }
        /// <summary>
        /// Holds the login session. RequestAuthorization replaces it with the container that
        /// received the server's cookies. SessionAuthorized looks in it for the forms
        /// authentication cookie, and every server request, upload item and download item is handed
        /// this container.
        /// </summary>
        public CookieContainer StoredCookies = new CookieContainer();
        /// <summary>
        /// Only one watcher is live at a time. ReloadLocalFilesInfo disposes any existing watcher
        /// before it creates a new one on the current RootFolder.
        /// </summary>
        private FileSystemWatcher fsw = null;

        /// <summary>
        /// A progress window created anew for each online folder being filled.
        /// treeviewOnline_ExpandCompleteEvent closes it, and treeviewOnline_RaiseMessageEvent
        /// passes the tree's messages to it while it is loaded.
        /// </summary>
        private WindowProgressMessages windowEnumerateOnlineFolders;
        /// <summary>
        /// Names the step that runs once FoldersToFill is empty, either
        /// "ContinueDownloadSelectedFiles" or "ContinueUploadSelectedFiles". FillOnlineFolders and
        /// FillNextQueuedFolder switch on it, and any other value makes them do nothing, so it must
        /// be set before a fill starts.
        /// </summary>
        private string _nextProcess = string.Empty;
        /// <summary>
        /// True when the fill was started by DownloadSelectedFiles and false when it was started by
        /// DownsynchSelectedFolders. ContinueDownloadSelectedFiles uses it to narrow the collected
        /// files to what the user selected.
        /// </summary>
        private bool _downloadSelectionOnly = false;
        #endregion

        /// <summary>
        /// Works as a first-in-first-out queue. Folders are appended at the end, and
        /// FillNextQueuedFolder takes and removes index 0, so folders are loaded one after another
        /// in the order they were queued.
        /// </summary>
        List<OnlineObjectViewModel> FoldersToFill = new List<OnlineObjectViewModel>();

        #region --ctor & Window Events--

        /// <summary>
        /// Only wires events and reads the start values here. Anything that needs FileServerUrl or
        /// visible dialogs waits for Loaded, because FileServerUrl is only assigned there.
        /// </summary>
        public WindowMain()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(WindowMain_Loaded);

            this.Closing += new System.ComponentModel.CancelEventHandler(WindowMain_Closing);
            // Progress text raised by the online tree while it loads folders is passed to
            // windowEnumerateOnlineFolders.
            this.treeviewOnline.RaiseMessageEvent += new OnlineFileExplorer.RaiseMessageEventHandler(treeviewOnline_RaiseMessageEvent);
            // The watcher events are honoured from the start. The watcher itself is created later
            // by ReloadLocalFilesInfo.
            this.UseFileSystemWatcher = true;

            this.Settings = ClientLib.ServerSettings.GetServerSettings();

            // The argument names match the name=value arguments that ModuleSetup.ModuleStartInfo
            // builds for a module: it adds datapath, and it adds username only when credentials
            // exist. It adds no password argument, so when ValueOfArg yields null the ?? falls
            // back to the stored server settings.
            this.RootFolder = ClientLib.ComandLineArgs.ValueOfArg("datapath");
            this.Username = ClientLib.ComandLineArgs.ValueOfArg("username");
            this.Password = ClientLib.ComandLineArgs.ValueOfArg("password") ?? this.Settings.Password;

        }

        /// <summary>
        /// Runs once the window exists. It sets the server address, builds the local tree (which
        /// may first ask for a folder), and binds the window to itself. It then logs in: it shows
        /// the login dialog when either credential is missing and otherwise sends the request
        /// directly.
        /// </summary>
        void WindowMain_Loaded(object sender, RoutedEventArgs e)
        {
            // This must be set before any server call or any read of SessionAuthorized, since both
            // build a Uri from it. A missing "FileServer" app setting falls back to the built-in
            // address.
            this.FileServerUrl = System.Configuration.ConfigurationManager.AppSettings["FileServer"] ?? "http://data.fileserver.example";
            ReloadLocalFilesInfo();
            // DataContext is set after the local tree is built, so the first bindings already see
            // the loaded tree and the Settings value.
            this.DataContext = this;

            if (Username == null || Username.Length == 0 || Password == null || Password.Length == 0)
            {
                Login();
            }
            else
            {
                RequestAuthorization();
            }
        }

        /// <summary>
        /// Watcher events arrive on a worker thread. When the call is off the UI thread, it
        /// re-invokes itself synchronously through the Dispatcher, and the second call passes the
        /// check and updates the tree view model on the UI thread. The blocking Invoke also holds
        /// the watcher thread until the tree has been updated.
        /// </summary>
        private void fsw_Renamed(object sender, RenamedEventArgs e)
        {
            if (!UseFileSystemWatcher)
            {
                return;
            }
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => fsw_Renamed(sender, e)));
                return;
            }
            // BRIRORENFileServerHelpers.IsFile decides whether the tree updates a file entry or a
            // folder entry.
            if (BRIRORENFileServerHelpers.IsFile(e.OldFullPath))
            {
                this.treeviewLocal.FileTreeViewModel.RenameFile(e.OldFullPath, e.FullPath);
                return;
            }
            else
            {
                this.treeviewLocal.FileTreeViewModel.RenameFolder(e.OldFullPath, e.FullPath);
                return;
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one always goes through Application.Current.Dispatcher
        /// and does not check CheckAccess first. The lambda runs on the UI thread while the watcher
        /// thread waits.
        /// </summary>
        private void fsw_Created(object sender, FileSystemEventArgs e)
        {
            if (!UseFileSystemWatcher)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(
                    () =>
                    {
                        if (BRIRORENFileServerHelpers.IsFile(e.FullPath))
                        {
                            this.treeviewLocal.FileTreeViewModel.AddFile(e.FullPath);
                            return;
                        }
                        else
                        {
                            // When a folder is created, AddFolder is followed by a full
                            // ReloadLocalFilesInfo. That call rebuilds every root folder and
                            // replaces fsw, so the watcher that raised this event is disposed.
                            this.treeviewLocal.FileTreeViewModel.AddFolder(e.FullPath);
                            ReloadLocalFilesInfo();  //HACK - shouldnt need this extra call, but without it files dont display and I dont know why
                            return;
                        }
                    }
                ));
        }

        /// <summary>
        /// Same marshalling pattern as fsw_Renamed. A deleted path is removed from the tree as a
        /// file or as a folder according to BRIRORENFileServerHelpers.IsFile.
        /// </summary>
        private void fsw_Deleted(object sender, FileSystemEventArgs e)
        {
            if (!UseFileSystemWatcher)
            {
                return;
            }
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => fsw_Deleted(sender, e)));
                return;
            }
            if (BRIRORENFileServerHelpers.IsFile(e.FullPath))
            {
                this.treeviewLocal.FileTreeViewModel.RemoveFile(e.FullPath);
                return;
            }
            else
            {
                this.treeviewLocal.FileTreeViewModel.RemoveFolder(e.FullPath);
                return;
            }
        }

        /// <summary>
        /// Same marshalling pattern as fsw_Renamed. It then branches on the event's ChangeType and
        /// does nothing for any type other than Changed or Created.
        /// </summary>
        private void fsw_Changed(object sender, FileSystemEventArgs e)
        {
            if (!UseFileSystemWatcher)
            {
                return;
            }
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => fsw_Changed(sender, e)));
                return;
            }

            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Changed:
                    {
                        // A changed entry is renamed to its own path. This reuses RenameFile and
                        // RenameFolder to refresh that one node in the tree, with no rebuild of
                        // the rest.
                        if (BRIRORENFileServerHelpers.IsFile(e.FullPath))
                        {
                            this.treeviewLocal.FileTreeViewModel.RenameFile(e.FullPath, e.FullPath);
                            return;
                        }
                        else
                        {
                            this.treeviewLocal.FileTreeViewModel.RenameFolder(e.FullPath, e.FullPath);
                            return;
                        }
                    }
                case WatcherChangeTypes.Created:
                    {
                        if (BRIRORENFileServerHelpers.IsFile(e.FullPath))
                        {
                            this.treeviewLocal.FileTreeViewModel.AddFile(e.FullPath);
                            return;
                        }
                        else
                        {
                            this.treeviewLocal.FileTreeViewModel.AddFolder(e.FullPath);
                            return;
                        }
                    }
                case WatcherChangeTypes.Deleted:
                case WatcherChangeTypes.Renamed:
                case WatcherChangeTypes.All:
                default:
                    return;
            }
        }

        /// <summary>
        /// Closing this window ends the whole application, including any upload, download or
        /// progress windows it owns.
        /// </summary>
        private void WindowMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Pre-fills the login dialog with the current values. If the dialog is not confirmed,
        /// nothing changes. Null fields come back as empty strings, and authorization is requested
        /// only when both the username and the password are non-empty, so a blank entry leaves the
        /// session logged out with no message.
        /// </summary>
        private void Login()
        {
            var Login = new WindowLogin();
            Login.loginDetails.Username = Username;
            Login.loginDetails.Password = Password;
            Login.loginDetails.RememberPassword = RememberPassword;
            Login.Owner = this;
            Login.ShowDialog();
            if (Login.DialogResult != true)
            {
                return;
            }
            Username = Login.loginDetails.Username ?? string.Empty;
            Password = Login.loginDetails.Password ?? string.Empty;
            RememberPassword = Login.loginDetails.RememberPassword;
            
            if (Username.Length > 0 && Password.Length > 0)
            {
                RequestAuthorization();
            }
        }

        /// <summary>
        /// Only asks the server to end the session. StoredCookies is reset inside
        /// RequestDeauthorization according to the server's reply.
        /// </summary>
        private void Logout()
        {
            RequestDeauthorization();
        }

        /// <summary>
        /// The local data root. Null means no folder has been chosen yet; ReloadLocalFilesInfo then
        /// asks for one, and GetSelectedRootFoldersLocal and ContinueDownloadSelectedFiles read it
        /// directly.
        /// </summary>
        public string RootFolder { get; set; }
        public GlobalProperties Settings { get { return (GlobalProperties)GetValue(SettingsProperty); } set { SetValue(SettingsProperty, value); } }
        public string FileServerUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Only passed to and read back from the login dialog here.
        /// </summary>
        public bool RememberPassword { get; set; }

        #endregion

        #region --Private Methods still subject to refactoring--

        /// <summary>
        /// Rebuilds the local tree from RootFolder. With no root it asks for one; if it is still
        /// null afterwards it reports this and stops. A missing folder can be created on Yes; after
        /// No or Cancel the folder is still missing, the existence check below fails and nothing is
        /// loaded. Only the subfolders directly under RootFolder become root nodes, so files lying
        /// in RootFolder itself are not shown.
        /// </summary>
        private void ReloadLocalFilesInfo()
        {
            if (RootFolder == null)
            {
                SelectRootFolder();
            }
            if (RootFolder != null)
            {
                if (!System.IO.Directory.Exists(RootFolder))
                {
                    var result = System.Windows.MessageBox.Show(
                        "The local file area you are attempting to read does not exist!" + System.Environment.NewLine + System.Environment.NewLine + RootFolder +
                        System.Environment.NewLine + System.Environment.NewLine + "Would you like me to try and create this folder for you now?", "Nope, no good...", MessageBoxButton.YesNoCancel, MessageBoxImage.Stop);
                    // Only Yes tries to create the folder. A failed creation is reported, and the
                    // Exists check that follows then skips the rebuild.
                    if (result == MessageBoxResult.Yes)
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(RootFolder);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("I had a problem trying to create the folder: " + ex.Message);
                        }
                    }
                }
                if (System.IO.Directory.Exists(RootFolder))
                {
                    // The old root nodes are cleared before new ones are added, so repeated calls
                    // do not duplicate entries.
                    this.treeviewLocal.FileTreeViewModel.RootFolders.Clear();

                    foreach (String folder in System.IO.Directory.GetDirectories(RootFolder))
                    {
                        // A folder named exactly DDS_FILES is left out of the tree. The comparison
                        // is ordinal and case-sensitive, so "dds_files" would still be listed.
                        if (System.IO.Path.GetFileName(folder) == "DDS_FILES")
                            continue; // not to process DDS_FILES folder
                        this.treeviewLocal.AddRootFolder(folder);
                    }

                    // The previous watcher is disposed first. Otherwise two watchers would both
                    // fire for the same disk changes and update the tree twice.
                    if (fsw != null)
                    {
                        fsw.Dispose();
                        fsw = null;
                    }

                    fsw = new FileSystemWatcher(RootFolder);
                    // IncludeSubdirectories makes changes at any depth below RootFolder reach the
                    // handlers, not only changes to the root folders themselves.
                    fsw.IncludeSubdirectories = true;
                    fsw.EnableRaisingEvents = true;

                    fsw.Changed += new FileSystemEventHandler(fsw_Changed);
                    fsw.Deleted += new FileSystemEventHandler(fsw_Deleted);
                    fsw.Renamed += new RenamedEventHandler(fsw_Renamed);
                    fsw.Created += new FileSystemEventHandler(fsw_Created);
                    return;
                }
            }
            else
            {
                System.Windows.MessageBox.Show("No local file area has been selected!");
                return;
            }
        }

        /// <summary>
        /// Uses the WinForms folder dialog and pre-selects the current root when one is set.
        /// RootFolder changes only on OK; after Cancel it keeps its old value, which may still be
        /// null.
        /// </summary>
        private void SelectRootFolder()
        {
            var FBD = new System.Windows.Forms.FolderBrowserDialog();

            FBD.Description = "Select Local Data folder";
            if (RootFolder != null)
            {
                if (RootFolder.Length > 0)
                {
                    FBD.SelectedPath = RootFolder;
                }
            }
            System.Windows.Forms.DialogResult result = FBD.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                RootFolder = FBD.SelectedPath;
            }
        }

        /// <summary>
        /// Empties the online tree at once, then asks FolderSearcher.aspx for the top-level listing
        /// using the session cookies. The tree is filled again only when LoadingFinishedEvent
        /// delivers the result table to onlineFileInfo_LoadingFinishedEvent.
        /// </summary>
        private void ReloadOnlineFilesInfo()
        {
            treeviewOnline.TreeViewModel.RootObjects.Clear();

            OnlineFileInfo onlineFileInfo = new OnlineFileInfo(this.StoredCookies, new Uri(this.FileServerUrl + "/FolderSearcher.aspx"));
            onlineFileInfo.LoadingFinishedEvent += new OnlineFileInfo.LoadingFinishedEventHandler(onlineFileInfo_LoadingFinishedEvent);
            onlineFileInfo.SearchOnlineFolder();
        }

        /// <summary>
        /// Builds a new top-level tree model from the server's table, one node per row. It reads
        /// the columns Name, ObjectType, FolderId or FileId, Size, DateModified and ChildCount, and
        /// then swaps the whole model in, so any earlier nodes and their selection state are
        /// replaced.
        /// </summary>
        private void onlineFileInfo_LoadingFinishedEvent(object sender, DataTable dataTable)
        {
            OnlineTreeViewModel onlineTreeViewModel = new OnlineTreeViewModel();
            foreach (DataRow dataRow in dataTable.Rows)
            {
                OnlineObjectViewModel onlineObjectViewModel = new OnlineObjectViewModel(dataRow["Name"].ToString());


                // The type is compared in lower case. Any value other than "folder" is handled as
                // a file, so such a row must carry the FileId, Size and DateModified columns, or
                // the conversions below fail.
                switch (dataRow["ObjectType"].ToString().ToLowerInvariant())
                {
                    case "folder":
                        {
                            onlineObjectViewModel.Type = OnlineObjectType.Folder;
                            onlineObjectViewModel.Id = System.Convert.ToInt64(dataRow["FolderId"]);
                            break;
                        }
                    default:   // "file"
                        {
                            onlineObjectViewModel.Type = OnlineObjectType.File;
                            onlineObjectViewModel.Id = System.Convert.ToInt64(dataRow["FileId"]);
                            onlineObjectViewModel.Size = System.Convert.ToInt64(dataRow["Size"]);
                            // DateModified is read as a DateTime tick count, in units of 100
                            // nanoseconds from 1 January of year 1. For example, 864000000000
                            // ticks is one day, which gives 2 January of year 1.
                            onlineObjectViewModel.Modified = new DateTime(Convert.ToInt64(dataRow["DateModified"]));
                            break;
                        }
                }

                // A node whose ChildCount is above zero gets one DummyNode child, so the tree can
                // show it as expandable before its real children are fetched.
                // AddFolderToOnlineTree and AddFileToOnlineTree treat a folder whose only child is
                // a DummyNode as not yet loaded.
                if (System.Convert.ToInt32(dataRow["ChildCount"]) > 0)
                {
                    OnlineObjectViewModel dummyNode = new OnlineObjectViewModel("Adding children...");
                    dummyNode.Type = OnlineObjectType.DummyNode;
                    onlineObjectViewModel.Children.Add(dummyNode);
                }
                onlineTreeViewModel.AddRootFolder(onlineObjectViewModel);
            }

            treeviewOnline.TreeViewModel = onlineTreeViewModel;
        }

        #endregion

        #region --Event Handlers--

        private void UploadSelectedFilesCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            UploadSelectedFiles();
        }

        /// <summary>
        /// Requires a session and at least one local selection. Online, it allows either an empty
        /// tree (UploadSelectedFiles then uses a hidden root with Id -1) or at least one selected
        /// online object, which that method narrows down to a single target folder.
        /// </summary>
        private void UploadSelectedFilesCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.SessionAuthorized
                && this.treeviewOnline != null
                && this.treeviewLocal.SelectedObjects.Count >= 1
                && (this.treeviewOnline.TreeViewModel.RootObjects.Count == 0 || this.treeviewOnline.SelectedObjects.Count >= 1));
        }

        private void DownloadSelectedFilesCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            DownloadSelectedFiles();
        }

        private void DownloadSelectedFilesCommandHandlerCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requires a session, at least one selected online object, and no more than one
            // selected local object.
            e.CanExecute = this.SessionAuthorized && this.treeviewLocal.SelectedObjects.Count <= 1 && this.treeviewOnline != null && this.treeviewOnline.SelectedObjects.Count >= 1;
        }

        private void UpsynchSelectedFoldersCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            UpsynchSelectedFolders();
        }

        private void UpsynchSelectedFoldersCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only a session and at least one local selection are needed.
            // GetSelectedRootFoldersLocal later drops any top-level folder that has no online
            // folder of the same name.
            e.CanExecute = this.SessionAuthorized && this.treeviewOnline != null && this.treeviewLocal.SelectedObjects.Count >= 1;
        }

        private void DownsynchSelectedFoldersCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            DownsynchSelectedFolders();
        }

        private void DownsynchSelectedFoldersCommandHandlerCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only a session and at least one online selection are needed. The online folders the
            // selection belongs to are found later by GetSelectedRootFoldersOnline.
            e.CanExecute = this.SessionAuthorized && this.treeviewOnline != null && this.treeviewOnline.SelectedObjects.Count >= 1;
        }

        private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Ends the application with exit code 0. This handler and WindowMain_Closing are the
            // two shutdown paths.
            Application.Current.Shutdown(0);
        }

        private void CloseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void LoginCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Login();
        }

        private void LoginCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Login and logout are mutually exclusive. Both follow SessionAuthorized, which only
            // changes once the background login or logout completes.
            e.CanExecute = !this.SessionAuthorized;
        }

        private void LogoutCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Logout();
        }

        private void LogoutCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SessionAuthorized;
        }

        private void ConnectCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            RequestAuthorization();
        }

        private void ConnectCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.SessionAuthorized;
        }

        private void ExploreLocalFolderCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens Explorer at the selected path. ExploreLocalFolderCommandCanExecute ensures
            // exactly one item is selected and that it is a folder, so index 0 exists.
            System.Diagnostics.Process.Start("explorer.exe", treeviewLocal.SelectedObjects[0].Path);
        }

        private void ExploreLocalFolderCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The folder test compares the full runtime type name of the wrapped object, as every
            // other local type test in this window does.
            e.CanExecute = this.treeviewLocal.SelectedObjects.Count == 1 && this.treeviewLocal.SelectedObjects[0].Object.GetType().ToString() == "System.IO.DirectoryInfo";
        }

        private void DeleteSelectedLocalCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteSelectedLocalFilesAndFolders();
        }

        private void DeleteSelectedLocalCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Deletion needs only a local selection. Each selected item is then handled as a
            // folder or a file by DeleteSelectedLocalFilesAndFolders.
            e.CanExecute = this.treeviewLocal.SelectedObjects.Count >= 1;
        }

        private void CreateLocalFolderCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            CreateLocalFolder();
        }

        private void CreateLocalFolderCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled. CreateLocalFolder itself decides where the new folder goes and
            // rejects a selection that is not one single folder.
            e.CanExecute = true;
        }

        private void SelectNoneLocalCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.treeviewLocal.ClearAllSelected();
        }

        private void SelectNoneLocalCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Clearing is offered only while something is selected on the local side.
            e.CanExecute = this.treeviewLocal.SelectedObjects.Count >= 1;
        }

        private void RefreshLocalCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            ReloadLocalFilesInfo();
        }

        private void RefreshLocalCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void DeleteSelectedRemoteCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteSelectedRemoteFilesAndFolders();
        }

        private void DeleteSelectedRemoteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requires a session and at least one online selection. The delete window receives the
            // whole selection.
            e.CanExecute = this.SessionAuthorized && this.treeviewOnline != null && this.treeviewOnline.SelectedObjects.Count >= 1;
        }

        private void CreateOnlineFolderCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            CreateOnlineFolder();
        }

        private void CreateOnlineFolderCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
           e.CanExecute = false;
        }

        private void SelectNoneOnlineCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.treeviewOnline.ClearAllSelected();
        }

        private void SelectNoneOnlineCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Clearing is offered only while logged in and while something is selected on the
            // online side.
            e.CanExecute = this.SessionAuthorized && this.treeviewOnline != null && this.treeviewOnline.SelectedObjects.Count > 0;
        }

        private void RemoteFilesCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {

        }

        private void RemoteFilesCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SessionAuthorized && this.treeviewOnline != null;
        }

        private void RefreshRemoteCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Reloads only the top level. Folders that were opened before come back unloaded, each
            // with its DummyNode placeholder.
            ReloadOnlineFilesInfo();
        }

        private void RefreshRemoteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SessionAuthorized && this.treeviewOnline != null;
        }

        /// <summary>
        /// The tree is rebuilt even when the folder dialog is cancelled. In that case it is rebuilt
        /// from the unchanged root, which also replaces the watcher.
        /// </summary>
        private void ChooseLocalRootCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            SelectRootFolder();
            ReloadLocalFilesInfo();
        }

        private void ChooseLocalRootCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Worked out on every read: it is true only when StoredCookies holds the forms
        /// authentication cookie for FileServerUrl. WPF cannot see this change by itself, so login
        /// and logout raise PropertyChanged for it and ask the command manager to re-query, and the
        /// command states then follow.
        /// </summary>
        public bool SessionAuthorized
        {
            get
            {
                // An empty container answers false at once, without building a Uri from
                // FileServerUrl.
                if (this.StoredCookies.Count > 0)
                {
                    const string FormsAuthenticationCookieName = ".ASPXAUTH";
                    Cookie cookie = this.StoredCookies.GetCookies(new Uri(this.FileServerUrl))[FormsAuthenticationCookieName];
                    if (cookie != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Shows a wait cursor and sends the credentials to ClientAuth.aspx on a BackgroundWorker
        /// thread. The request gets a fresh cookie container, so no cookies from an old session are
        /// sent. The reply text decides the outcome. The completion handler runs on the UI thread,
        /// because the worker was started from it.
        /// </summary>
        private void RequestAuthorization()
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            // Each credential is escaped before it goes into the query string. A password such as
            // a&b is sent as a%26b, so it cannot split into another parameter.
            Uri targetUri = new Uri(this.FileServerUrl + "/ClientAuth.aspx?u=" + Uri.EscapeDataString(Username ?? string.Empty) + "&p=" + Uri.EscapeDataString(Password ?? string.Empty));
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += new DoWorkEventHandler(
                delegate(object s, DoWorkEventArgs args)
                {
                    DownloadCode.DownloadObject downloadObject = new DownloadCode.DownloadObject(1, targetUri);
                    downloadObject.AssociatedCookies = new CookieContainer();
                    DownloadCode.Download download = new DownloadCode.Download();
                    bool success = download.DownloadNow(ref downloadObject);
                    if (success)
                    {
                        // The reply is matched exactly. "Ok" sets the result to the container that
                        // received the server's cookies, and "Fail" and "Not Ok" show their own
                        // messages. Any other text is shown as unexpected.
                        switch (downloadObject.AllText)
                        {
                            case "Ok":
                                args.Result = downloadObject.AssociatedCookies;
                                break;
                            case "Fail":
                                System.Windows.MessageBox.Show("Looks like you have a problem with your username or password?.", "oops!");
                                break;
                            case "Not Ok":
                                System.Windows.MessageBox.Show("Hmmmm. Apparently we are sending bad data....", "oops!");
                                break;
                            default:
                                {
                                    System.Windows.MessageBox.Show("An unexpected result was returned." + System.Environment.NewLine + downloadObject.AllText, "oops!");
                                    break;
                                }
                        }
                        // A reply that begins with "Ok" but is longer, such as "Ok, welcome", has
                        // already been shown as unexpected by the default branch. It is still
                        // accepted here as a successful login. "Not Ok" does not begin with "Ok",
                        // so it is not accepted.
                        if (downloadObject.AllText.StartsWith("Ok"))
                        {
                            args.Result = downloadObject.AssociatedCookies;
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("There was a problem talking to the server." + System.Environment.NewLine + downloadObject.StatusCode, "oops!");
                    }
                }
            );

            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object s, RunWorkerCompletedEventArgs args)
                {
                    // Result stays null on every failure path, so only a successful reply replaces
                    // StoredCookies. The command re-query, the property notification and the
                    // normal cursor happen in all cases.
                    if (args.Result != null)
                    {
                        if (args.Result.GetType().ToString() == "System.Net.CookieContainer")
                        {
                            this.StoredCookies = args.Result as CookieContainer;
                            // The online tree is loaded only while it is still empty. A later
                            // login therefore keeps a tree that is already loaded and does not
                            // refetch it.
                            if (this.treeviewOnline.TreeViewModel.RootObjects.Count == 0)
                            {
                                ReloadOnlineFilesInfo();
                            }
                        }
                    }
                    // The command states depend on SessionAuthorized, so WPF is told to ask every
                    // CanExecute again now that the cookies may have changed.
                    CommandManager.InvalidateRequerySuggested();
                    OnPropertyChanged("SessionAuthorized");
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            );

            bw.ProgressChanged += new ProgressChangedEventHandler(
                delegate(object s, ProgressChangedEventArgs args)
                {
                }
            );
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Sends the current session cookies to ClientDeauth.aspx on a worker thread. Replies of
        /// "Ok" and "Fail" both reset StoredCookies to an empty container. On "Ok" the completion
        /// handler then installs the container the request used, so SessionAuthorized reflects
        /// whatever that container holds after the server's reply.
        /// </summary>
        private void RequestDeauthorization()
        {
            Uri targetUri = new Uri(this.FileServerUrl + "/ClientDeauth.aspx");

            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += new DoWorkEventHandler(
                delegate(object s, DoWorkEventArgs args)
                {
                    DownloadCode.DownloadObject downloadObject = new DownloadCode.DownloadObject(1, targetUri);
                    // The live session container is sent, so the server can see which session to
                    // end.
                    downloadObject.AssociatedCookies = this.StoredCookies;
                    DownloadCode.Download download = new DownloadCode.Download();
                    bool success = download.DownloadNow(ref downloadObject);
                    if (success)
                    {
                        switch (downloadObject.AllText)
                        {
                            case "Ok":
                                args.Result = downloadObject.AssociatedCookies;
                                this.StoredCookies = new CookieContainer();
                                break;
                            case "Fail":
                                // "Fail" means the server had no session to end, and the local
                                // session is reset to empty all the same.
                                System.Windows.MessageBox.Show("Looks like you weren't logged in...", "oops!");
                                this.StoredCookies = new CookieContainer();
                                break;
                            default:
                                {
                                    System.Windows.MessageBox.Show("An unexpected result was returned." + System.Environment.NewLine + downloadObject.AllText, "oops!");
                                    break;
                                }
                        }
                        // As in RequestAuthorization, a longer reply that begins with "Ok" is
                        // shown as unexpected but still gives a result.
                        if (downloadObject.AllText.StartsWith("Ok"))
                        {
                            args.Result = downloadObject.AssociatedCookies;
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("There was a problem talking to the server." + System.Environment.NewLine + downloadObject.StatusCode, "oops!");
                    }
                }
            );

            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object s, RunWorkerCompletedEventArgs args)
                {
                    if (args.Result != null)
                    {
                        if (args.Result.GetType().ToString() == "System.Net.CookieContainer")
                        {
                            this.StoredCookies = args.Result as CookieContainer;
                        }
                    }
                    // Makes the login and logout commands swap states and lets bindings on
                    // SessionAuthorized refresh.
                    CommandManager.InvalidateRequerySuggested();
                    OnPropertyChanged("SessionAuthorized");
                }
            );

            bw.ProgressChanged += new ProgressChangedEventHandler(
                delegate(object s, ProgressChangedEventArgs args)
                {
                }
            );
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Asks once for the whole selection, then handles each item by the runtime type of the
        /// object it wraps. Folders are deleted recursively, retrying for as long as the user
        /// agrees. Files get a single attempt, and their removal from the tree is left to the
        /// watcher's Deleted event.
        /// </summary>
        public void DeleteSelectedLocalFilesAndFolders()
        {
            if (MessageBoxResult.Yes == System.Windows.MessageBox.Show("Are you sure you want to delete the selected item(s)?", "Deleting...", MessageBoxButton.YesNo))
            {
                foreach (ObjectViewModel objectViewModel in this.treeviewLocal.SelectedObjects)
                {
                    switch (objectViewModel.Object.GetType().ToString())
                    {
                        case "System.IO.DirectoryInfo":
                            {
                                string target_dir = objectViewModel.Path;
                                // The watcher is switched off during the recursive delete, so the
                                // tree does not get one event per file and folder removed. It is
                                // switched back on afterwards, and the folder node is removed
                                // directly.
                                this.UseFileSystemWatcher = false;
                                // Loops while the folder still exists. A successful delete ends
                                // the loop, and after an IOException the loop repeats only if the
                                // user answers Yes; on No the break leaves the loop with the
                                // folder still on disk.
                                while (Directory.Exists(target_dir))
                                {
                                    try
                                    {
                                        // Directory.Delete refuses read-only entries, so the
                                        // attributes are cleared first.
                                        BRIRORENFileServerHelpers.ClearAttributes(target_dir);
                                        Directory.Delete(target_dir, true);
                                    }
                                    catch (System.IO.IOException ex)
                                    {
                                        System.Console.WriteLine("Directory.Delete(target_dir, false);" + System.Environment.NewLine + ex.Message);
                                        // Might be caused by HDD overload of Windows issues (switching to some other task). Let the user decide whether to try again.
                                        if (MessageBoxResult.Yes != System.Windows.MessageBox.Show("The folder could not be deleted:" + System.Environment.NewLine + target_dir + System.Environment.NewLine + ex.Message + System.Environment.NewLine + "Try again?", "Deleting...", MessageBoxButton.YesNo))
                                        {
                                            break;
                                        }
                                    }
                                }
                                this.UseFileSystemWatcher = true;
                                // RemoveFolder runs after the loop however it ended, including
                                // when the user declined to retry.
                                this.treeviewLocal.FileTreeViewModel.RemoveFolder(target_dir);
                                break;
                            }

                        // A file that no longer exists is skipped. An IOException is written to
                        // the console and the file is not retried. A successful delete reaches the
                        // tree through fsw_Deleted, because the watcher is on at this point.
                        case "System.IO.FileInfo":
                            {
                                FileInfo fi = (FileInfo)objectViewModel.Object;
                                if (File.Exists(fi.FullName))
                                {
                                    try
                                    {
                                        File.Delete(fi.FullName);
                                    }
                                    catch (System.IO.IOException ex)
                                    {
                                        System.Console.WriteLine("File.Delete failed" + System.Environment.NewLine + ex.Message);
                                        // Might be caused by HDD overload of Windows issues (switching to some other task). Wait for some time, try again.
                                        System.Threading.Thread.Sleep(0);
                                    }
                                }
                                break;
                            }
                    }
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// After confirmation, the delete window is shown modally with the session cookies and the
        /// online selection. That window does the server calls, and RemoveNodeFromOnlineTree is
        /// public so the tree can be updated from outside this window.
        /// </summary>
        public void DeleteSelectedRemoteFilesAndFolders()
        {
            if (MessageBoxResult.Yes == System.Windows.MessageBox.Show("Are you sure you want to delete the selected item(s)?", "Deleting...", MessageBoxButton.YesNo))
            {
                WindowDeleteManager deleteManager = new WindowDeleteManager(this.StoredCookies);

                deleteManager.Owner = this;
                deleteManager.ObjectsToDelete = this.treeviewOnline.SelectedObjects;
                deleteManager.ShowInTaskbar = false;
                deleteManager.ShowDialog();
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Picks the parent folder, asks for a name, checks it and creates the folder on disk. The
        /// watcher's Created event then adds it to the tree. With no selection the parent is the
        /// first root folder; with one selected folder it is that folder; any other selection is
        /// refused. When the tree has no root folders the folder is made directly in RootFolder.
        /// </summary>
        private void CreateLocalFolder()
        {
            ObjectViewModel rootFolder = null;
            if (this.treeviewLocal.FileTreeViewModel.RootFolders.Count > 0)
            {
                //Set rootFolder to the Path of the first watched folder in the Local Area  (there should always be at least one of these)
                rootFolder = this.treeviewLocal.FileTreeViewModel.RootFolders[0];
                if (this.treeviewLocal.SelectedObjects.Count > 0)
                {
                    if (this.treeviewLocal.SelectedObjects.Count == 1 && this.treeviewLocal.SelectedObjects[0].Object.GetType().ToString() == "System.IO.DirectoryInfo")
                    {
                        rootFolder = this.treeviewLocal.SelectedObjects[0];
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Select a single folder to create the new folder in.");
                        return;
                    }
                }
            }
            InputBoxResult result = WindowInputBox.Show("Enter a name", "New folder", "");

            if (result.OK)
            {
                // The name is trimmed first, so a name made only of spaces counts as empty and
                // gets the "enter a name" message.
                result.Text = result.Text.Trim();
                if (result.Text.Length > 0)
                {
                    // A name holding any character from Path.GetInvalidFileNameChars is refused,
                    // and the message lists every one of those characters.
                    if (result.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                    {
                        StringBuilder errorMessage = new StringBuilder();
                        foreach (char c in Path.GetInvalidFileNameChars())
                        {
                            errorMessage.Append(c + "  ");
                        }
                        System.Windows.MessageBox.Show("The name is invalid. It may not contain any of the following characters:" + System.Environment.NewLine + errorMessage.ToString());
                        return;
                    }

                    // rootFolder is null only when the tree had no root folders, and then
                    // RootFolder itself is the parent.
                    string path = rootFolder == null ? this.RootFolder : rootFolder.Path;

                    // An existing folder is reported and left alone. Creating it again would
                    // succeed silently, because CreateDirectory accepts a folder that already
                    // exists.
                    if (Directory.Exists(Path.Combine(path, result.Text)))
                    {
                        System.Windows.MessageBox.Show("That folder already exists!");
                        return;
                    }
                    try
                    {
                        Directory.CreateDirectory(Path.Combine(path, result.Text));
                    }
                    catch (Exception exception)
                    {
                        System.Windows.MessageBox.Show(exception.Message);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("I don't want to seem difficult, but the whole of this exercise revolves around you entering a name.");
                }
            }
        }

        /// <summary>
        /// The online counterpart of CreateLocalFolder, with the same name checks. The parent Id
        /// stays -1 when nothing is selected; otherwise exactly one selected folder is required.
        /// The server call and the tree update are done by the overload below.
        /// </summary>
        private void CreateOnlineFolder()
        {
            long parentFolderId = -1;
            if (this.treeviewOnline.SelectedObjects.Count > 0)
            {
                if (this.treeviewOnline.SelectedObjects.Count == 1 && this.treeviewOnline.SelectedObjects[0].Type == OnlineObjectType.Folder)
                {
                    parentFolderId = this.treeviewOnline.SelectedObjects[0].Id;
                }
                else
                {
                    System.Windows.MessageBox.Show("Select a single folder to create the new folder in.");
                    return;
                }
            }
            InputBoxResult result = WindowInputBox.Show("Enter a name", "New folder", "");

            if (result.OK)
            {
                result.Text = result.Text.Trim();
                if (result.Text.Length > 0)
                {
                    if (result.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                    {
                        StringBuilder errorMessage = new StringBuilder();
                        foreach (char c in Path.GetInvalidFileNameChars())
                        {
                            errorMessage.Append(c + "  ");
                        }
                        System.Windows.MessageBox.Show("The name is invalid. It may not contain any of the following characters:" + System.Environment.NewLine + errorMessage.ToString());
                        return;
                    }
                    CreateOnlineFolder(parentFolderId, result.Text);
                }
                else
                {
                    System.Windows.MessageBox.Show("I don't want to seem difficult, but the whole of this exercise revolves around you entering a name.");
                }
            }
        }

        /// <summary>
        /// Asks foldercreator.aspx to create the folder, on a worker thread with the session
        /// cookies. The completion handler expects a reply of the form name,parentId,id. For
        /// example, "Reports,12,57" leads to AddFolderToOnlineTree(12, "Reports", 57). If the
        /// request fails, Result stays null and the tree is left unchanged.
        /// </summary>
        private void CreateOnlineFolder(long parentFolderId, string name)   //Used for Online folders
        {
            Uri targetUri = new Uri(this.FileServerUrl + "/foldercreator.aspx?id=" + parentFolderId.ToString() + "&name=" + Uri.EscapeDataString(name));

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(
                delegate(object s, DoWorkEventArgs args)
                {
                    DownloadCode.DownloadObject downloadObject = new DownloadCode.DownloadObject(1, targetUri);
                    downloadObject.AssociatedCookies = this.StoredCookies;
                    DownloadCode.Download download = new DownloadCode.Download();
                    bool success = download.DownloadNow(ref downloadObject);
                    if (success)
                    {
                        args.Result = downloadObject.AllText;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("There was a problem talking to the server." + System.Environment.NewLine + downloadObject.StatusCode, "oops!");
                    }
                }
            );

            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object s, RunWorkerCompletedEventArgs args)
                {
                    if (args.Result != null)
                    {
                        // The reply is split on commas, so a folder name that itself holds a comma
                        // gives more than three parts. Such a reply is reported as an unexpected
                        // result, and the tree is not updated.
                        string[] response = (args.Result.ToString()).Split(new char[] { ',' });
                        if (response.Length == 3)
                        {
                            name = response[0];
                            parentFolderId = System.Convert.ToInt32(response[1]);
                            int id = System.Convert.ToInt32(response[2]);
                            AddFolderToOnlineTree(parentFolderId, name, id);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Unexpected result: " + System.Environment.NewLine + args.Result.ToString());
                        }
                    }
                }
            );
            bw.RunWorkerAsync();
        }

        public void RemoveNodeFromOnlineTree(OnlineObjectViewModel onlineObjectViewModel)
        {
            this.treeviewOnline.TreeViewModel.Remove(onlineObjectViewModel);
        }

        /// <summary>
        /// Adds a server-created folder to the tree. For a plain name, it looks up the parent by
        /// Id. If there is no parent, the folder becomes a new top-level node. If the parent's only
        /// child is a DummyNode, the parent's children are not loaded yet, so nothing is added and
        /// the folder appears once the parent loads. If the parent is already loaded, the folder is
        /// added to it. If the parent has no children, it gets a DummyNode and is collapsed so that
        /// the next expansion fetches the folder.
        /// </summary>
        public void AddFolderToOnlineTree(long parentFolderId, string path, int id)
        {
            if (path.Split(new char[] { '\\' }).Length == 1)
            {
                OnlineObjectViewModel onlineParentFolder = this.treeviewOnline.TreeViewModel.FindFolderById(parentFolderId);
                if (onlineParentFolder == null)
                {
                    //Add to top level items collection and exit.
                    OnlineObjectViewModel newOnlineObjectViewModel = new OnlineObjectViewModel(path);
                    // Each new folder node gets a DummyNode child of its own, so it shows as
                    // expandable and is loaded on its first expansion.
                    newOnlineObjectViewModel.Type = OnlineObjectType.Folder;
                    newOnlineObjectViewModel.Id = id;
                    OnlineObjectViewModel dummyNode = new OnlineObjectViewModel("Adding children...");
                    dummyNode.Type = OnlineObjectType.DummyNode;
                    newOnlineObjectViewModel.Children.Add(dummyNode);
                    this.treeviewOnline.TreeViewModel.AddRootFolder(newOnlineObjectViewModel);
                    return;
                }
                else
                {
                    if (onlineParentFolder.Children.Count > 0)
                    {
                        if (onlineParentFolder.Children.Count == 1 && onlineParentFolder.Children[0].Type == OnlineObjectType.DummyNode)
                        {
                            return;
                        }
                        else
                        {
                            OnlineObjectViewModel onlineChildFolder = new OnlineObjectViewModel(path);
                            onlineChildFolder.Type = OnlineObjectType.Folder;
                            onlineChildFolder.Id = id;
                            OnlineObjectViewModel dummyNode = new OnlineObjectViewModel("Adding children...");
                            dummyNode.Type = OnlineObjectType.DummyNode;
                            onlineChildFolder.Children.Add(dummyNode);
                            onlineParentFolder.AddChild(onlineChildFolder);
                            return;
                        }
                    }
                    else
                    {
                        OnlineObjectViewModel dummyNode = new OnlineObjectViewModel("Adding children...");
                        dummyNode.Type = OnlineObjectType.DummyNode;
                        onlineParentFolder.Children.Add(dummyNode);
                        onlineParentFolder.IsExpanded = false;
                        return;
                    }
                }
            }
            else
            {
                // A path with backslashes is resolved by its parent path, and the method then
                // calls itself with the last part only. For "A\B\C" it looks up the folder "A\B"
                // and adds "C" under that folder's Id. If "A\B" is not in the tree, nothing is
                // added.
                string[] pathSplit = path.Split(new char[] { '\\' });
                string parentPath = string.Join("\\", pathSplit, 0, pathSplit.Length - 1);
                OnlineObjectViewModel onlineParentFolder = this.treeviewOnline.TreeViewModel.FindFolderByPath(parentPath);
                if (onlineParentFolder != null)
                {
                    AddFolderToOnlineTree(onlineParentFolder.Id, pathSplit[pathSplit.Length - 1], id);
                }
            }
        }

        /// <summary>
        /// Records an uploaded file in the tree. A folder that is not loaded yet is left alone,
        /// because its next load fetches the file. In a loaded folder, an existing file with the
        /// uploaded name is first taken out of the selection and out of the folder, so an overwrite
        /// does not leave two entries. An empty folder only gets a DummyNode.
        /// </summary>
        public void AddFileToOnlineTree(string filename, UploadResult uploadResult)
        {
            OnlineObjectViewModel onlineTargetFolder = this.treeviewOnline.TreeViewModel.FindFolderById(uploadResult.FolderId);

            if (onlineTargetFolder != null)
            {
                if (onlineTargetFolder.Children.Count > 0)
                {
                    if (onlineTargetFolder.Children.Count == 1 && onlineTargetFolder.Children[0].Type == OnlineObjectType.DummyNode)
                    {
                        return;
                    }
                    else
                    {
                        //Check to see if we are actually overwriting
                        OnlineObjectViewModel existingFile = null;
                        foreach (OnlineObjectViewModel onlineChildFolder in onlineTargetFolder.Children)
                        {
                            // The old entry is matched on uploadResult.Filename, while the new
                            // node is named from the filename argument.
                            if (onlineChildFolder.Type == OnlineObjectType.File && onlineChildFolder.Name == uploadResult.Filename)
                            {
                                existingFile = onlineChildFolder;
                                break;
                            }
                        }
                        if (existingFile != null)
                        {
                            if (this.treeviewOnline.SelectedObjects.Contains(existingFile))
                            {
                                this.treeviewOnline.SelectedObjects.Remove(existingFile);
                            }
                            onlineTargetFolder.Children.Remove(existingFile);
                        }

                        OnlineObjectViewModel onlineChildFile = new OnlineObjectViewModel(filename);
                        onlineChildFile.Type = OnlineObjectType.File;
                        onlineChildFile.Id = uploadResult.Id;
                        onlineChildFile.Size = uploadResult.Bytes;
                        onlineChildFile.Modified = uploadResult.Modified;
                        onlineTargetFolder.AddChild(onlineChildFile);
                        return;
                    }
                }
                else
                {
                    OnlineObjectViewModel dummyNode = new OnlineObjectViewModel("Adding children...");
                    dummyNode.Type = OnlineObjectType.DummyNode;
                    onlineTargetFolder.Children.Add(dummyNode);
                }
            }
        }

        /// <summary>
        /// Uploads the local selection into one online folder. Selected files go straight into
        /// uploadList, keyed and sorted by full path. Selected folders are expanded to all their
        /// subfolders, and the direct files of each are added. isSubFolderList keeps, for each file
        /// under a selected folder, the folder path to rebuild online, starting at the selected
        /// folder. Any file whose name is longer than 200 characters is reported and skipped.
        /// </summary>
        private void UploadSelectedFiles()
        {
            //Now that I am using a Ctrl+Click approach to selecting multiple targets it is possible to select anything, which includes files and even online targets.  
            //These should all be excluded

            List<ObjectViewModel> srcLocalFolders = new List<ObjectViewModel>();
            SortedList<string, ObjectViewModel> uploadList = new SortedList<string, ObjectViewModel>();
            SortedList<string, string> isSubFolderList = new SortedList<string, string>();  //<src_file_name, target_SubFolder>

            foreach (var uploadItem in this.treeviewLocal.SelectedObjects)
            {
                // Anything that is not a FileInfo is treated as a folder and handled in the folder
                // pass below.
                if (uploadItem.Object.GetType().ToString() != "System.IO.FileInfo")
                {
                    srcLocalFolders.Add(uploadItem);
                    continue;
                }
                else if (Path.GetFileName(uploadItem.Path).Length > 200)
                {
                    System.Windows.MessageBox.Show(
                        "VA Gateway will not currently upload files with names greater than 200 characters (inclusing the extension). You will need to slim down the filename for the below file in order to get it to upload successfully:" 
                        + System.Environment.NewLine + System.Environment.NewLine 
                        + uploadItem.Path);
                    continue;
                }

                // SortedList rejects duplicate keys, so each local path can be queued once only.
                // The folder pass below checks ContainsKey before it adds a file.
                uploadList.Add(uploadItem.Path, uploadItem);  //add the file, we might add more later
            }

            if (srcLocalFolders.Count > 0)
            {
                //if the selections include folders, deal with them now
                List<ObjectViewModel> folders_checked = new List<ObjectViewModel>();
                //Check all the selections to see if there is anything in there of type Folder
                foreach (var srcLocalFolderIndex in srcLocalFolders) 
                {

                    //if <srcLocalFolderIndex is not already present in folders_checked, add it. It will also be followed around subfolders.
                    if (!folders_checked.Contains(srcLocalFolderIndex))
                    {
                        // Each selected folder brings all of its subfolders, at every depth.
                        // Selecting both A and A\B adds B twice, and the Distinct call below
                        // removes the copy.
                        folders_checked.Add(srcLocalFolderIndex);
                        folders_checked.AddRange(GetChildFoldersLocal(srcLocalFolderIndex));
                    }
                }

                srcLocalFolders = folders_checked.Distinct().ToList();  //dedupe the list

                List<string> initialSrcLocalFolders = new List<string>();
                foreach (ObjectViewModel objectViewModel in srcLocalFolders)
                {
                    // The path of every folder, selected or found below a selection, is recorded
                    // here. The loop below uses these paths to find where each file's relative
                    // path starts.
                    initialSrcLocalFolders.Add(objectViewModel.Path);
                }

                foreach (ObjectViewModel objectViewModel in srcLocalFolders)
                {
                    //for each ObjectViewModel go through items that are of type file, and add their path and OVM to the uploadList, provided they havent already been added
                    List<ObjectViewModel> childFiles = GetFirstGenChildFilesLocal(objectViewModel);
                    foreach (ObjectViewModel file in childFiles)
                    {
                        // A file that was also selected directly is already in uploadList and is
                        // not added again.
                        if (!uploadList.ContainsKey(file.Path))
                        {
                            if (Path.GetFileName(file.Path).Length > 200)
                            {
                                System.Windows.MessageBox.Show(
                                    "VA Gateway will not currently upload files with names greater than 200 characters (inclusing the extension). You will need to slim down the filename for the below file in order to get it to upload successfully:" 
                                    + System.Environment.NewLine + System.Environment.NewLine 
                                    + file.Path);
                                continue;   // keep ignoring it in upload list
                            }

                            uploadList.Add(file.Path, file);
                            //Only deal with the first generation child folders.  All others will be dealt with in the next iteration as selectedObjectViewModel
                        }
                    }
                }   //each ObjectViewModel

                //This block of code works out if it is dealing with a sub folder or a top level folder
                for (int i = 0; i < uploadList.Count; i++)
                {
                    //Work out the top level folder for this file...
                    string path = uploadList.Values[i].Parent.Path; //localpath
                    // The parent path is split into segments and tested from the shortest prefix
                    // upward, so the outermost recorded folder wins. For C:\Data\A\B\f.txt with A
                    // selected, the prefixes are C:, C:\Data, then C:\Data\A, which matches at j =
                    // 2, and the stored value is "A\B".
                    string[] split = path.Split(new char[] { '\\' });

                    string testString = string.Empty;
                    for (int j = 0; j < split.Length; j++)
                    {
                        testString = string.Join("\\", split, 0, j + 1);
                        if (initialSrcLocalFolders.Contains(testString))
                        {
                            isSubFolderList.Add(uploadList.Keys[i], string.Join("\\", split, j, split.Length - j));
                            break;
                        }
                    }
                }

            }   //something of type Folder was found

            // The online target is chosen next. A single selected folder is used as it is. A
            // single selected file stands for its parent folder, and a top-level file, which has
            // no parent, is refused. With nothing online at all, a hidden root with Id -1 is used.
            // Every other case, such as several selected objects, is refused.
            OnlineObjectViewModel uploadTarget = null;
            if (this.treeviewOnline.SelectedObjects.Count == 1)
            {
                uploadTarget = this.treeviewOnline.SelectedObjects[0];
                if (uploadTarget.Type != OnlineObjectType.Folder)
                {
                    if (uploadTarget.Parent == null)
                    {
                        System.Windows.MessageBox.Show("You must choose a target folder to upload to!");
                        return;
                    }
                    else
                    {
                        uploadTarget = uploadTarget.Parent;
                    }
                }
            }
            else if (this.treeviewOnline.TreeViewModel.RootObjects.Count == 0)
            {
                uploadTarget = new OnlineObjectViewModel("hidden root");
                uploadTarget.Id = -1;
            }
            else
            {
                System.Windows.MessageBox.Show("You must choose a target folder to upload to!");
                return;
            }

            WindowUploadManager uploadManager = new WindowUploadManager();
            uploadManager.Owner = this;
            for (int i = 0; i < uploadList.Count; i++)
            {
                string targetPath;

                //if its a sub folder, the isSubFolderList will contain a matching key, it will be appended to the targetpath, otherwise it goes to input
                if (isSubFolderList.Keys.Contains(uploadList.Keys[i]))
                {
                    // The online path is the target path plus the relative folder plus the file
                    // name. For a target "Projects", relative folder "A\B" and file f.txt, it is
                    // "Projects\A\B\f.txt".
                    targetPath = uploadTarget.Path + "\\" + isSubFolderList[uploadList.Keys[i]] + "\\" + Path.GetFileName(uploadList.Keys[i]);
                }
                else
                {
                    targetPath = uploadTarget.Path + "\\" + Path.GetFileName(uploadList.Keys[i]);
                }
                // Looks up the file that may already exist at the target path. A null result means
                // the file is new there.
                OnlineObjectViewModel onlineTargetFile = this.treeviewOnline.TreeViewModel.FindFileByPath(uploadTarget, targetPath);
                if (isSubFolderList.Keys.Contains(uploadList.Keys[i]))
                {
                    // Each item carries the local file, the target folder, any existing online
                    // file, its relative folder path ("" for a file that is not under a selected
                    // folder), the PostCatcher.aspx address and the session cookies.
                    uploadManager.AddUploadItem(new UploadItem(new FileInfo(uploadList.Keys[i]), uploadTarget, onlineTargetFile, isSubFolderList[uploadList.Keys[i]], new Uri(this.FileServerUrl + "/PostCatcher.aspx"), this.StoredCookies));
                }
                else
                {
                    uploadManager.AddUploadItem(new UploadItem(new FileInfo(uploadList.Keys[i]), uploadTarget, onlineTargetFile, "", new Uri(this.FileServerUrl + "/PostCatcher.aspx"), this.StoredCookies));

                }
            }
            // The upload window is modal, so this method returns only after that window closes.
            uploadManager.ShowDialog();
        }

        #region --Sub/Child folder methods--
        /// <summary>
        /// Recursive (includes sub-folders).
        /// </summary>
        /// <returns>A list of the child folders of the passed in OVM</returns>
        private List<ObjectViewModel> GetChildFoldersLocal(ObjectViewModel objectViewModel)
        {
            // Walks the view model depth-first, listing each folder before the folders inside it.
            // Anything whose object is not a FileInfo counts as a folder. Null Children gives an
            // empty list.
            List<ObjectViewModel> childFolders = new List<ObjectViewModel>();

            if (objectViewModel.Children != null)
            {
                foreach (ObjectViewModel childObjectViewModel in objectViewModel.Children)
                {
                    if (childObjectViewModel.Object.GetType().ToString() != "System.IO.FileInfo")
                    {
                        childFolders.Add(childObjectViewModel);
                        childFolders.AddRange(GetChildFoldersLocal(childObjectViewModel));
                    }
                }
            }
            return childFolders;
        }

        /// <summary>
        /// Returns only the first generation of child files of the passed in objectViewModel.
        /// </summary>
        /// <returns>A list of the child files of the passed in OVM</returns>
        private List<ObjectViewModel> GetFirstGenChildFilesLocal(ObjectViewModel objectViewModel)
        {
            // Only the direct file children are returned. Files deeper down are picked up because
            // GetChildFoldersLocal lists every subfolder, and each of them is passed here in turn.
            List<ObjectViewModel> filesList = new List<ObjectViewModel>();
            if (objectViewModel.Children != null)
            {
                foreach (ObjectViewModel childObjectViewModel in objectViewModel.Children)
                {
                    if (childObjectViewModel.Object.GetType().ToString() == "System.IO.FileInfo")
                    {
                        filesList.Add(childObjectViewModel);
                    }
                }
            }
            return filesList;
        }
        #endregion

        #region --Synchronising methods--
        /// <summary>
        /// Maps each selected local item to the top-level folder under RootFolder that contains it.
        /// Each top-level folder is kept once, and only if an online root folder has the same name;
        /// the others can optionally be listed to the user. The kept paths are then mapped back to
        /// the root nodes of the local tree. The disk is listed directly, so RootFolder must exist
        /// when this runs.
        /// </summary>
        private List<ObjectViewModel> GetSelectedRootFoldersLocal(bool provideFailureNotice)  //getting this from LOCAL
        {
            List<ObjectViewModel> selectedRootFoldersLocal = new List<ObjectViewModel>();

            List<string> rootFolderPaths = new List<string>(System.IO.Directory.GetDirectories(this.RootFolder));    //Get folder paths
            List<string> rootPathsLocal = new List<string>();
            foreach (ObjectViewModel objectViewModel in this.treeviewLocal.SelectedObjects)
            {
                foreach (string rootFolderPath in rootFolderPaths)
                {
                    // The backslash added to the prefix stops a near-miss. C:\R\Farm matches
                    // C:\R\Farm\x.csv but not C:\R\Farm2\y.csv.
                    if (objectViewModel.Path == rootFolderPath || objectViewModel.Path.StartsWith(rootFolderPath + "\\"))
                    {
                        if (!rootPathsLocal.Contains(rootFolderPath))
                        {
                            rootPathsLocal.Add(rootFolderPath);
                        }
                    }
                }
            }
            var nonExistingRootPathsLocal = new List<string>();

            List<string> rootFolderNamesOnline = this.treeviewOnline.TreeViewModel.RootObjectNames;
            foreach (string rootPathsLocalFolder in rootPathsLocal)
            {
                // Local and online folders are matched only by folder name, through a
                // case-sensitive List.Contains. "farm" locally does not match "Farm" online.
                if (!rootFolderNamesOnline.Contains(Path.GetFileName(rootPathsLocalFolder)))
                {
                    nonExistingRootPathsLocal.Add(rootPathsLocalFolder);
                }
            }
            foreach (string nonExistingRootPath in nonExistingRootPathsLocal)
            {
                rootPathsLocal.Remove(nonExistingRootPath);
            }

            // The message is shown on the first pass only. ContinueUploadSelectedFiles calls this
            // again with false, so the user does not see the same message twice.
            if (provideFailureNotice)
            {
                if (nonExistingRootPathsLocal.Count > 0)
                {
                    StringBuilder errorMessage = new StringBuilder();
                    foreach (string folderName in nonExistingRootPathsLocal)
                    {
                        errorMessage.AppendLine(Path.GetFileName(folderName));
                    }
                    System.Windows.MessageBox.Show("Oops! It appears you don't have access to the following online area(s):" + System.Environment.NewLine + System.Environment.NewLine + errorMessage.ToString());
                }
            }

            if (rootPathsLocal.Count > 0)
            {
                foreach (string rootPath in rootPathsLocal)
                {
                    foreach (ObjectViewModel objectViewModel in this.treeviewLocal.FileTreeViewModel.RootFolders)
                    {
                        if (objectViewModel.Path == rootPath)
                        {
                            selectedRootFoldersLocal.Add(objectViewModel);
                            break;
                        }
                    }
                }
            }
            return selectedRootFoldersLocal;
        }

        /// <summary>
        /// Finds the online root folder with the same name as each local root folder, using
        /// FindRootFolderByPath. Names with no match are skipped, so the result may be shorter than
        /// the input.
        /// </summary>
        private List<OnlineObjectViewModel> GetUploadTargetFolders(List<ObjectViewModel> selectedRootFoldersLocal)
        {
            List<OnlineObjectViewModel> onlineTargetFolders = new List<OnlineObjectViewModel>();

            OnlineObjectViewModel targetFolder;
            foreach (ObjectViewModel objectViewModel in selectedRootFoldersLocal)
            {
                targetFolder = this.treeviewOnline.TreeViewModel.FindRootFolderByPath(Path.GetFileName(objectViewModel.Path));
                if (targetFolder != null)
                {
                    onlineTargetFolders.Add(targetFolder);
                }
            }
            return onlineTargetFolders;
        }

        /// <summary>
        /// Starts a sync from local to online. It disables the window and sets the continuation,
        /// then fills every matching online root folder so that existing online files can be found.
        /// FillNextQueuedFolder later calls ContinueUploadSelectedFiles. When nothing matches, the
        /// window is simply enabled again.
        /// </summary>
        private void UpsynchSelectedFolders()   //Upload (from LOCAL to ONLINE)
        {
            this.IsEnabled = false;
            this.Cursor = Cursors.Wait;
            this._nextProcess = "ContinueUploadSelectedFiles";

            //getting the paths of the top-level folder(s) that were involved in the selections, adding paths to selectedRootFoldersLocal
            List<ObjectViewModel> selectedRootFoldersLocal = this.GetSelectedRootFoldersLocal(true);

            //get a list of top-level OnlineObjectViewModels which match selectedRootFoldersLocal
            List<OnlineObjectViewModel> onlineTargetFolders = GetUploadTargetFolders(selectedRootFoldersLocal);

            if (onlineTargetFolders.Count > 0)
            {
                FillOnlineFolders(onlineTargetFolders);
            }
            else
            {
                this.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Runs after the online roots are fully loaded. It recomputes the local root folders
        /// without the notice, collects every file under them as UploadSelectedFiles does, and
        /// queues all of them in a modal upload window. It then re-enables the window that
        /// UpsynchSelectedFolders disabled.
        /// </summary>
        private void ContinueUploadSelectedFiles()  //Subroutine of UpsynchSelectedFolders
        {
            //getting the paths of the top-level folder(s) that were involved in the selections, adding paths to selectedRootFoldersLocal
            List<ObjectViewModel> selectedRootFoldersLocal = this.GetSelectedRootFoldersLocal(false);

            //get a list of top-level OnlineObjectViewModels which match selectedRootFoldersLocal
            List<OnlineObjectViewModel> onlineTargetFolders = GetUploadTargetFolders(selectedRootFoldersLocal);

            List<ObjectViewModel> srcLocalFolders = new List<ObjectViewModel>();
            SortedList<string, ObjectViewModel> uploadList = new SortedList<string, ObjectViewModel>();
            SortedList<string, string> isSubFolderList = new SortedList<string, string>();


            //Get a list of all the files in the folder
            foreach (var uploadItem in selectedRootFoldersLocal)
            {
                // These entries come from the local tree's RootFolders, which ReloadLocalFilesInfo
                // fills from directories, so they take the folder branch. The file branch keeps
                // the same layout as in UploadSelectedFiles.
                if (uploadItem.Object.GetType().ToString() != "System.IO.FileInfo")
                {
                    srcLocalFolders.Add(uploadItem);
                    continue;   // not a file, keep checking
                }
                else if (Path.GetFileName(uploadItem.Path).Length > 200)
                {
                    System.Windows.MessageBox.Show("VA Gateway will not currently upload files with names greater than 200 characters (inclusing the extension). You will need to slim down the filename for the below file in order to get it to upload successfully:" + System.Environment.NewLine + System.Environment.NewLine + uploadItem.Path);
                    continue;
                }

                uploadList.Add(uploadItem.Path, uploadItem);    //add it to the list of things to do
            }


            if (srcLocalFolders.Count > 0)
            {
                List<ObjectViewModel> folders_checked = new List<ObjectViewModel>();
                foreach (ObjectViewModel objectViewModel in srcLocalFolders)    // objectvm = things from the treeviewLocal.SelectedObjects that are Folders, we should have at least one
                {
                    //if objectViewModel not in list of entries in folders_checked, add it. will navigate around to other related ViewModels also
                    if (!folders_checked.Contains(objectViewModel))
                    {
                        folders_checked.Add(objectViewModel);
                        folders_checked.AddRange(GetChildFoldersLocal(objectViewModel));
                    }
                }
                srcLocalFolders = folders_checked.Distinct().ToList();

                List<string> initialSrcLocalFolders = new List<string>();
                foreach (ObjectViewModel objectViewModel in srcLocalFolders)
                {
                    initialSrcLocalFolders.Add(objectViewModel.Path);
                }

                foreach (ObjectViewModel objectViewModel in srcLocalFolders)    // objectvm = things from the treeviewLocal.SelectedObjects that are Folders, we should have at least one
                {
                    //for each ObjectViewModel go through items that are of type file, and add their path and OVM to the uploadList, provided they havent already been added
                    List<ObjectViewModel> childFiles = GetFirstGenChildFilesLocal(objectViewModel);
                    foreach (ObjectViewModel file in childFiles)
                    {
                        if (!uploadList.ContainsKey(file.Path))
                        {
                            if (Path.GetFileName(file.Path).Length > 200)
                            {
                                System.Windows.MessageBox.Show("VA Gateway will not currently upload files with names greater than 200 characters (inclusing the extension). You will need to slim down the filename for the below file in order to get it to upload successfully:" + System.Environment.NewLine + System.Environment.NewLine + file.Path);
                                continue;   // keep ignoring it in upload list
                            }

                            uploadList.Add(file.Path, file);
                            //Only deal with the first generation child folders.  All others will be dealt with in the next iteration as selectedObjectViewModel
                        }
                    }
                }   //each ObjectViewModel

                //This block of code works out if it is dealing with a sub folder or a top level folder
                for (int i = 0; i < uploadList.Count; i++)
                {
                    //Work out the top level folder for this file...
                    string path = uploadList.Values[i].Parent.Path; //localpath
                    string[] split = path.Split(new char[] { '\\' });

                    string testString = string.Empty;
                    for (int j = 0; j < split.Length; j++)
                    {
                        testString = string.Join("\\", split, 0, j + 1);
                        if (initialSrcLocalFolders.Contains(testString))
                        {
                            // Because the root folders themselves are in the recorded list, each
                            // relative path starts with the top-level folder name.
                            // C:\R\Farm\2020\f.csv gives "Farm\2020".
                            isSubFolderList.Add(uploadList.Keys[i], string.Join("\\", split, j, split.Length - j));
                            break;
                        }
                    }
                }

            }   //something of type Folder was found

            OnlineObjectViewModel uploadTarget;
            uploadTarget = new OnlineObjectViewModel("hidden root");
            // Every item of this sync targets this one object with Id 0. The top-level folder name
            // travels in each item's relative path instead of in a target folder.
            uploadTarget.Id = 0;    //Hard-coded target area for uploading!!!

            WindowUploadManager uploadManager = new WindowUploadManager();
            uploadManager.Owner = this;
            for (int i = 0; i < uploadList.Count; i++)      //all the files that we know we can upload
            {
                string targetPath;

                if (isSubFolderList.Keys.Contains(uploadList.Keys[i])) //context is online
                {
                    if (uploadTarget.Path.Length == 0)
                    {   // have not touched uploadTarget to find its path
                        // While the hidden root has an empty path, the lookup path is just the
                        // relative folder plus the file name, for example "Farm\2020\f.csv". It is
                        // looked up across the whole online tree.
                        targetPath = isSubFolderList[uploadList.Keys[i]] + "\\" + Path.GetFileName(uploadList.Keys[i]);
                    }
                    else
                    {   // we have messed with the uploadTarget path
                        targetPath = uploadTarget.Path + "\\" + isSubFolderList[uploadList.Keys[i]] + "\\" + Path.GetFileName(uploadList.Keys[i]);
                    }
                }
                else
                { //context is online
                    if (uploadTarget.Path.Length == 0)
                    {
                        targetPath = Path.GetFileName(uploadList.Keys[i]);
                    }
                    else
                    {
                        targetPath = uploadTarget.Path + "\\" + Path.GetFileName(uploadList.Keys[i]);
                    }
                }
                // A file that is not yet online gives null here, and the item is then uploaded as
                // a new file.
                OnlineObjectViewModel onlineTargetFile = this.treeviewOnline.TreeViewModel.FindFileByPath(targetPath);  //May return null - this is fine

                //if the isSubFolderList contains the filename, this means it is not in the root folder being force uploaded so needs to be appended with it's sub-folder!
                if (isSubFolderList.Keys.Contains(uploadList.Keys[i]))
                {
                    uploadManager.AddUploadItem(new UploadItem(new FileInfo(uploadList.Keys[i]), uploadTarget, onlineTargetFile, isSubFolderList[uploadList.Keys[i]], new Uri(this.FileServerUrl + "/PostCatcher.aspx"), this.StoredCookies));
                }
                else
                {
                    uploadManager.AddUploadItem(new UploadItem(new FileInfo(uploadList.Keys[i]), uploadTarget, onlineTargetFile, "", new Uri(this.FileServerUrl + "/PostCatcher.aspx"), this.StoredCookies));

                }
            }
            uploadManager.ShowDialog();


            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Starts downloading the online selection. It disables the window, sets the continuation
        /// and marks the run as selection-only. Every selected folder is queued for a full load
        /// before the files are collected. With only files selected, nothing needs loading and the
        /// collecting step runs at once.
        /// </summary>
        private void DownloadSelectedFiles()
        {
            this.IsEnabled = false;
            this.Cursor = Cursors.Wait;
            this._nextProcess = "ContinueDownloadSelectedFiles";
            this._downloadSelectionOnly = true;

            List<OnlineObjectViewModel> foldersToFill = new List<OnlineObjectViewModel>();
            foreach (OnlineObjectViewModel onlineObjectViewModel in this.treeviewOnline.SelectedObjects)
            {
                if (onlineObjectViewModel.Type == OnlineObjectType.Folder)
                {
                    foldersToFill.Add(onlineObjectViewModel);
                }
            }
            if (foldersToFill.Count > 0)
            {
                foreach (OnlineObjectViewModel onlineObjectViewModel in foldersToFill)
                {
                    // Folders are appended to the shared queue; the queue is not cleared first.
                    // FillNextQueuedFolder then works through it one folder at a time.
                    this.FoldersToFill.Add(onlineObjectViewModel);
                }
                this.FillNextQueuedFolder();
            }
            else
            {
                ContinueDownloadSelectedFiles();
            }
        }

        /// <summary>
        /// Starts a sync from online to local. Every top-level online folder that holds part of the
        /// selection is loaded, and _downloadSelectionOnly is false, so everything under those
        /// folders is downloaded, not only the selected items.
        /// </summary>
        private void DownsynchSelectedFolders()
        {
            this.IsEnabled = false;
            this.Cursor = Cursors.Wait;
            this._nextProcess = "ContinueDownloadSelectedFiles";
            this._downloadSelectionOnly = false;
            List<OnlineObjectViewModel> selectedRootFolders = GetSelectedRootFoldersOnline();
            FillOnlineFolders(selectedRootFolders);
        }

        /// <summary>
        /// Takes the first backslash-separated segment of each selected path as the name of its
        /// top-level object. For example, "Farm\2020\f.csv" gives "Farm". Each matching root is
        /// listed once, in the order it is first met.
        /// </summary>
        private List<OnlineObjectViewModel> GetSelectedRootFoldersOnline()
        {
            /*
            Get the available root folders online, then loop through the selected items and determine which folders to fill.
            */
            SortableObservableCollection<OnlineObjectViewModel> rootFoldersOnline = this.treeviewOnline.TreeViewModel.RootObjects;
            List<OnlineObjectViewModel> selectedRootFoldersOnline = new List<OnlineObjectViewModel>();
            foreach (OnlineObjectViewModel onlineObjectViewModel in this.treeviewOnline.SelectedObjects)
            {
                foreach (OnlineObjectViewModel rootFolderCandidate in rootFoldersOnline)
                {
                    if (onlineObjectViewModel.Path.Split(new char[] { '\\' })[0] == rootFolderCandidate.Path)
                    {
                        if (!selectedRootFoldersOnline.Contains(rootFolderCandidate))
                        {
                            selectedRootFoldersOnline.Add(rootFolderCandidate);
                        }
                    }
                }
            }
            return selectedRootFoldersOnline;
        }

        /// <summary>
        /// Queues only the entries of type Folder. If none remain, the continuation named in
        /// _nextProcess runs straight away, so the caller always reaches its next step.
        /// </summary>
        private void FillOnlineFolders(List<OnlineObjectViewModel> selectedRootFolders)
        {
            List<OnlineObjectViewModel> foldersToFill = new List<OnlineObjectViewModel>();
            foreach (OnlineObjectViewModel onlineObjectViewModel in selectedRootFolders)
            {
                if (onlineObjectViewModel.Type == OnlineObjectType.Folder)
                {
                    foldersToFill.Add(onlineObjectViewModel);
                }
            }
            if (foldersToFill.Count > 0)
            {
                foreach (OnlineObjectViewModel onlineObjectViewModel in foldersToFill)
                {
                    this.FoldersToFill.Add(onlineObjectViewModel);
                }
                this.FillNextQueuedFolder();
            }
            else
            {
                switch (this._nextProcess)
                {
                    case "ContinueDownloadSelectedFiles":
                        ContinueDownloadSelectedFiles();
                        break;
                    case "ContinueUploadSelectedFiles":
                        ContinueUploadSelectedFiles();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Takes the next folder from the queue and subscribes to ExpandCompleteEvent for that one
        /// expansion before starting it, so a completion raised during the call is not missed. The
        /// handler unsubscribes and calls this method again, which keeps going until the queue is
        /// empty and then runs the continuation.
        /// </summary>
        private void FillNextQueuedFolder()
        {
            if (this.FoldersToFill.Count > 0)
            {
                OnlineObjectViewModel nextOnlineObjectViewModel = this.FoldersToFill[0];
                this.FoldersToFill.RemoveAt(0);
                this.treeviewOnline.ExpandCompleteEvent += new OnlineFileExplorer.ExpandCompleteEventHandler(treeviewOnline_ExpandCompleteEvent);
                RecursivelyFillFolderTreeStructure(nextOnlineObjectViewModel);
            }
            else
            {
                switch (this._nextProcess)
                {
                    case "ContinueDownloadSelectedFiles":
                        ContinueDownloadSelectedFiles();
                        break;
                    case "ContinueUploadSelectedFiles":
                        ContinueUploadSelectedFiles();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs once the folders are loaded. It re-enables the window, finds the selected top-level
        /// online objects, and gathers the files of every folder below them. With
        /// _downloadSelectionOnly set, it keeps only the selected files. Each file becomes a
        /// download item whose destination under RootFolder mirrors its online path, and the items
        /// are handed to BeginDownload.
        /// </summary>
        private void ContinueDownloadSelectedFiles()
        {
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
            string targetRootFolder = this.RootFolder;
            List<OnlineObjectViewModel> folders = new List<OnlineObjectViewModel>();

            List<OnlineObjectViewModel> filesToDownload = new List<OnlineObjectViewModel>();
            List<OnlineObjectViewModel> rootFilesToDownload = new List<OnlineObjectViewModel>();
            List<DownloadItem> downloadItems = new List<DownloadItem>();

            List<string> rootPathsOnline = new List<string>();
            List<OnlineObjectViewModel> selectedRootFoldersOnline = GetSelectedRootFoldersOnline();

            // These are top-level objects. A top-level file is downloaded straight into
            // RootFolder; a top-level folder is walked below.
            foreach (OnlineObjectViewModel onlineObjectViewModel in selectedRootFoldersOnline)
            {
                if (onlineObjectViewModel.Type == OnlineObjectType.Folder)
                {
                    folders.Add(onlineObjectViewModel);
                    rootPathsOnline.Add(onlineObjectViewModel.Path);
                }
                else if (onlineObjectViewModel.Type == OnlineObjectType.File)
                {
                    rootFilesToDownload.Add(onlineObjectViewModel);
                }
            }
            List<string> initialRootPaths = new List<string>();
            if (rootPathsOnline.Count > 0)
            {
                // Sort now for all 'child' paths to appear directly after a 'parent' path
                rootPathsOnline.Sort();
                initialRootPaths.Add(rootPathsOnline[0]);
                // Only add 'parent' paths to initialRootPaths. This is so that the relative path can be determined.
                if (rootPathsOnline.Count > 1)
                {
                    for (int i = 0; i < rootPathsOnline.Count - 1; i++)
                    {
                        if (!rootPathsOnline[i + 1].StartsWith(rootPathsOnline[i]))
                        {
                            initialRootPaths.Add(rootPathsOnline[i + 1]);
                        }
                    }
                }
            }

            List<OnlineObjectViewModel> foldersChecked = new List<OnlineObjectViewModel>();
            if (folders.Count > 0)
            {
                foreach (OnlineObjectViewModel folder in folders)
                {
                    if (!foldersChecked.Contains(folder))
                    {
                        foldersChecked.Add(folder);
                        // The same depth-first walk as GetChildFoldersLocal, but over online nodes
                        // that are already loaded. A folder reached from two roots is listed twice
                        // and deduplicated below.
                        foldersChecked.AddRange(GetChildFoldersOnline(folder));
                    }
                }
                folders = foldersChecked.Distinct().ToList();
                // List.Sort needs OnlineObjectViewModel to be comparable and throws
                // InvalidOperationException otherwise. The order decides the order in which files
                // are queued.
                folders.Sort();
                foreach (OnlineObjectViewModel folder in folders)
                {
                    filesToDownload.AddRange(GetFirstGenChildFilesOnline(folder));
                }
            }

            if (this._downloadSelectionOnly)
            {
                // only the selected files and the files under the selected folders, each to its place under its top-level folder
                List<OnlineObjectViewModel> selectedObjects = this.treeviewOnline.SelectedObjects;
                // A file is kept if it was selected itself, or if it lies inside a selected folder
                // by path prefix plus backslash. With the folder Farm\2020 selected,
                // Farm\2020\Jan\f.csv is kept, but Farm\2021\g.csv is not.
                filesToDownload = filesToDownload.FindAll(file => selectedObjects.Exists(selected => selected == file || (selected.Type == OnlineObjectType.Folder && (file.Path == selected.Path || file.Path.StartsWith(selected.Path + "\\")))));
                rootFilesToDownload = rootFilesToDownload.FindAll(file => selectedObjects.Contains(file));
            }

            // A file that was already collected from a folder is taken out of the top-level file
            // list, so it is not downloaded twice.
            if (rootFilesToDownload.Count > 0)
            {
                foreach (OnlineObjectViewModel file in filesToDownload)
                {
                    rootFilesToDownload.Remove(file);
                }
            }

            foreach (OnlineObjectViewModel fileName in filesToDownload)
            {
                // Finds the first root path the file's path starts with. It then strips one
                // leading segment for each segment of that root path beyond the first. With the
                // root "A\B" and the path "A\B\c", the single pass removes "A\" and leaves "B\c",
                // which becomes the folder under RootFolder.
                string rootPath = fileName.Path;
                foreach (string initialRootPath in initialRootPaths)
                {
                    if (rootPath.StartsWith(initialRootPath))
                    {
                        string[] splitPath = initialRootPath.Split(new char[] { '\\' });
                        if (splitPath.Length > 1)
                        {
                            for (int i = 0; i < splitPath.Length - 1;i++)
                            {
                                rootPath = rootPath.Substring(splitPath[i].Length + 1);
                            }
                        }
                        break;
                    }
                }
                string destinationFolder = Path.Combine(targetRootFolder, rootPath);
                string destinationFilePath = Path.Combine(destinationFolder, fileName.Name);

                downloadItems.Add(new DownloadItem(fileName.Id, fileName.Size, fileName.Modified, destinationFilePath, new Uri(this.FileServerUrl + "/FileGetter.aspx"), this.StoredCookies));
            }

            foreach (OnlineObjectViewModel file in rootFilesToDownload)
            {
                string destinationFilePath = Path.Combine(targetRootFolder, file.Name);
                // Only top-level files are checked against the 260-character limit of Windows
                // paths. A longer destination is reported and not queued.
                if (destinationFilePath.Length <= 260)
                {
                    downloadItems.Add(new DownloadItem(file.Id, file.Size, file.Modified, destinationFilePath, new Uri(this.FileServerUrl + "/FileGetter.aspx"), this.StoredCookies));
                }
                else
                {
                    System.Windows.MessageBox.Show("You are attemping to download a file to a folder that will result in the total older and file name length being greater than 260 characters. This isn't allowed by the Windows OS!" + System.Environment.NewLine + destinationFilePath);
                }
            }
            BeginDownload(targetRootFolder, downloadItems);
        }

        /// <summary>
        /// Shows the download window modally. The local tree is then rebuilt from disk, so the
        /// downloaded files appear even if watcher events were missed. The rebuild also replaces
        /// the watcher.
        /// </summary>
        private void BeginDownload(string targetRootFolder, List<DownloadItem> downloadItems)
        {
            WindowDownloadManager downloadManager = new WindowDownloadManager();
            downloadManager.Owner = this;
            for (int i = 0; i < downloadItems.Count; i++)
            {
                downloadManager.AddDownloadItem(downloadItems[i]);
            }
            downloadManager.ShowDialog();
            ReloadLocalFilesInfo();
        }

        /// <summary>
        /// The online counterpart of GetChildFoldersLocal. It lists every loaded Folder node below
        /// the given node, depth-first and parents first, and returns an empty list for null
        /// Children.
        /// </summary>
        private List<OnlineObjectViewModel> GetChildFoldersOnline(OnlineObjectViewModel onlineObjectViewModel)
        {
            List<OnlineObjectViewModel> childFolders = new List<OnlineObjectViewModel>();

            if (onlineObjectViewModel.Children != null)
            {
                foreach (OnlineObjectViewModel childObjectViewModel in onlineObjectViewModel.Children)
                {
                    if (childObjectViewModel.Type == OnlineObjectType.Folder)
                    {
                        childFolders.Add(childObjectViewModel);
                        childFolders.AddRange(GetChildFoldersOnline(childObjectViewModel));
                    }
                }
            }
            return childFolders;
        }

        /// <summary>
        /// Only the direct File children are returned. DummyNode placeholders and folders are left
        /// out.
        /// </summary>
        private List<OnlineObjectViewModel> GetFirstGenChildFilesOnline(OnlineObjectViewModel onlineObjectViewModel)
        {
            List<OnlineObjectViewModel> filesList = new List<OnlineObjectViewModel>();
            if (onlineObjectViewModel.Children != null)
            {
                foreach (OnlineObjectViewModel childObjectViewModel in onlineObjectViewModel.Children)
                {
                    if (childObjectViewModel.Type == OnlineObjectType.File)
                    {
                        filesList.Add(childObjectViewModel);
                    }
                }
            }
            return filesList;
        }
        #endregion
        #endregion

        #region --Other Event Handling--

        /// <summary>
        /// Ends the load of one queued folder. AllowToClose is set before Close is called on the
        /// progress window. The handler then removes itself; a new delegate to the same method and
        /// target compares equal to the one added, so the removal works. Finally it starts the next
        /// folder, or the continuation when the queue is empty.
        /// </summary>
        private void treeviewOnline_ExpandCompleteEvent(object sender, EventArgs e)
        {
            if (this.windowEnumerateOnlineFolders != null)
            {
                this.windowEnumerateOnlineFolders.AllowToClose = true;
                this.windowEnumerateOnlineFolders.Close();
            }

            this.treeviewOnline.ExpandCompleteEvent -= new OnlineFileExplorer.ExpandCompleteEventHandler(treeviewOnline_ExpandCompleteEvent);
            this.FillNextQueuedFolder();
        }

        /// <summary>
        /// Messages are shown only while a progress window exists and is loaded. Show is called
        /// again in case that window was hidden.
        /// </summary>
        private void treeviewOnline_RaiseMessageEvent(object sender, string message)
        {
            if (this.windowEnumerateOnlineFolders != null)
            {
                if (this.windowEnumerateOnlineFolders.IsLoaded)
                {
                    this.windowEnumerateOnlineFolders.Show();
                    this.windowEnumerateOnlineFolders.ProgressMessage = message;
                }
            }
        }

        /// <summary>
        /// Opens a new progress window, owned by this window, for each folder and starts the online
        /// tree's expansion of it. The tree's ExpandCompleteEvent then moves the queue on through
        /// treeviewOnline_ExpandCompleteEvent.
        /// </summary>
        private void RecursivelyFillFolderTreeStructure(OnlineObjectViewModel onlineObjectViewModel)
        {
            this.windowEnumerateOnlineFolders = new WindowProgressMessages();
            this.windowEnumerateOnlineFolders.ProgressTitle = "Searching '" + onlineObjectViewModel.Name + "' for online files";
            this.windowEnumerateOnlineFolders.Owner = this;
            this.windowEnumerateOnlineFolders.ShowInTaskbar = false;
            this.windowEnumerateOnlineFolders.Show();

            if (onlineObjectViewModel.Type == OnlineObjectType.Folder)
            {
                this.treeviewOnline.ExpandOnlineFolder(onlineObjectViewModel, true);
            }
        }

        #endregion

        #region --INotifyPropertyChanged interface--
        /// <summary>
        /// In the code shown, this event is raised only for SessionAuthorized, after a login or a
        /// logout completes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            // The null check skips raising the event when no binding has subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
