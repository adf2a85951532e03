/*
 * A self-bound progress window whose title and message are set through change-notifying
 * properties. Close requests are cancelled and the window is hidden unless AllowToClose is true,
 * so the same window can be shown again. The owner must set AllowToClose before a real Close.
 */
using System.Windows;
using System.ComponentModel;

namespace Module_DataManager
{
    /// <summary>
    /// Interaction logic for WindowProgressMessages.xaml
    /// </summary>
    public partial class WindowProgressMessages : Window, INotifyPropertyChanged
    {
        private string _progressTitle = string.Empty;
        private string _progressMessage = string.Empty;

        public WindowProgressMessages()
        {
            InitializeComponent();
            // Goes through the setter, so the default "Progress" title is announced like any later
            // change.
            ProgressTitle = "Progress";
            ProgressMessage = string.Empty;
            AllowToClose = false;
            Closing += new CancelEventHandler(WindowProgressMessages_Closing);
            Loaded += new RoutedEventHandler(WindowProgressMessages_Loaded);
        }

        void WindowProgressMessages_Closing(object sender, CancelEventArgs e)
        {
            // With AllowToClose false, which is the constructor default, clicking the close box
            // only hides the window.
            if (!AllowToClose)
            {
                e.Cancel = true;
                Hide();
            }
        }

        void WindowProgressMessages_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding to itself lets the XAML read ProgressTitle and ProgressMessage, which notify
            // on every assignment.
            this.DataContext = this;
        }

        public string ProgressTitle
        {
            get
            {
                return _progressTitle;
            }
            set
            {
                _progressTitle = value;
                OnPropertyChanged("ProgressTitle");
            }
        }

        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }
            set
            {
                _progressMessage = value;
                OnPropertyChanged("ProgressMessage");
            }
        }

        public bool AllowToClose { get; set; }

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
