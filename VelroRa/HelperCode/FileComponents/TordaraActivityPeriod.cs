/*
 * Holds a start date and an end date that default to DateTime.MinValue and DateTime.MaxValue, so
 * an untouched period covers every representable date. Each setter stores its value and then
 * raises PropertyChanged with the property's name. The event field is marked NonSerialized, so
 * handlers are not serialized with the object.
 */
namespace VelroRa.HelperCode.FileComponents
{
    using System;
    using System.ComponentModel;

    [Serializable]
    public class TordaraActivityPeriod : INotifyPropertyChanged
    {
        // Fields
        private DateTime _startDate = DateTime.MinValue;
        private DateTime _endDate = DateTime.MaxValue;

        // Events
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        // Methods
        private void OnPropertyChanged(string propName)
        {
            // The null check means no handler needs to be attached; the event fires even when a
            // setter receives the value already stored.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        // Properties
        public DateTime StartDate
        {
            get
            {
                return this._startDate;
            }
            set
            {
                this._startDate = value;
                this.OnPropertyChanged("StartDate");
            }
        }

        public DateTime EndDate
        {
            get
            {
                return this._endDate;
            }
            set
            {
                this._endDate = value;
                this.OnPropertyChanged("EndDate");
            }
        }
    }
}
