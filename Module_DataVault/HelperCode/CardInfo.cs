/*
 * Holds descriptive text about a card as settable string properties (grower, farm, source machine,
 * type, download details and drive details), with a PropertyChanged event that a private helper
 * raises by property name.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.ComponentModel;

namespace Module_DataVault.HelperCode
{
    [Serializable]
    public class CardInfo : INotifyPropertyChanged
    {
        public string Grower { get; set; }
        public string Farm { get; set; }
        public string SourceMachine { get; set; }
        public string CardType { get; set; }
        public string Description { get; set; }
        public string DownloadDate { get; set; }
        public string DownloadedBy { get; set; }
        public string DriveInfo { get; set; }
        // must have this or won't see update
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            // Checks for subscribers first, because invoking the event with none attached would
            // throw a NullReferenceException.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
