using System.ComponentModel;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// What a busy indicator shows: whether it is up, its text and progress, and whether the work may be or was cancelled.
    /// </summary>
    public class BusyStatus : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool _showBusyIndicator;
        public bool ShowBusyIndicator
        {
            get { return _showBusyIndicator; }
            set
            {
                if (_showBusyIndicator != value)
                {
                    _showBusyIndicator = value;
                    OnPropertyChanged("ShowBusyIndicator");
                }
            }
        }

        private string _busyIndicatorText = string.Empty;
        public string BusyIndicatorText
        {
            get { return _busyIndicatorText; }
            set
            {
                if (_busyIndicatorText != value)
                {
                    _busyIndicatorText = value;
                    OnPropertyChanged("BusyIndicatorText");
                }
            }
        }

        private int _busyIndicatorProgressValue;
        public int BusyIndicatorProgressValue
        {
            get { return _busyIndicatorProgressValue; }
            set
            {
                if (_busyIndicatorProgressValue != value)
                {
                    _busyIndicatorProgressValue = value;
                    OnPropertyChanged("BusyIndicatorProgressValue");
                }
            }
        }

        private bool _allowCancel;
        public bool AllowCancel
        {
            get { return _allowCancel; }
            set
            {
                if (_allowCancel != value)
                {
                    _allowCancel = value;
                    OnPropertyChanged("AllowCancel");
                }
            }
        }

        private bool _isCancelled;
        public bool IsCancelled
        {
            get { return _isCancelled; }
            set
            {
                if (_isCancelled != value)
                {
                    _isCancelled = value;
                    OnPropertyChanged("IsCancelled");
                }
            }
        }
    }
}
