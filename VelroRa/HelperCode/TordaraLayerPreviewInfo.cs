/*
 * Summarizes one layer of a document: its file and layer index, the grower, farm, field, season
 * and layer names, pixel size, selection state and compression method. Only LayerName,
 * LayerDisplayName, SeasonName and IsSelected raise PropertyChanged; the auto-properties and
 * CompressionMethod change silently.
 */
using System.ComponentModel;
using System.IO;

using MapLib;

using VelroRa.HelperCode.FileComponents;

namespace VelroRa.HelperCode
{
    [System.Serializable]
    public class TordaraLayerPreviewInfo : ILayerPreviewInfo, INotifyPropertyChanged
    {
        #region Public Properties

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
        /// <summary>
        /// An empty display name falls back to LayerName on read, and the fallback is stored
        /// through the setter, so the first read can raise PropertyChanged. If LayerName is also
        /// empty, nothing changes and each read tries again. A null display name is returned as
        /// null, because only the empty string triggers the fallback.
        /// </summary>
        public string LayerDisplayName
        {
            get
            {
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
            set
            {
                // Raises on every assignment, even when the name is unchanged.
                _seasonName = value;
                OnPropertyChanged("SeasonName");
            }
        }
        public string Filename { get; set; }
        /// <summary>
        /// Derived from Filename on each read and never announced, so bindings to it do not refresh
        /// when Filename changes.
        /// </summary>
        public string FilenameShort
        {
            get { return Path.GetFileName(Filename); }
        }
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
        public TordaraCompressionMethods CompressionMethod
        {
            get { return _compressionMethod; }
            set
            {
                if (_compressionMethod != value)
                {
                    _compressionMethod = value;
                }
            }
        }

        #endregion
        #region Constructors

        public TordaraLayerPreviewInfo() {
        }

        public TordaraLayerPreviewInfo(int layerIndex, string layerName, string filename,
                string growerName, string farmName, string fieldName, string seasonName,
                TordaraCompressionMethods compressionMethod)
        {
            // Assigns through the properties, but no listener can be subscribed during
            // construction, so none of these assignments is seen as a notification.
            LayerIndex = layerIndex;
            LayerName = layerName;
            Filename = filename;
            GrowerName = growerName;
            FarmName = farmName;
            FieldName = fieldName;
            SeasonName = seasonName;
            CompressionMethod = compressionMethod;
        }

        #endregion

        #region INotifyPropertyChanged Members

        string _layerName = string.Empty;
        string _layerDisplayName = string.Empty;
        string _seasonName;
        bool _isSelected = false;
        TordaraCompressionMethods _compressionMethod;

        /// <summary>
        /// Excluded from serialization, so subscribers are not saved with the preview.
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
