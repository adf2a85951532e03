/*
 * Deletes a queue of remote files and folders one at a time by requesting a delete page on the
 * owning window's file server. The caller fills ObjectsToDelete and supplies cookies before the
 * window loads, and loading starts the chain. Each request runs on a background worker, and its
 * completion removes the head of the list, prunes the owner's online tree on success, and starts
 * the next request. The window closes once the list is empty. The owner must be a WindowMain,
 * which supplies FileServerUrl and RemoveNodeFromOnlineTree.
 */
using System.Windows;
using Module_DataManager.Controls.OnlineFileExplorer.ViewModel;
using System.Net;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using Module_DataManager.DownloadCode;

namespace Module_DataManager
{
    /// <summary>
    /// Interaction logic for WindowDeleteManager.xaml
    /// </summary>
    public partial class WindowDeleteManager : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The cookies are attached to every delete request, so the server sees the caller's
        /// existing session.
        /// </summary>
        public WindowDeleteManager(CookieContainer storedCookies)
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(WindowDeleteManager_Loaded);
            StoredCookies = storedCookies;
        }

        private void WindowDeleteManager_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
            // ObjectsToDelete has to be assigned before the window is shown, because it is read
            // here on load.
            if (ObjectsToDelete.Count > 0)
            {
                DeleteNextRemoteFileOrFolder();
            }
            else Close();//should never happen
        }

        /// <summary>
        /// Consumed from index 0, with each processed item removed, so the list shrinks to empty as
        /// the deletions finish.
        /// </summary>
        public List<OnlineObjectViewModel> ObjectsToDelete { get; set; }

        public CookieContainer StoredCookies { get; set; }

        /// <summary>
        /// Handles only the head of the list. The completion handler calls this method again, so
        /// requests never overlap and always run in list order.
        /// </summary>
        private void DeleteNextRemoteFileOrFolder()
        {
            if (ObjectsToDelete.Count > 0)
            {
                OnlineObjectViewModel onlineObjectViewModel = ObjectsToDelete[0];
                switch (onlineObjectViewModel.Type)
                {
                    case Module_DataManager.HelperCode.OnlineObjectType.File:
                        DeleteSelectedRemoteFile(onlineObjectViewModel.Id);
                        break;
                    case Module_DataManager.HelperCode.OnlineObjectType.Folder:
                        DeleteSelectedRemoteFolder(onlineObjectViewModel.Id);
                        break;
                }
            }
            else Close();//shouldn't happen
        }

        #region Remote File and Folder Methods
        private void DeleteSelectedRemoteFile(long fileId)
        {
            DeleteSelectedRemoteObject(fileId, "file");
        }

        private void DeleteSelectedRemoteFolder(long folderId)
        {
            DeleteSelectedRemoteObject(folderId, "folder");
        }

        private void DeleteSelectedRemoteObject(long id, string type)
        {
            // For id 42 and type "file", this gives "<FileServerUrl>/delete.aspx?id=42&type=file".
            // The Owner cast happens here on the UI thread, before the worker starts.
            Uri targetUri = new Uri(((WindowMain)Owner).FileServerUrl + "/delete.aspx?id=" + id.ToString() + "&type=" + type);
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerSupportsCancellation = true;
            bw.WorkerReportsProgress = true;

            bw.DoWork += new DoWorkEventHandler(
                delegate(object s, DoWorkEventArgs args)
                {
                    DownloadObject thisDownload = new DownloadObject(1, targetUri);
                    thisDownload.AssociatedCookies = StoredCookies;

                    Download thisUpload = new Download();
                    // Runs on the worker thread, so no UI objects are touched inside this
                    // delegate.
                    bool finished = thisUpload.DownloadNow(ref thisDownload);
                    if (finished)
                    {
                        // The Result type carries the outcome: server text (a string) means the
                        // request finished, and false means it did not.
                        string result = thisDownload.AllText;
                        args.Result = result;
                    }
                    else
                    {
                        args.Result = false;
                    }
                }
            );

            // The BackgroundWorker is started from the UI thread, so this handler runs back on it,
            // which lets it change the list, the owner's tree and the window.
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object s, RunWorkerCompletedEventArgs args)
                {
                    // A finished request counts as success whatever text the server returned, and
                    // only a false result skips pruning the tree.
                    if (args.Result is bool)
                    {
                        //skip the failed item and process next item
                        ObjectsToDelete.RemoveAt(0);
                        // List<T> raises no change notices of its own, so bindings are told to
                        // re-read the whole list.
                        OnPropertyChanged("ObjectsToDelete");//reset index
                        DeleteNextRemoteFileOrFolder();
                    }
                    else
                    {
                        //remove the file from the remote tree
                        ((WindowMain)Owner).RemoveNodeFromOnlineTree(ObjectsToDelete[0]);
                        //remove from own list
                        ObjectsToDelete.RemoveAt(0);
                        OnPropertyChanged("ObjectsToDelete");//reset index
                        //and process next item
                        DeleteNextRemoteFileOrFolder();
                    }
                }
            );

            bw.ProgressChanged += new ProgressChangedEventHandler(
                delegate(object s, ProgressChangedEventArgs args)
                {
                    //nothing to report
                }
            );
            // Returns immediately, and the next step of the chain is driven entirely by
            // RunWorkerCompleted.
            bw.RunWorkerAsync();
        }
        #endregion Remote File and Folder Methods

        #region Implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion Implement INotifyPropertyChanged
    }
}
