/*
 * Describes a season as a named date range with an optional activity period. By default it is an
 * unbounded span named All Seasons, running from DateTime.MinValue to DateTime.MaxValue. The name
 * and date setters raise PropertyChanged on every assignment, even when the value is unchanged.
 * Edits inside the activity period are relayed as a change to ActivityPeriod.
 */
using System;
using System.ComponentModel;

namespace VelroRa.HelperCode.FileComponents
{
    [Serializable]
    public class TordaraSeason : INotifyPropertyChanged
    {
        //
        // Fields
        //
        TordaraActivityPeriod _activityPeriod = null;
        string _name = "All Seasons";
        DateTime _startDate = DateTime.MinValue;
        DateTime _endDate = DateTime.MaxValue;

        //
        // Properties
        //
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                // No check keeps StartDate at or before EndDate; either date can be set
                // independently.
                _startDate = value;
                OnPropertyChanged("StartDate");
            }
        }
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                OnPropertyChanged("EndDate");
            }
        }
        public TordaraActivityPeriod ActivityPeriod
        {
            get { return _activityPeriod; }
            set
            {
                // Null is allowed on both sides: the old period is detached only if present and
                // the new one attached only if present, so a replaced period stops reporting
                // through this season.
                if (_activityPeriod != value)
                {
                    if (_activityPeriod != null)
                        _activityPeriod.PropertyChanged -= new PropertyChangedEventHandler(_activityPeriod_PropertyChanged);

                    _activityPeriod = value;

                    if (_activityPeriod != null)
                        _activityPeriod.PropertyChanged += new PropertyChangedEventHandler(_activityPeriod_PropertyChanged);

                    OnPropertyChanged("ActivityPeriod");
                }
            }
        }

        //
        // Methods
        //
        void _activityPeriod_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("ActivityPeriod");
        }
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Kept out of serialization, so listeners, including a layer relaying season changes, are
        /// lost after deserialization and must subscribe again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
