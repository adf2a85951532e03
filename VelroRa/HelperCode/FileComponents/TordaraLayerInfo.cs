/*
 * Carries the metadata for one data layer of a document: its season, name and tags, unit, display
 * settings, colour and lookup tables, null marker, bitmask flag, byte offsets into the layer data
 * and element type. Each setter stores the value and raises PropertyChanged with the property
 * name, but only when its own comparison finds a change. Changes inside the attached season are
 * relayed as a change to Season itself. The offsets are plain values that editing code such as
 * TordaraAlter recomputes when layers are rewritten; nothing in this class keeps them current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VelroRa.HelperCode.FileComponents
{
    [System.Serializable]
    public class TordaraLayerInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Leaves DataType at the enum's default value; the other constructor sets it up front.
        /// </summary>
        public TordaraLayerInfo()
        {
        }
        public TordaraLayerInfo(TordaraDataTypes dataType)
        {
            _dataType = dataType;
        }
        #region Public Properties

        public TordaraSeason Season
        {
            get { return _season; }
            set
            {
                // Expects a non-null season, because the handler is attached to value without a
                // check. Detaching from the old season first stops its later edits from being
                // reported as changes to this layer.
                if (_season != value)
                {
                    _season.PropertyChanged -= _season_PropertyChanged;
                    _season = value;
                    _season.PropertyChanged += _season_PropertyChanged;
                    OnPropertyChanged("Season");
                }
            }
        }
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
        public List<string> LayerTags
        {
            get { return _layerTags; }
            set
            {
                // Compared by reference, so adding or removing tags in the existing list raises no
                // notification; only assigning a different list instance does.
                if (_layerTags != value)
                {
                    _layerTags = value;
                    OnPropertyChanged("LayerTags");
                }
            }
        }
        public string DataUnit
        {
            get { return _dataUnit; }
            set
            {
                // A null value always passes the check and is then stored as Unknown, as is an
                // empty string. The comparison uses the trimmed value but stores the untrimmed
                // one: with the unit at "m", assigning " m " is ignored, while assigning "cm "
                // stores "cm " with its space.
                if (value == null || _dataUnit != value.Trim())
                {
                    _dataUnit = value;
                    if ((_dataUnit == null) || (_dataUnit.Length == 0))
                        _dataUnit = "Unknown";
                    OnPropertyChanged("DataUnit");
                }
            }
        }
        public DataDerivativeTypes DataDerivativeType
        {
            get { return _dataDerivativeType; }
            set
            {
                if (_dataDerivativeType != value)
                {
                    _dataDerivativeType = value;
                    OnPropertyChanged("DataDerivativeType");
                }
            }
        }
        public string Comments
        {
            get { return _comments; }
            set
            {
                if (_comments != value)
                {
                    _comments = value;
                    OnPropertyChanged("Comments");
                }
            }
        }
        public List<TordaraExtendedData> CustomData
        {
            get { return _customData; }
            set
            {
                // Reference comparison, as with LayerTags; in-place edits to the list go
                // unreported.
                if (_customData != value)
                {
                    _customData = value;
                    OnPropertyChanged("CustomData");
                }
            }
        }
        public string CustomXml
        {
            get { return _customXml; }
            set
            {
                if (_customXml != value)
                {
                    _customXml = value;
                    OnPropertyChanged("CustomXml");
                }
            }
        }
        public int DataDisplayPrecision
        {
            get { return _dataDisplayPrecision; }
            set
            {
                if (_dataDisplayPrecision != value)
                {
                    _dataDisplayPrecision = value;
                    OnPropertyChanged("DataDisplayPrecision");
                }
            }
        }
        public TordaraColorTables ColorTable
        {
            get { return _colorTable; }
            set
            {
                if (_colorTable != value)
                {
                    _colorTable = value;
                    OnPropertyChanged("ColorTable");
                }
            }
        }
        public TordaraDataIndex DataIndex
        {
            get { return _dataIndex; }
            set
            {
                if (_dataIndex != value)
                {
                    _dataIndex = value;
                    OnPropertyChanged("DataIndex");
                }
            }
        }
        public double NullValue
        {
            get { return _nullValue; }
            set
            {
                // The default is NaN, and NaN never equals itself, so assigning NaN while the
                // value is already NaN still raises NullValue.
                if (_nullValue != value)
                {
                    _nullValue = value;
                    OnPropertyChanged("NullValue");
                }
            }
        }
        public bool BitmaskExists
        {
            get { return _bitmaskExists; }
            set
            {
                if (_bitmaskExists != value)
                {
                    _bitmaskExists = value;
                    OnPropertyChanged("BitmaskExists");
                }
            }
        }

        // This needs to be kept current and updated to a new full offset
        // every time the TORDARA document is edited(saved)
        // 2147483648 is greater than int32.MaxValue
        public long BitmaskStartByteOffset
        {
            get { return _bitmaskStartByteOffset; }
            set
            {
                // Compares through the property getter, which returns the same field.
                if (BitmaskStartByteOffset != value)
                {
                    _bitmaskStartByteOffset = value;
                    OnPropertyChanged("BitmaskStartByteOffset");
                }
            }
        }
        // This needs to be kept current and updated to a new full offset
        // every time the TORDARA document is edited(saved)
        // 2147483648 is greater than int32.MaxValue
        public long DataStartByteOffset
        {
            get { return _dataStartByteOffset; }
            set
            {
                if (_dataStartByteOffset != value)
                {
                    _dataStartByteOffset = value;
                    OnPropertyChanged("DataStartByteOffset");
                }
            }
        }
        public TordaraDataTypes DataType
        {
            get { return _dataType; }
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    OnPropertyChanged("DataType");
                }
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Only a season assigned through the Season setter gets the relay handler; this initial
        /// instance is not subscribed, so its own edits raise nothing on the layer.
        /// </summary>
        TordaraSeason _season = new TordaraSeason();
        string _layerName = string.Empty;
        List<string> _layerTags = new List<string>();
        string _dataUnit = "Unknown";
        /// <summary>
        /// New layers default to the Surfaced derivative type, a unit of Unknown and a display
        /// precision of 0.
        /// </summary>
        DataDerivativeTypes _dataDerivativeType = DataDerivativeTypes.Surfaced;
        string _comments = string.Empty;
        List<TordaraExtendedData> _customData;
        string _customXml = string.Empty;
        int _dataDisplayPrecision;
        /// <summary>
        /// The colour table, the index and the custom data stay null until assigned.
        /// </summary>
        TordaraColorTables _colorTable;
        TordaraDataIndex _dataIndex;
        double _nullValue = double.NaN;
        /// <summary>
        /// BitmaskExists starts true, and both offsets start at 0 until callers such as
        /// TordaraAlter set them when layers are rewritten.
        /// </summary>
        bool _bitmaskExists = true;
        long _bitmaskStartByteOffset;
        long _dataStartByteOffset;
        TordaraDataTypes _dataType;

        #endregion
        #region INotifyPropertyChanged Members

        /// <summary>
        /// NonSerialized keeps subscribers out of the serialized layer, so after deserialization
        /// the event has no listeners.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion

        /// <summary>
        /// Whichever property of the season changed, listeners of the layer see only the single
        /// name Season.
        /// </summary>
        void _season_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Season");
        }
    }
}
