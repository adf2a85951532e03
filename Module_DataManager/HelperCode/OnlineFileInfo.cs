using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Net;
using Module_DataManager.DownloadCode;

namespace Module_DataManager.HelperCode
{
    /// <summary>
    /// Asks the file server's FolderSearcher for the root areas or the children of a folder. The answer is a DataTable
    /// written as XML with its schema (Name, ObjectType, FolderId, FileId, Size, DateModified in ticks, ChildCount);
    /// LoadingFinishedEvent hands it on, on the thread that started the search.
    /// </summary>
    public class OnlineFileInfo
    {
        /// <summary>
        /// Handlers always receive a table, never null. The table is empty when the request or the
        /// XML read failed.
        /// </summary>
        public delegate void LoadingFinishedEventHandler(object sender, DataTable dataTable);
        public event LoadingFinishedEventHandler LoadingFinishedEvent;

        private CookieContainer _cookies;
        /// <summary>
        /// The query string is added to this base address, so the base must not already carry one.
        /// </summary>
        private Uri _folderSearcherUri;

        public OnlineFileInfo(CookieContainer cookies, Uri folderSearcherUri)
        {
            // The same container is sent with every search this instance makes.
            _cookies = cookies;
            _folderSearcherUri = folderSearcherUri;
        }

        public void SearchOnlineFolder()
        {
            Search(_folderSearcherUri);
        }

        public void SearchOnlineFolder(long folderId)
        {
            // The id is appended as a query string, e.g. base + "?id=42".
            Search(new Uri(_folderSearcherUri + "?id=" + folderId.ToString()));
        }

        private void Search(Uri targetUri)
        {
            // Each search gets its own worker, so overlapping searches each raise
            // LoadingFinishedEvent once, with their own result.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(
                delegate(object s, DoWorkEventArgs args)
                {
                    DownloadObject downloadObject = new DownloadObject(1, targetUri);
                    downloadObject.AssociatedCookies = _cookies;
                    Download download = new Download();
                    if (download.DownloadNow(ref downloadObject))
                    {
                        DataTable dataTable = new DataTable();
                        // A bare DataTable cannot infer its columns, so the answer must carry its
                        // schema. Otherwise ReadXml throws, and the error reaches
                        // RunWorkerCompleted as args.Error.
                        dataTable.ReadXml(new StringReader(downloadObject.AllText));
                        args.Result = dataTable;
                    }
                    else
                    {
                        // Result stays null here, so the completed handler hands on an empty
                        // table.
                        System.Windows.MessageBox.Show("There was a problem talking to the server." + System.Environment.NewLine + downloadObject.StatusCode, "oops!");
                    }
                }
            );

            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object s, RunWorkerCompletedEventArgs args)
                {
                    // An exception thrown in DoWork arrives here instead of reaching the caller.
                    if (args.Error != null)
                    {
                        System.Windows.MessageBox.Show("The server's folder list could not be read." + System.Environment.NewLine + args.Error.Message, "oops!");
                    }
                    if (LoadingFinishedEvent != null)
                    {
                        // a failed listing hands on an empty table, so the callers' own handling runs
                        LoadingFinishedEvent(this, (args.Error == null ? (DataTable)args.Result : null) ?? new DataTable());
                    }
                }
            );
            bw.RunWorkerAsync();
        }
    }
}
