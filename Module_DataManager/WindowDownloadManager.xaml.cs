/*
 * Runs a queue of DownloadItem transfers with a cap on how many are active at once; Paused items
 * count toward the cap alongside InProgress ones. Items enter through AddDownloadItem, the first
 * scan happens on load, and each completion arms a short one-shot timer rather than rescanning
 * inline. ScanDownloadQueue counts the active items, starts Waiting ones to fill the free slots,
 * and closes the window once every item is Complete if CloseWhenFinished is set. Computed totals
 * are exposed to bindings through property-change notices, and button handlers pause, resume or
 * cancel single items or all of them.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Module_DataManager.Controls;
using Module_DataManager.HelperCode;
using System.Windows.Controls;

namespace Module_DataManager
{
    /// <summary>
    /// Interaction logic for WindowDownloadManager.xaml
    /// </summary>
    public partial class WindowDownloadManager : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Used as a one-shot timer, because each Tick disables it before scanning. Completion
        /// events re-arm it with a 10 ms interval, and that interval stays in place after the first
        /// completion.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer RetryScanDownloadQueueTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Default segment size; the SegmentBytes setter pushes the current value into every queued
        /// item.
        /// </summary>
        private int _segmentBytes = 100000;
        private bool _hideCompletedItems = true;
        /// <summary>
        /// When true, the window closes itself as soon as a scan finds every item Complete.
        /// </summary>
        private bool _closeWhenFinished = true;

        public WindowDownloadManager()
        {
            InitializeComponent();
            // Default cap of five. Paused items still hold a slot under this cap.
            ConcurrentDownloadThreads = 5;
            DownloadList = new ObservableCollection<DownloadItem>();
            // A running total of DownloadSize over every item ever added; completion and
            // cancellation never reduce it.
            TransferBytes = 0;
            Loaded += new RoutedEventHandler(WindowDownloadManager_Loaded);
            this.RetryScanDownloadQueueTimer.IsEnabled = false;
            this.RetryScanDownloadQueueTimer.Interval    
                = new TimeSpan(0,0,0,0,200);//retry every 200ms
            this.RetryScanDownloadQueueTimer.Tick 
                += new EventHandler(RetryScanDownloadQueueTimer_Tick);
        }

        private void RetryScanDownloadQueueTimer_Tick(object sender, EventArgs e)
        {
            // Disabling first ensures each arming produces exactly one scan.
            this.RetryScanDownloadQueueTimer.IsEnabled = false;
            ScanDownloadQueue();
        }

        private void WindowDownloadManager_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;
            // Only the initial scan happens here, because AddDownloadItem does not scan. Items
            // added after load wait until the next completion or cancel triggers one.
            ScanDownloadQueue();
        }

        public void AddDownloadItem(DownloadItem downloadItem)
        {
            downloadItem.DownloadCompleteEvent 
                += new DownloadItem.DownloadCompleteEventHandler(downloadItem_DownloadCompleteEvent);
            // New items take the current segment size, and later changes reach them through the
            // SegmentBytes setter.
            downloadItem.SegmentBytes = SegmentBytes;
            DownloadList.Add(downloadItem);
            TransferBytes += downloadItem.DownloadSize;
            OnPropertyChanged("TransferBytes");
            OnPropertyChanged("RemainingCount");
            OnPropertyChanged("RemainingBytes");
        }

        /// <summary>
        /// Unsubscribing means a second completion event from the same item cannot re-arm the
        /// timer.
        /// </summary>
        void downloadItem_DownloadCompleteEvent(object sender, EventArgs e)
        {
            DownloadItem currentItem = (DownloadItem)sender;
            currentItem.DownloadCompleteEvent 
                -= new DownloadItem.DownloadCompleteEventHandler(downloadItem_DownloadCompleteEvent);
            //rather than scanning here, rely on retry timer as the
            //occasional skip of 2 or more files is quite possible on event handling
            //Wait for next available slot and scan immediately...
            RetryScanDownloadQueueTimer.Interval 
                = new TimeSpan(0, 0, 0, 0, 10);//flick in the next one almost immediately
            // The timer runs ScanDownloadQueue on the dispatcher about 10 ms later, after this
            // handler has returned.
            RetryScanDownloadQueueTimer.IsEnabled = true;
            OnPropertyChanged("RemainingCount");
            OnPropertyChanged("RemainingBytes");
        }

        /// <summary>
        /// Only Complete items count as done, so a Cancelled or Error item keeps the window open.
        /// An empty list gives 0 == 0 and closes the window on load when CloseWhenFinished is true.
        /// </summary>
        private void ScanDownloadQueue()
        {
            int activeDownloadCount = 0, doneCount = 0;
            foreach (var item in DownloadList)
            {
                if (item.DownloadStatus == TransferStatusMessages.InProgress || item.DownloadStatus == TransferStatusMessages.Paused)
                {
                    activeDownloadCount++;
                    // Once the cap is reached, the scan returns without starting anything and also
                    // skips the finished check.
                    if (activeDownloadCount >= ConcurrentDownloadThreads) return;    
                }
                if (item.DownloadStatus == TransferStatusMessages.Complete)
                    doneCount++;
            }

            //have we finished?...
            if (doneCount == DownloadList.Count)
            {
                if (CloseWhenFinished) Close();
                //CloseWhenFinished might be turned on later
                //no need for else as this event would
                //only trigger on another file completing.
            }
            //otherwise start more threads if needed...
            else
            {
                // With a cap of 5 and 2 active items, this makes 3 calls, and each call searches
                // from the top for an item still Waiting.
                for (int i = 0; i < (ConcurrentDownloadThreads - activeDownloadCount); i++)
                {
                    StartNextAvailableDownload();
                }
            }
        }

        /// <summary>
        /// Does nothing when no item is Waiting, so surplus calls from ScanDownloadQueue are
        /// harmless.
        /// </summary>
        private void StartNextAvailableDownload()
        {
            foreach (var queueItem in DownloadList)
            {
                if (queueItem.DownloadStatus == TransferStatusMessages.Waiting)
                {
                    queueItem.StartDownload();
                    return;
                }
            }
        }

        private void SetNewSegmentSize(int segmentBytes)
        {
            foreach (var queueItem in DownloadList)
            {
                queueItem.SegmentBytes = segmentBytes;
            }
        }

        #region Properties and Methods
        public int ConcurrentDownloadThreads { get; set; }

        public int SegmentBytes
        {
            get
            {
                return _segmentBytes;
            }
            set
            {
                _segmentBytes = value;
                SetNewSegmentSize(_segmentBytes);
                OnPropertyChanged("SegmentBytes");
            }
        }

        public ObservableCollection<DownloadItem> DownloadList { get; set; }

        /// <summary>
        /// The setter raises no change notice, so AddDownloadItem raises "TransferBytes" itself.
        /// </summary>
        public long TransferBytes { get; set; }

        /// <summary>
        /// Counts only Waiting and InProgress items, so Paused, Error, Cancelled and Complete items
        /// are excluded. It is recomputed on every read, and notices are raised from
        /// AddDownloadItem and the completion handler.
        /// </summary>
        public int RemainingCount
        {
            get
            {
                int count = 0;
                foreach (DownloadItem item in DownloadList)
                {
                    if (item.DownloadStatus == TransferStatusMessages.Waiting ||
                        item.DownloadStatus == TransferStatusMessages.InProgress)
                        count += 1;
                }
                return count;
            }
        }

        /// <summary>
        /// Sums sizes over the same statuses as RemainingCount. For example, items of 10, 20 and 30
        /// bytes with the 30-byte one Complete give 30.
        /// </summary>
        public long RemainingBytes
        {
            get
            {
                long size = 0;
                foreach (DownloadItem item in DownloadList)
                {
                    if (item.DownloadStatus == TransferStatusMessages.Waiting
                        || item.DownloadStatus == TransferStatusMessages.InProgress)
                        size += item.DownloadSize;
                }
                return size;
            }
        }

        /// <summary>
        /// Only stored and announced here; nothing else in this class reads it.
        /// </summary>
        public bool HideCompletedItems
        {
            get
            {
                return _hideCompletedItems;
            }
            set
            {
                _hideCompletedItems = value;
                OnPropertyChanged("HideCompletedItems");
            }
        }

        public bool CloseWhenFinished
        {
            get
            {
                return _closeWhenFinished;
            }
            set
            {
                _closeWhenFinished = value;
                OnPropertyChanged("CloseWhenFinished");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion Properties and Methods

        #region Button Handlers
        /// <summary>
        /// The row's button finds its ListBoxItem ancestor to reach the bound item. A Paused or
        /// Error item is reset and restarted directly, without the cap check in ScanDownloadQueue,
        /// and any other item is paused.
        /// </summary>
        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            ListBoxItem lbi = CommonLib.HelperCode.UIHelper.TryFindParent<ListBoxItem>(b);
            DownloadItem downloadItem = (DownloadItem)lbi.DataContext;
            if (downloadItem.DownloadStatus == TransferStatusMessages.Paused
                || downloadItem.DownloadStatus == TransferStatusMessages.Error)
            {
                downloadItem.StatusMessage = string.Empty;
                downloadItem.RetryCount = 0;
                downloadItem.StartDownload();
            }
            else
            {
                downloadItem.StatusMessage = "Paused";
                // A paused item keeps its slot, because ScanDownloadQueue counts Paused as active.
                downloadItem.DownloadStatus = TransferStatusMessages.Paused;
                downloadItem.RetryCount = 0;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            ListBoxItem lbi = CommonLib.HelperCode.UIHelper.TryFindParent<ListBoxItem>(b);
            DownloadItem downloadItem = (DownloadItem)lbi.DataContext;
            // Cancelled items no longer count as active, so the rescan can start a Waiting item in
            // the freed slot.
            downloadItem.DownloadStatus = TransferStatusMessages.Cancelled;
            ScanDownloadQueue();
        }

        private void ButtonPauseAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (DownloadItem item in DownloadList)
            {
                // Only InProgress items are paused, and Waiting items stay queued.
                if (item.DownloadStatus == TransferStatusMessages.InProgress)
                    item.DownloadStatus = TransferStatusMessages.Paused;
            }
            ButtonResumeAll.Visibility = Visibility.Visible;
            ButtonPauseAll.Visibility = Visibility.Collapsed;
        }

        private void ButtonResumeAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (DownloadItem item in DownloadList)
            {
                // Each Paused item is restarted directly, without going through the cap check.
                if (item.DownloadStatus == TransferStatusMessages.Paused)
                    item.StartDownload();
            }
            ButtonResumeAll.Visibility = Visibility.Collapsed;
            ButtonPauseAll.Visibility = Visibility.Visible;
        }

        private void ButtonCancelAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (DownloadItem item in DownloadList)
            {
                // No rescan follows, and Complete items keep their status.
                if (item.DownloadStatus != TransferStatusMessages.Complete)
                    item.DownloadStatus = TransferStatusMessages.Cancelled;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Only InProgress items trigger the confirmation, so paused or waiting downloads close
            // without a prompt.
            if (DownloadsInProgress() > 0)
            {
                if (MessageBoxResult.Yes == MessageBox.Show(
                    "You still have downloads in progress. Are you sure you want to exit?", 
                    "Warning!", MessageBoxButton.YesNo))
                    Close();
            }
            else
            {
                Close();
            }
        }

        private int DownloadsInProgress()
        {
            int count = 0;
            foreach (DownloadItem item in DownloadList)
            {
                if (item.DownloadStatus == TransferStatusMessages.InProgress)
                    count++;
            }
            return count;
        }
        #endregion Button Handlers
    }
}
