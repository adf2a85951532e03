/*
 * A WPF user control that shows whether a downloadable item is installed, current and licensed,
 * and downloads it as a zip file into SavePath. The three boolean dependency properties feed
 * SetMessages, which sets the status labels and decides whether the download button shows. The
 * button or a caller starts StartDownload, which owns a single WebClient at a time. A one-second
 * DispatcherTimer watches the progress bar and calls StartDownload again after a run of stalled
 * ticks. DownloadState switches between the default, in-process and finished grids as the download
 * moves along.
 */
using CommonLib.HelperCode;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace CalmeRia.Controls
{
    /// <summary>
    /// Interaction logic for ctrlDownloader.xaml
    /// </summary>
    public partial class ctrlDownloader : UserControl
    {
        #region [Dependency] - (public static)
        /// <summary>
        /// IsAvailable, IsCurrent and IsLicensed each rerun SetMessages through their change
        /// callback, so the labels and button follow any change to these flags.
        /// </summary>
        public static readonly DependencyProperty IsAvailableProperty = DependencyProperty.Register("IsAvailable", typeof(bool), typeof(ctrlDownloader), new PropertyMetadata(false, IsAvailableChangedCallback));

        public static readonly DependencyProperty IsCurrentProperty = DependencyProperty.Register("IsCurrent", typeof(bool), typeof(ctrlDownloader), new PropertyMetadata(false, IsCurrentChangedCallback));

        public static readonly DependencyProperty IsLicensedProperty = DependencyProperty.Register("IsLicensed", typeof(bool), typeof(ctrlDownloader), new PropertyMetadata(false, IsLicensedChangedCallback));

        /// <summary>
        /// SavePath is combined with FileToSave. With the empty default, Path.Combine gives the
        /// file name alone, so the file lands in the process working directory.
        /// </summary>
        public static readonly DependencyProperty SavePathProperty = DependencyProperty.Register("SavePath", typeof(string), typeof(ctrlDownloader), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Setting FileToDownload derives FileName and FileToSave through
        /// DownloadFile_PropertyChanged. Set it before StartDownload, because that method reads
        /// FileToSave.
        /// </summary>
        public static readonly DependencyProperty FileToDownloadProperty = DependencyProperty.Register("FileToDownload", typeof(Uri), typeof(ctrlDownloader), new PropertyMetadata(null, DownloadFile_PropertyChanged));
        #endregion //[Dependency] - (public static)

        #region [events] - (public)
        public delegate void OnDownloadCompleteHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised only from webClient_DownloadFileCompleted, and only when the download ended
        /// without an error.
        /// </summary>
        public event OnDownloadCompleteHandler OnDownloadCompleteEvent;

        /// <summary>
        /// Raised at the end of each StartDownload that gets past its setup, including restarts
        /// from the watchdog timer.
        /// </summary>
        public event EventHandler OnDownloadStarted;
        #endregion //[events] - (public)

        /// <summary>
        /// Last progress percentage seen by dispatcherTimer_Tick. The tick compares it with the bar
        /// to detect a stall.
        /// </summary>
        int _downloadProgress = 0;
        /// <summary>
        /// Number of consecutive one-second ticks without progress. StartDownload sets it back to
        /// 0.
        /// </summary>
        int _downloadRestartCount = 0;
        int _maxDownloadRestartCount = 20;
        /// <summary>
        /// Watchdog timer. StartDownload starts it and the completion and cancel handlers stop it.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        
        #region [Constructor] - (public)
        public ctrlDownloader()
        {
            InitializeComponent();
            DownloadState = DownloadStates.None;
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0,0,1);
            dispatcherTimer.IsEnabled = false;
            Random rnd = new Random();
            // Random.Next(10) returns 0 to 9, so each control waits between 10 and 19 stalled
            // seconds before restarting.
            _maxDownloadRestartCount = 10 + rnd.Next(10);

            // At construction all three flags are still false, so this shows "Not Installed" and
            // "Requires License" and hides the download button.
            SetMessages();

            this.Loaded += ctrlDownloader_Loaded;
        }

        void ctrlDownloader_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        
        /// <summary>
        /// The download button is shown only when the item is licensed and is either not installed
        /// or installed but not current. For example, installed, not current and licensed gives
        /// "Installed", "Update exists", "Licensed" and a visible button. Installed and current
        /// hides the button and leaves labelMessage3 collapsed.
        /// </summary>
        private void SetMessages()
        {
            // Start by clearing and collapsing every label, so text from an earlier flag
            // combination never lingers.
            labelMessage1.Content = string.Empty;
            labelMessage2.Content = string.Empty;
            labelMessage3.Content = string.Empty;

            labelMessage1.Visibility = System.Windows.Visibility.Collapsed;
            labelMessage2.Visibility = System.Windows.Visibility.Collapsed;
            labelMessage3.Visibility = System.Windows.Visibility.Collapsed;
            
            if (IsAvailable)
            {
                labelMessage1.Visibility = System.Windows.Visibility.Visible;
                labelMessage1.Content = "Installed";
                labelMessage1.Foreground = new SolidColorBrush(Colors.Green);

                if (IsCurrent)
                {
                    labelMessage2.Visibility = System.Windows.Visibility.Collapsed;
                    buttonDownload.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    labelMessage2.Visibility = System.Windows.Visibility.Visible;
                    labelMessage2.Content = "Update exists";
                    labelMessage2.Foreground = new SolidColorBrush(Colors.Red);
                    
                    if (IsLicensed)
                    {
                        labelMessage3.Visibility = System.Windows.Visibility.Visible;
                        labelMessage3.Content = "Licensed";
                        labelMessage3.Foreground = new SolidColorBrush(Colors.Green);
                                                
                        buttonDownload.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        labelMessage3.Visibility = System.Windows.Visibility.Visible;
                        labelMessage3.Content = "Requires License";
                        labelMessage3.Foreground = new SolidColorBrush(Colors.Red);

                        buttonDownload.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            else
            {
                // The not-installed branch never touches labelMessage2, so "Update exists" appears
                // only for an installed item.
                labelMessage1.Visibility = System.Windows.Visibility.Visible;
                labelMessage1.Content = "Not Installed";
                labelMessage1.Foreground = new SolidColorBrush(Colors.Red);

                if (IsLicensed)
                {
                    labelMessage3.Visibility = System.Windows.Visibility.Visible;
                    labelMessage3.Content = "Licensed";
                    labelMessage3.Foreground = new SolidColorBrush(Colors.Green);
                    
                    buttonDownload.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    labelMessage3.Visibility = System.Windows.Visibility.Visible;
                    labelMessage3.Content = "Requires License";
                    labelMessage3.Foreground = new SolidColorBrush(Colors.Red);
                    
                    buttonDownload.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Watchdog step, once a second. If the bar has not moved, the stall count rises and the
        /// label counts down. For example, with a limit of 15, fifteen flat ticks in a row trigger
        /// StartDownload. Any movement records the new value and resets the count.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (_downloadProgress == progressBarDownload.Value)
            {
                _downloadRestartCount++;
                labelProgress.Content = "Waiting..." + (_maxDownloadRestartCount - _downloadRestartCount);
                // StartDownload sets the count back to 0, so after a restart the countdown begins
                // again from the full limit.
                if (_downloadRestartCount == _maxDownloadRestartCount)
                {
                    StartDownload();
                }
            }
            else
            {
                labelProgress.Content = string.Empty;
                _downloadProgress = (int)progressBarDownload.Value;
                _downloadRestartCount = 0;
            }
        }

        #endregion //[Constructor] - (public)
        
        #region [Properties] - (public)
        public bool IsAvailable
        {
            get { return (bool)this.GetValue(IsAvailableProperty); }
            set { this.SetValue(IsAvailableProperty, value); }
        }
        private static void IsAvailableChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((ctrlDownloader)obj).SetMessages();
        }

        public bool IsCurrent
        {
            get { return (bool)this.GetValue(IsCurrentProperty); }
            set { this.SetValue(IsCurrentProperty, value); }
        }
        private static void IsCurrentChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((ctrlDownloader)obj).SetMessages();
        }

        public bool IsLicensed
        {
            get { return (bool)this.GetValue(IsLicensedProperty); }
            set { this.SetValue(IsLicensedProperty, value); }
        }
        private static void IsLicensedChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((ctrlDownloader)obj).SetMessages();
        }

        public string SavePath
        {
            get { return (string)this.GetValue(SavePathProperty); }
            set { this.SetValue(SavePathProperty, value); }
        }

        public Uri FileToDownload
        {
            get { return (Uri)this.GetValue(FileToDownloadProperty); }
            set { this.SetValue(FileToDownloadProperty, value); }
        }
        /// <summary>
        /// Takes the text after the last '/' and then the text after the last '=' in it. For
        /// example, a Uri ending in "get?id=pack1" gives FileName "pack1" and FileToSave
        /// "pack1.zip". Text with no '=' is used whole.
        /// </summary>
        private static void DownloadFile_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            string path = e.NewValue.ToString();
            string[] sections = path.Split('/');
            string lastSection = sections[sections.Length - 1];
            string[] lastSections = lastSection.Split('=');
            ((ctrlDownloader)dobj).FileName = lastSections[lastSections.Length - 1];
            ((ctrlDownloader)dobj).FileToSave = lastSections[lastSections.Length - 1] + ".zip";
        }

        /// <summary>
        /// Reflects whatever SetMessages or the Ready state last set on the button.
        /// </summary>
        public bool DownloadButtonIsVisible
        {
            get { return buttonDownload.Visibility == System.Windows.Visibility.Visible; }
        }


        public string FileToSave
        {
            get;set;
        }

        public string FileName
        {
            get;set;
        }


        #endregion //[Properties] - (public)
        
        #region [Properties] - (Public)
        DownloadStates _downloadState = DownloadStates.None;
        /// <summary>
        /// The three grids are switched here, so callers change the visible stage only by assigning
        /// this property.
        /// </summary>
        public DownloadStates DownloadState
        {
            get { return _downloadState; }
            set
            {
                // Assigning the state the control already has does nothing, so the grids are not
                // touched again.
                if (_downloadState != value)
                {
                    _downloadState = value;
                    switch (_downloadState)
                    {
                        case DownloadStates.None:
                        case DownloadStates.Default:
                        case DownloadStates.Pending:
                        case DownloadStates.Failed:
                            {
                                DefaultGrid.Visibility = System.Windows.Visibility.Visible;
                                InprocessGrid.Visibility = System.Windows.Visibility.Collapsed;
                                FinishedGrid.Visibility = System.Windows.Visibility.Collapsed;
                                break;
                            }
                        case DownloadStates.Downloading:
                        case DownloadStates.Buidling:
                            {
                                DefaultGrid.Visibility = System.Windows.Visibility.Collapsed;
                                InprocessGrid.Visibility = System.Windows.Visibility.Visible;
                                FinishedGrid.Visibility = System.Windows.Visibility.Collapsed;
                                break;
                            }
                        case DownloadStates.Ready:
                            {
                                DefaultGrid.Visibility = System.Windows.Visibility.Collapsed;
                                InprocessGrid.Visibility = System.Windows.Visibility.Collapsed;
                                FinishedGrid.Visibility = System.Windows.Visibility.Visible;
                                // Ready also hides the download button. This stays until a flag
                                // change runs SetMessages again.
                                buttonDownload.Visibility = System.Windows.Visibility.Collapsed;
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
        }

        #endregion //[Properties] - (Public)

        #region [Methods] - (private)
        private void buttonDownload_Click(object sender, RoutedEventArgs e)
        {
            StartDownload();
        }
        #endregion //[Methods] - (private)

        #region [Public Methods]
        /// <summary>
        /// Used both for the first start and for watchdog restarts. It discards any earlier client
        /// and its partial file, then starts a new asynchronous download and the watchdog.
        /// </summary>
        public void StartDownload()
        {
            try
            {
                this.stackPanelTop.Visibility = System.Windows.Visibility.Collapsed;
                
                DownloadState = DownloadStates.Downloading;
                _downloadRestartCount = 0;

                // A restart reaches this branch. The old transfer is cancelled and its handlers
                // removed, so later events from the discarded client no longer run this control's
                // handlers.
                if (webClient != null)//clear it first
                {
                    webClient.CancelAsync();
                    webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                    webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                    webClient.Dispose();

                    //clean up in case of partial zip problems
                    try
                    {
                        // The partial zip is removed before the new download writes to the same
                        // path. Delete errors are swallowed so the restart still goes ahead.
                        if (File.Exists(Path.Combine(SavePath, this.FileToSave)))
                        {
                            File.Delete(Path.Combine(SavePath, this.FileToSave));
                        }
                    }
                    catch (Exception) { }
                }

                webClient = new WebClient();


                // Uses the system proxy with the logged-on user's default credentials.
                IWebProxy proxy = WebRequest.GetSystemWebProxy();
                proxy.Credentials = CredentialCache.DefaultCredentials;
                if (proxy != null)
                {
                    webClient.Proxy = proxy;
                }
               
                webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
                webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;
                // DownloadFileAsync returns at once. Progress and completion arrive as events
                // through the synchronization context of the calling thread, here the UI thread,
                // which is why the handlers can set controls directly.
                webClient.DownloadFileAsync(this.FileToDownload, Path.Combine(SavePath, this.FileToSave));
                // The timer starts only after the transfer has begun, so the first tick compares
                // against live progress.
                dispatcherTimer.IsEnabled = true;
                dispatcherTimer.Start();

                if (OnDownloadStarted != null) OnDownloadStarted(this, new EventArgs());
            }
            catch (Exception err)
            {
                // Any exception during setup is reported in a message box and not rethrown.
                MessageBox.Show("There has been a problem with the download!" + Environment.NewLine + err.Message);
            }
        }
        #endregion //[Public Methods]
        
        #region [Event Handlers] - (private)
        private void webClient_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // This value is what dispatcherTimer_Tick compares to detect a stall.
            progressBarDownload.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// The timer is stopped first so that no restart can fire after the transfer has ended.
        /// </summary>
        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            dispatcherTimer.Stop();
            dispatcherTimer.IsEnabled = false;
            if (e.Error == null)
            {
                DownloadState = DownloadStates.Ready;
                if (OnDownloadCompleteEvent != null)
                {
                    OnDownloadCompleteEvent(this, new EventArgs());
                }

                this.stackPanelTop.Visibility = System.Windows.Visibility.Collapsed;
                
            }
            else
            {
                // Failed shows the default grid again, so the download button, if SetMessages left
                // it visible, can be used to retry.
                DownloadState = DownloadStates.Failed;
            }
        }

        private void buttonPause_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion //[Event Handlers] - (private)

        WebClient webClient;
        /// <summary>
        /// Stops the watchdog before cancelling so the stall logic cannot start a new download,
        /// then deletes the partial zip, ignoring delete errors.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            stackPanelTop.Visibility = System.Windows.Visibility.Collapsed;
            dispatcherTimer.Stop();
            webClient.CancelAsync();

            //clean up in case of partial zip problems
            try
            {
                if (File.Exists(Path.Combine(SavePath, this.FileToSave)))
                {
                    File.Delete(Path.Combine(SavePath, this.FileToSave));
                }
            }
            catch(Exception){}
        }
    }
}
