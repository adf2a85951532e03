using System;
using System.ComponentModel;
using System.Windows;

namespace VelroRa.HelperCode.FileComponents
{
    /// <summary>
    /// This class holds information about how to georeference the image data, including number of
    /// columns and rows, pixel size, origin and projection.
    /// </summary>
    [Serializable()]
    public class TordaraGeoreferenceInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// The number of columns in the master arrays of each layer.
        /// </summary>
        public int NumberOfColumns
        {
            get
            {
                return _numberOfColumns;
            }
            set
            {
                _numberOfColumns = value;
                OnPropertyChanged("NumberOfColumns");
            }
        }
        private int _numberOfColumns;

        /// <summary>
        /// The number of rows in the master arrays of each layer.
        /// </summary>
        public int NumberOfRows
        {
            get
            {
                return _numberOfRows;
            }
            set
            {
                _numberOfRows = value;
                OnPropertyChanged("NumberOfRows");
            }
        }
        private int _numberOfRows;

        /// <summary>
        /// The length and width of a square pixel. (Not intended to store pixel aspect ratio.)
        /// </summary>
        public double PixelSize
        {
            get
            {
                return _pixelSize;
            }
            set
            {
                _pixelSize = value;
                OnPropertyChanged("PixelSize");
            }
        }
        /// <summary>
        /// Defaults to 1.0 so an unset instance maps one pixel to one projection unit instead of
        /// collapsing every pixel onto the origin.
        /// </summary>
        private double _pixelSize = 1.0;

        /// <summary>
        /// The origin of the cartesian coordinate system which contains the specified NumberOfColumns X NumberOfRows
        /// in pixels, where the pixel size is described by PixelSize in the units described by the projection.
        /// </summary>
        public Point Origin
        {
            get
            {
                return _origin;
            }
            set
            {
                _origin = value;
                OnPropertyChanged("Origin");
            }
        }
        private Point _origin;

        /// <summary>
        /// An ID number indicating the coordinate system used for reference. This does not necessarily comply to
        /// any prescribed standard but may be used to look up an equivalent, expected WKT string.
        /// </summary>
        public int SRID
        {
            get
            {
                return _sRID;
            }
            set
            {
                _sRID = value;
                // Create fills this from the raster's UTM zone and hemisphere and leaves WKTProj
                // empty, so in those files this number is the only coordinate system information.
                OnPropertyChanged("SRID");
            }
        }
        private int _sRID;

        /// <summary>
        /// The Well-Known Text (WKT) projection definition.
        /// This provides the information needed to describe the locations
        /// of pixels in terms of latitude and longitude.
        /// </summary>
        public string WKTProj
        {
            get
            {
                return _wktProj;
            }
            set
            {
                _wktProj = value;
                OnPropertyChanged("WKTProj");
            }
        }
        private string _wktProj;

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
            // The event's backing field is marked NonSerialized so serializing this object never
            // tries to serialize its subscribers. After deserialization the event has no handlers.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
