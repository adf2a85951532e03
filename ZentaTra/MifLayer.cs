/*
 * Describes one layer of a data file: its index, file, field, season and crop details, pixel size
 * and a selection flag for the user interface. LayerName, LayerDisplayName, SeasonName and
 * IsSelected report changes for data binding, and the display name falls back to the layer name.
 */
using System.ComponentModel;
using System.IO;
using MapLib;

namespace ZentaTra
{
    [System.Serializable]
    public class MifLayer : ILayerPreviewInfo, INotifyPropertyChanged
    {
        private string _layerName =  string.Empty;
        private string _layerDisplayName =  string.Empty;
        private string _seasonName;
        private bool _isSelected;


        public MifLayer()
        {
        }

        /// <summary>
        /// channelIndex becomes LayerIndex; GrowerName and FarmName are left unset.
        /// </summary>
        public MifLayer(int channelIndex, string layerName, string filename, string farmFieldName, string seasonName, string cropType, double pixelSize)
        {
            LayerIndex = channelIndex;
            LayerName = layerName;
            Filename = filename;
            FieldName = farmFieldName;
            SeasonName = seasonName;
            CropType = cropType;
            PixelSize = pixelSize;
        }

        public string CropType { get; set; }

        public string GrowerName { get; set; }

        public string FarmName { get; set; }

        public string LayerName
        {
            get { return _layerName; }
            set
            {
                if (_layerName != value)
                {
                    _layerName = value;
                    OnPropertyChanged("LayerName");
                }
            }
        }
        
        public string LayerDisplayName
        {
            get
            {
                // An empty display name is filled from LayerName on first read, raising a change
                // notification from inside the getter. Once filled, later LayerName changes no
                // longer carry over; if LayerName is also empty, nothing is filled.
                if (_layerDisplayName == string.Empty)
                    LayerDisplayName = LayerName;

                return _layerDisplayName;
            }
            set
            {
                if (_layerDisplayName != value)
                {
                    _layerDisplayName = value;
                    OnPropertyChanged("LayerDisplayName");
                }
            }
        }
        public string FieldName { get; set; }

        public string SeasonName
        {
            get { return _seasonName; }
            // Unlike the other notifying setters, this one raises the event even when the value is
            // unchanged.
            set
            {
                _seasonName = value; 
                OnPropertyChanged("SeasonName");
            }
        }

        public string Filename { get; set; }

        /// <summary>
        /// Null when Filename is null.
        /// </summary>
        public string FilenameShort { get { return Path.GetFileName(Filename); } }

        public int LayerIndex { get; set; }

        public double PixelSize { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
