using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;

namespace VelroRa.HelperCode.FileComponents
{
    /// <summary>
    /// This class contains most of the header data for the TordaRa file.
    /// </summary>
    [Serializable()]
    public class TordaraDocumentInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// The name of the format of the TordaRa file. This value should be "BRIROREN Image"
        /// </summary>
        public string FormatName
        {
            get
            {
                return _formatName;
            }
            set
            {
                _formatName = value;
                // Raised on every assignment, even when the value is unchanged. The same holds for
                // every property in this class.
                OnPropertyChanged("FormatName");
            }
        }
        /// <summary>
        /// The default matches the format name that Mif2Tordara passes to
        /// GetTordaraDocumentPreviewSection.
        /// </summary>
        private string _formatName = "BRIROREN Image";

        /// <summary>
        /// This is the version number of the image file format. This value should always be 1.
        /// </summary>
        public int FormatVersion
        {
            get
            {
                return _formatVersion;
            }
            set
            {
                _formatVersion = value;
                OnPropertyChanged("FormatVersion");
            }
        }
        private int _formatVersion = 1;

        /// <summary>
        /// This is the compression method to be used on the data layers. GZIP is built
        /// into the .Net compression libraries, but not all compression routines are, e.g. JPEG and PNG.
        /// </summary>
        public TordaraCompressionMethods CompressionMethod
        {
            get
            {
                return _compressionMethod;
            }
            set
            {
                _compressionMethod = value;
                OnPropertyChanged("CompressionMethod");
            }
        }
        /// <summary>
        /// Defaults to GZipStream. Mif2Tordara always sets its own method, which is Deflate unless
        /// told otherwise.
        /// </summary>
        private TordaraCompressionMethods _compressionMethod = TordaraCompressionMethods.GZipStream;

        /// <summary>
        /// The grower associated with the image. See also: Farm, Field.
        /// </summary>
        public string Grower
        {
            get
            {
                return _grower;
            }
            set
            {
                _grower = value;
                OnPropertyChanged("Grower");
            }
        }
        /// <summary>
        /// Kept when Mif2Tordara can't guess a grower or farm from the file path.
        /// </summary>
        private string _grower = "Unknown Grower";

        /// <summary>
        /// The farm associated with the image. See also: Grower, Field.
        /// </summary>
        public string Farm
        {
            get
            {
                return _farm;
            }
            set
            {
                _farm = value;
                OnPropertyChanged("Farm");
            }
        }
        private string _farm = "Unknown Farm";

        /// <summary>
        /// The field associated with the image. See also: Grower, Farm.
        /// </summary>
        public string Field
        {
            get
            {
                return _field;
            }
            set
            {
                _field = value;
                OnPropertyChanged("Field");
            }
        }
        private string _field = "Unknown Field";

        /// <summary>
        /// The number of data layers.
        /// </summary>
        public int NumberOfLayers
        {
            get
            {
                // Derived from DataLayers, so it has no setter and needs DataLayers to be
                // non-null.
                return DataLayers.Count;
            }
        }

        /// <summary>
        /// How to bundle some of the layers together; e.g. combine three single-band layers into one RGB.
        /// </summary>
        public LayerCombinations LayerCombination
        {
            get
            {
                return _layerCombination;
            }
            set
            {
                // Checked against the layers present at the time of setting, so DataLayers must be
                // filled before RGB or ARGB is assigned. None, SingleLayer and Subdivide are
                // accepted with any count.
                switch (value)
                {
                    case LayerCombinations.RGB:
                        if (NumberOfLayers != 3)
                            throw new Exception("There must be 3 layers set to use the RGB layer combination type.");
                        break;
                    case LayerCombinations.ARGB:
                        if (NumberOfLayers != 4)
                            throw new Exception("There must be 4 layers set to use the ARGB layer combination type.");
                        break;
                }
                _layerCombination = value;
                OnPropertyChanged("LayerCombination");
            }
        }
        /// <summary>
        /// Defaults to None, which is the same value as SingleLayer.
        /// </summary>
        private LayerCombinations _layerCombination;

        /// <summary>
        /// A string value which describes the parentage of the TordaRa document contents which,
        /// if the document is a derivative, may or may not be from the specified documentID.
        /// </summary>
        public string Pedigree
        {
            get
            {
                return _pedigree;
            }
            set
            {
                _pedigree = value;
                OnPropertyChanged("Pedigree");
            }
        }
        private string _pedigree;

        /// <summary>
        /// The UTC date and time for when the contents of the TordaRa file were originally created.
        /// </summary>
        public DateTime DateCreatedUtc
        {
            get
            {
                return _dateCreatedUtc;
            }
            set
            {
                _dateCreatedUtc = value;
                OnPropertyChanged("DateCreatedUtc");
            }
        }
        /// <summary>
        /// All four dates are taken when the object is constructed, not when the file is written.
        /// UTC and local values are set separately, and nothing here keeps them in step.
        /// </summary>
        private DateTime _dateCreatedUtc = DateTime.UtcNow;

        /// <summary>
        /// The local date and time for when the contents of the TordaRa file were originally created.
        /// </summary>
        public DateTime DateCreated
        {
            get
            {
                return _dateCreated;
            }
            set
            {
                _dateCreated = value;
                OnPropertyChanged("DateCreated");
            }
        }
        private DateTime _dateCreated = DateTime.Now;

        /// <summary>
        /// The UTC date and time for when the any part of the TordaRa file was last changed.
        /// </summary>
        public DateTime DateLastModifiedUtc
        {
            get
            {
                return _dateLastModifiedUtc;
            }
            set
            {
                _dateLastModifiedUtc = value;
                OnPropertyChanged("DateLastModifiedUtc");
            }
        }
        private DateTime _dateLastModifiedUtc = DateTime.UtcNow;

        /// <summary>
        /// The local date and time for when the any part of the TordaRa file was last changed.
        /// </summary>
        public DateTime DateLastModified
        {
            get
            {
                return _dateLastModified;
            }
            set
            {
                _dateLastModified = value;
                OnPropertyChanged("DateLastModified");
            }
        }
        private DateTime _dateLastModified = DateTime.Now;

        /// <summary>
        /// A free form text box for storing notes about the contents of the document.
        /// </summary>
        public string Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
                OnPropertyChanged("Comments");
            }
        }
        private string _comments;

        /// <summary>
        /// The geographic reference information which helps georeference the image data in space.
        /// </summary>
        public TordaraGeoreferenceInfo GeoreferenceInfo
        {
            get
            {
                return _georeferenceInfo;
            }
            set
            {
                _georeferenceInfo = value;
                OnPropertyChanged("GeoreferenceInfo");
            }
        }
        /// <summary>
        /// Never null on a new instance. Mif2Tordara replaces it with a fresh instance for each
        /// document.
        /// </summary>
        private TordaraGeoreferenceInfo _georeferenceInfo = new TordaraGeoreferenceInfo();

        /// <summary>
        /// List of extended data values for custom programs to utilize. Useful for specialized types of 
        /// data that inform how to present a grid to user and which are separate from the core document data.
        /// </summary>
        public List<TordaraExtendedData> CustomData
        {
            get
            {
                return _customData;
            }
            set
            {
                _customData = value;
                OnPropertyChanged("CustomData");
            }
        }
        /// <summary>
        /// Null by default, unlike CustomXml, which starts empty.
        /// </summary>
        private List<TordaraExtendedData> _customData;

        /// <summary>
        /// For advanced users only. Stores raw XML text which can contain derivative-specific extended information.
        /// </summary>
        public string CustomXml
        {
            get
            {
                return _customXml;
            }
            set
            {
                _customXml = value;
                OnPropertyChanged("CustomXml");
            }
        }
        private string _customXml = string.Empty;

        /// <summary>
        /// A list of the layers contained within the document.
        /// </summary>
        public List<TordaraLayerInfo> DataLayers
        {
            get
            {
                return _dataLayers;
            }
            set
            {
                _dataLayers = value;
                OnPropertyChanged("DataLayers");
            }
        }
        /// <summary>
        /// Starts as an empty list, so NumberOfLayers is 0 on a new instance rather than failing.
        /// </summary>
        private List<TordaraLayerInfo> _dataLayers = new List<TordaraLayerInfo>();

        public int LengthInStringForm
        {
            get
            {
                return _lengthInStringForm;
            }
            set
            {
                _lengthInStringForm = value;
                OnPropertyChanged("LengthInStringForm");
            }
        }
        /// <summary>
        /// Starts at -1. Nothing in this class computes it from the serialized text.
        /// </summary>
        private int _lengthInStringForm = -1;

        /// <summary>
        /// An event for notifying listeners that a property value has changed.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event fires when a public property of this class is changed.
        /// </summary>
        /// <param name="propName"></param>
        void OnPropertyChanged(string propName)
        {
            // NonSerialized keeps subscribers out of the serialized data. The handler runs only
            // when one is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// Members take the implicit values 0 to 3 in this order. Inserting or reordering a member
    /// changes the number of each one after it.
    /// </summary>
    public enum TordaraCompressionMethods
    {
        None,
        GZipStream,
        Deflate,
        Zip
    }
}
