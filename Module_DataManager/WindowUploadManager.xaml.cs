/*
 * Window that runs a queue of UploadItem transfers and keeps at most ConcurrentUploadThreads of
 * them in progress or paused at once. Each completion adds the file and any new folders to the
 * owner window's online tree and rescans the queue. A scan starts Pending items to fill free
 * slots, and it closes the window once every item is Complete if CloseWhenFinished is set. The
 * _scanningUploadQueue flag and a short DispatcherTimer defer any scan requested while another is
 * running. Per-item and all-item buttons pause, resume and cancel by setting UploadStatus.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Threading;
using System.ComponentModel;

using CommonLib.HelperCode;
using Module_DataManager.HelperCode;
using Module_DataManager.Controls;



namespace Module_DataManager
{
    public partial class WindowUploadManager : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Exists only while a deferred scan is waiting and is null otherwise, so at most one such
        /// timer exists.
        /// </summary>
        private DispatcherTimer _scanUploadQueueTimer;
        /// <summary>
        /// True while ScanUploadQueue runs, so a nested call is deferred to the timer instead of
        /// running inside the loop over UploadList.
        /// </summary>
        bool _scanningUploadQueue;

        /// <summary>
        /// Default segment size copied into each item as it is added.
        /// </summary>
        private int _segmentBytes = 100000;
        private bool _hideCompletedItems = true;
        private bool _closeWhenFinished = true;

        public WindowUploadManager()
        {
            this.Loaded += WindowUploadManager_Loaded;

            InitializeComponent();

            ConcurrentUploadThreads = 5;

            UploadList = new ObservableCollection<UploadItem>();

            TransferBytes = 0;
        }

        private void WindowUploadManager_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is its own binding source, so the properties below notify the UI through
            // this class's PropertyChanged.
            this.DataContext = this; 
            // The first scan starts up to ConcurrentUploadThreads of the items added before the
            // window loaded.
            ScanUploadQueue();
        }

        public void AddUploadItem(UploadItem uploadItem)
        {
            Console.WriteLine("In AddUploadItem");

            uploadItem.UploadCompleteEvent += uploadItem_UploadCompleteEvent;
            // Items take the window's current segment size; later changes reach them through
            // SetNewSegmentSize.
            uploadItem.SegmentBytes = SegmentBytes;
            UploadList.Add(uploadItem);
            // TransferBytes is a plain auto-property, so its change and the dependent totals are
            // announced by name.
            TransferBytes += uploadItem.FileToUploadSize;

            OnPropertyChanged("TransferBytes");
            OnPropertyChanged("RemainingCount");
            OnPropertyChanged("RemainingBytes");
        }
        
        /// <summary>
        /// Handles a finished item once: it unsubscribes itself, updates the owner's tree,
        /// refreshes the totals and rescans so the freed slot is filled. Owner must be a
        /// WindowMain, or the casts throw.
        /// </summary>
        private void uploadItem_UploadCompleteEvent(object sender, UploadResult uploadResult)
        {
            Console.WriteLine("In uploadItem_UploadCompleteEvent");

            var item = (UploadItem)sender;
            item.UploadCompleteEvent -= uploadItem_UploadCompleteEvent;

            // Add the file and any new folders to the tree right away...
            var fileFilename = item.Filename;
            var targetFolderId = item.TargetFolderId;
            var fileId = uploadResult.Id;

            foreach (var folder in uploadResult.NewFolders)  // Pushed in order of most specific to most general tio better test folder existence
            {
                ((WindowMain)Owner).AddFolderToOnlineTree(targetFolderId, folder.Value, folder.Key);
            }

            ((WindowMain)Owner).AddFileToOnlineTree(item.Filename, uploadResult);

            OnPropertyChanged("RemainingCount");
            OnPropertyChanged("RemainingBytes");

            ScanUploadQueue();

        }



        /// <summary>
        /// Creates the 50 ms timer only if none is waiting, so repeated requests during one scan
        /// collapse into a single deferred scan.
        /// </summary>
        private void WaitToScanUploadQueue()
        {
            // Wait to start another upload until the datagrid has a chance to draw the progressbar...
            if (_scanUploadQueueTimer == null)
            {
                _scanUploadQueueTimer = new DispatcherTimer();
                _scanUploadQueueTimer.Tick += _scanUploadQueueTimer_Tick;
                _scanUploadQueueTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                _scanUploadQueueTimer.Start();
            }
        }

        /// <summary>
        /// Keeps ticking while a scan is still running. When none is, the timer is stopped,
        /// unhooked and cleared before scanning, so a later deferral creates a fresh one.
        /// </summary>
        void _scanUploadQueueTimer_Tick(object sender, EventArgs e)
        {
            if (!_scanningUploadQueue)
            {
                _scanUploadQueueTimer.Stop();
                _scanUploadQueueTimer.Tick -= _scanUploadQueueTimer_Tick;
                _scanUploadQueueTimer = null;
                ScanUploadQueue();
            }
        }

        /// <summary>
        /// Counts items that hold a slot (InProgress or Paused) and stops as soon as the limit is
        /// reached. Cancelled and Error items hold no slot and do not count as finished, so the
        /// window closes only when every item is Complete; an empty list also passes that test.
        /// </summary>
        private void ScanUploadQueue()
        {
            if (_scanningUploadQueue)
            {
                // Already running...
                WaitToScanUploadQueue();
                return;
            }

            _scanningUploadQueue = true;

            Console.WriteLine("In ScanUploadQueue");

            var uploadsInProgressCount = 0;
            var finishedCount = 0;

            foreach (var item in UploadList)
            {
                if ((item.UploadStatus == TransferStatusMessages.InProgress) || (item.UploadStatus == TransferStatusMessages.Paused))
                {
                    uploadsInProgressCount++;
                    Console.WriteLine("uploadsInProgressCount = " + uploadsInProgressCount);

                    if (uploadsInProgressCount >= ConcurrentUploadThreads)
                    {
                        Console.WriteLine("uploadsInProgressCount >= ConcurrentUploadThreads");
                        _scanningUploadQueue = false;
                        return;
                    }
                }

                if (item.UploadStatus == TransferStatusMessages.Complete)
                    finishedCount++;
            }

            Console.WriteLine("uploadsInProgressCount total = " + uploadsInProgressCount);
            Console.WriteLine("finished foreach (var item in UploadList) . finished = " + finishedCount);

            if (finishedCount == UploadList.Count)
            {
                if (CloseWhenFinished == true)
                    Close();
                _scanningUploadQueue = false;
                return;
            }

            Console.WriteLine("fire off 5 uploads");

            // Starts one item per free slot: a limit of 5 with 2 slots used makes 3 calls. Each
            // call starts the first item still Pending, so an item that StartUpload leaves Pending
            // would be picked again.
            for (var i = 0; i < (ConcurrentUploadThreads-uploadsInProgressCount); i++)
                StartNextAvailableUpload();

            Console.WriteLine("end fire off 5 uploads");

            _scanningUploadQueue = false;
        }

        private void StartNextAvailableUpload()
        {
            Console.WriteLine("In StartNextAvailableUpload");

            foreach (var item in UploadList)
            {
                if (item.UploadStatus == TransferStatusMessages.Pending)
                {
                    item.StartUpload();
                    return;
                }
            }
        }

        
        /// <summary>
        /// Pushes a new segment size to every queued item, including ones already running.
        /// </summary>
        private void SetNewSegmentSize(int segmentBytes)
        {
            foreach (var item in UploadList)
            {
                item.SegmentBytes = segmentBytes;
            }
        }

    //*********************************************************************
    #region Public Properties

        public int ConcurrentUploadThreads { get; set; }

        public int SegmentBytes
        {
            get { return _segmentBytes; }
            set 
            { 
                _segmentBytes = value;
                SetNewSegmentSize(_segmentBytes);
                OnPropertyChanged("SegmentBytes");
            }
        }

	    /// <summary>
	    /// Registered as a dependency property so bindings to UploadList follow when the collection
	    /// instance is replaced.
	    /// </summary>
	    public static readonly DependencyProperty UploadListProperty =
	        DependencyProperty.Register("UploadList", typeof (ObservableCollection<UploadItem>),
	                                    typeof (WindowUploadManager), new UIPropertyMetadata(null));

	    public ObservableCollection<UploadItem> UploadList
	    {
	        get { return (ObservableCollection<UploadItem>) GetValue(UploadListProperty); }
            set { SetValue(UploadListProperty, value); }
	    }

        public long TransferBytes { get; set; }


	    /// <summary>
	    /// Counts only Pending and InProgress items, leaving out Paused, Cancelled and Error ones.
	    /// It is computed on each read, so callers raise PropertyChanged for it after changes.
	    /// </summary>
	    public int RemainingCount
	    {
	        get
	        {
                int count = 0;
                foreach (var item in UploadList)
                {
                    if (item.UploadStatus == TransferStatusMessages.Pending || item.UploadStatus == TransferStatusMessages.InProgress)
                    {
                        count++;
                    }
                }
                return count;
	        }
	    }

        /// <summary>
        /// Sums FileToUploadSize over the same items as RemainingCount; two pending files of 3,000
        /// and 5,000 bytes give 8,000.
        /// </summary>
        public long RemainingBytes
	    {
	        get
            {
                long bytes = 0;
                foreach (var item in UploadList)
                {
                    if (item.UploadStatus == TransferStatusMessages.Pending || item.UploadStatus == TransferStatusMessages.InProgress)
                    {
                        bytes += item.FileToUploadSize;
                    }
                }
                return bytes;
            }
	    }

        public bool HideCompletedItems
        {
            get { return _hideCompletedItems; }
            set 
            { 
                _hideCompletedItems = value;
                OnPropertyChanged("HideCompletedItems");
            }
        }

        public bool CloseWhenFinished
        {
            get { return _closeWhenFinished; }
            set 
            { 
                _closeWhenFinished = value;
                OnPropertyChanged("CloseWhenFinished");
            }
        }

    //*********************************************************************

    #endregion Public Properties


    //*********************************************************************
    #region Events

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            // The clicked button sits inside a ListBoxItem whose DataContext is the UploadItem
            // shown in that row.
            var parent = UIHelper.TryFindParent<ListBoxItem>(button);

            var item = (UploadItem) parent.DataContext;
            
            // Resuming from Paused or retrying after Error clears the retry count and progress,
            // then calls StartUpload with BytesTransferred at 0. Any other state is switched to
            // Paused.
            if (item.UploadStatus == TransferStatusMessages.Paused || item.UploadStatus == TransferStatusMessages.Error)
            {
                item.StatusMessage = string.Empty;
                item.RetryCount = 0;
                item.BytesTransferred = 0;
                item.StartUpload();
            }
            else
            {
                item.StatusMessage = "Paused";
                item.UploadStatus = TransferStatusMessages.Paused;
                item.RetryCount = 0;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var parent = UIHelper.TryFindParent<ListBoxItem>(button);

            var item = (UploadItem) parent.DataContext;

            // Cancelling frees a slot, so the queue is rescanned to start the next Pending item.
            item.UploadStatus = TransferStatusMessages.Cancelled;
            ScanUploadQueue();
        }

        private void ButtonPauseAll_Click(object sender, RoutedEventArgs e)
        {
            // Only InProgress items are paused, and the button pair is swapped so only the
            // matching action is visible.
            foreach (var item in UploadList)
            {
                if (item.UploadStatus == TransferStatusMessages.InProgress)
                    item.UploadStatus = TransferStatusMessages.Paused;
            }
            ButtonResumeAll.Visibility = Visibility.Visible;
            ButtonPauseAll.Visibility = Visibility.Hidden;
        }

        private void ButtonResumeAll_Click(object sender, RoutedEventArgs e)
        {
            // Restarts Paused items without clearing RetryCount or BytesTransferred, unlike the
            // per-item button.
            foreach (var item in UploadList)
            {
                if (item.UploadStatus == TransferStatusMessages.Paused)
                    item.StartUpload();
            }
            ButtonResumeAll.Visibility = Visibility.Hidden;
            ButtonPauseAll.Visibility = Visibility.Visible;
        }

        private void ButtonCancelAll_Click(object sender, RoutedEventArgs e)
        {
            // Every item not yet Complete is marked Cancelled, including Pending ones, so no later
            // scan starts them.
            foreach (var item in UploadList)
            {
                if (item.UploadStatus != TransferStatusMessages.Complete)
                    item.UploadStatus = TransferStatusMessages.Cancelled;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation only when some item is InProgress; Paused or Pending items do
            // not trigger it.
            if (UploadsInProgress() > 0)
            {
                var result = MessageBox.Show("You still have uploads in progress. Are you sure you want to exit?", "Warning!",
                    MessageBoxButton.YesNo);

                if(result == MessageBoxResult.Yes)
                    Close();
            }
            else
            {
                Close();
            }
        }

        private int UploadsInProgress()
        {
            int count = 0;
            foreach (var item in UploadList)
            {
                if (item.UploadStatus == TransferStatusMessages.InProgress)
                    count++;
            }
            return count;
        }

    //*********************************************************************

    #endregion Events



	    #region PropertyChanged Notifications

	    public event PropertyChangedEventHandler PropertyChanged;

	    private void OnPropertyChanged(String propName)
	    {
	        if (this.PropertyChanged != null)
	        {
	            this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
	        }
	    }

	    #endregion PropertyChanged Notifications

    }
}
