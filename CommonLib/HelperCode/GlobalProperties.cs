/*
 * Keeps the program's user-level settings in a single shared object whose properties raise
 * PropertyChanged, so that data-bound views refresh when a value is assigned. Most setters go
 * through Set, which stores and notifies only when the new value differs. A few setters also
 * notify a second, computed property. The three folder paths are fixed in the constructor but are
 * only created on disk when their getters are read. The logo and footer images are rebuilt from
 * their file paths on each read, and the serial port names are asked of the system anew each time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// The settings of the suite: user, paths, last grower/farm/field, classification defaults, units,
    /// page settings and serial port settings. One instance is shared by everything in a process.
    /// </summary>
    public class GlobalProperties : INotifyPropertyChanged
    {
        #region Singleton

        /// <summary>
        /// Created by the type's static initialization. Because the constructor is private, no
        /// other instance is made, so every caller reads and writes these same values.
        /// </summary>
        private static readonly GlobalProperties _instance = new GlobalProperties();

        public static GlobalProperties Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Sets only the default folder paths; nothing is created on disk here. The license and
        /// error-log folders go under a fixed subfolder of the machine-wide common application data
        /// folder. The temp folder goes under the current user's temp path instead.
        /// </summary>
        private GlobalProperties()
        {
            string baseArea = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BralaZa", "VA Gateway");
            _licenseAreaPath = Path.Combine(baseArea, "Licenses");
            _tempAreaPath = Path.Combine(Path.GetTempPath(), "BralaZa");
            _errorLogsPath = Path.Combine(baseArea, "ErrorLogs");
        }

        /// <summary>
        /// Makes the folder when it is missing, so that files can be written to it.
        /// </summary>
        private static string EnsureFolder(string folder)
        {
            // Directory.CreateDirectory does nothing when the folder already exists and also
            // creates any missing parent folders, so this can run on every read of a path
            // property.
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception)
            {
                // the folder is made by the installer where the user may not write
            }
            // The path is returned whether or not the folder could be made, so a caller that
            // writes to it can still fail later.
            return folder;
        }

        #endregion Singleton

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs under the default
        /// equality of T. The compiler fills in the property name from the calling setter. For
        /// reference types such as the collections below, equality means the same instance.
        /// Assigning the same list again raises nothing, and changing a list's contents never
        /// passes through here.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local before the test. If a handler is removed on
            // another thread between the test and the call, the call still has a non-null delegate
            // to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged

        #region User and Paths

        private string _username = string.Empty;
        public string Username
        {
            get { return _username; }
            set { Set(ref _username, value); }
        }

        private string _password = string.Empty;
        public string Password
        {
            get { return _password; }
            set { Set(ref _password, value); }
        }

        private string _licenseAreaPath;
        public string LicenseAreaPath
        {
            // Reading the path creates the folder if needed, so even a binding that only displays
            // it touches the disk. The same holds for the temp and error-log paths below.
            get { return EnsureFolder(_licenseAreaPath); }
            set { Set(ref _licenseAreaPath, value); }
        }

        private string _tempAreaPath;
        public string TempAreaPath
        {
            get { return EnsureFolder(_tempAreaPath); }
            set { Set(ref _tempAreaPath, value); }
        }

        private string _errorLogsPath;
        public string ErrorLogsPath
        {
            get { return EnsureFolder(_errorLogsPath); }
            set { Set(ref _errorLogsPath, value); }
        }

        private string _vaDataPath = string.Empty;
        /// <summary>
        /// The root data folder: grower folders sit under it.
        /// </summary>
        public string VADataPath
        {
            get { return _vaDataPath; }
            set
            {
                // Written out in full instead of using Set because RootFolder reads this field, so
                // bindings on RootFolder must be told of the change too.
                if (_vaDataPath != value)
                {
                    _vaDataPath = value;
                    OnPropertyChanged("VADataPath");
                    OnPropertyChanged("RootFolder");
                }
            }
        }

        /// <summary>
        /// The root data folder as the settings window shows it (the same as VADataPath).
        /// </summary>
        public string RootFolder
        {
            get { return VADataPath; }
            // Setting RootFolder goes through the VADataPath setter, so a single assignment raises
            // both notifications exactly once, and nothing is raised when the value is unchanged.
            set { VADataPath = value; }
        }

        #endregion User and Paths

        #region Last Grower Farm Field

        private string _lastGrower = string.Empty;
        public string LastGrower
        {
            get { return _lastGrower; }
            set { Set(ref _lastGrower, value); }
        }

        private string _lastFarm = string.Empty;
        public string LastFarm
        {
            get { return _lastFarm; }
            set { Set(ref _lastFarm, value); }
        }

        private string _lastField = string.Empty;
        public string LastField
        {
            get { return _lastField; }
            set { Set(ref _lastField, value); }
        }

        #endregion Last Grower Farm Field

        #region Classification

        private ClassificationMethods _defaultClassificationMethod = ClassificationMethods.EqualInterval;
        public ClassificationMethods DefaultClassificationMethod
        {
            get { return _defaultClassificationMethod; }
            set { Set(ref _defaultClassificationMethod, value); }
        }

        /// <summary>
        /// The setter places no lower or upper bound on the number of classes; any int, including 0
        /// or a negative, is stored as given.
        /// </summary>
        private int _defaultNumberOfClasses = 8;
        public int DefaultNumberOfClasses
        {
            get { return _defaultNumberOfClasses; }
            set { Set(ref _defaultNumberOfClasses, value); }
        }

        private bool _removeSmallZones = true;
        public bool RemoveSmallZones
        {
            get { return _removeSmallZones; }
            set { Set(ref _removeSmallZones, value); }
        }

        /// <summary>
        /// MinimumZoneSize and AreaPerSample both start at 10000 and accept any double. Neither
        /// setter checks the sign or range of the value.
        /// </summary>
        private double _minimumZoneSize = 10000;
        public double MinimumZoneSize
        {
            get { return _minimumZoneSize; }
            set { Set(ref _minimumZoneSize, value); }
        }

        private double _areaPerSample = 10000;
        public double AreaPerSample
        {
            get { return _areaPerSample; }
            set { Set(ref _areaPerSample, value); }
        }

        #endregion Classification

        #region Units

        private AreaTypes _areaType = AreaTypes.Hectares;
        public AreaTypes AreaType
        {
            get { return _areaType; }
            set { Set(ref _areaType, value); }
        }

        private VolumeTypes _volumeType = VolumeTypes.CubicMeters;
        public VolumeTypes VolumeType
        {
            get { return _volumeType; }
            set { Set(ref _volumeType, value); }
        }

        private VolumeTypes _irrigationVolumeType = VolumeTypes.MegaLiters;
        public VolumeTypes IrrigationVolumeType
        {
            get { return _irrigationVolumeType; }
            set { Set(ref _irrigationVolumeType, value); }
        }

        private LengthTypes _lengthType = LengthTypes.Meters;
        public LengthTypes LengthType
        {
            get { return _lengthType; }
            set { Set(ref _lengthType, value); }
        }

        private LengthTypes _waterDepthType = LengthTypes.Millimeters;
        public LengthTypes WaterDepthType
        {
            get { return _waterDepthType; }
            set { Set(ref _waterDepthType, value); }
        }

        #endregion Units

        #region Page Settings

        private PageTypes _pageType = PageTypes.A4;
        public PageTypes PageType
        {
            get { return _pageType; }
            set { Set(ref _pageType, value); }
        }

        /// <summary>
        /// The setter notifies only when a different collection instance is assigned. Adding or
        /// removing templates raises CollectionChanged on the collection itself, not
        /// PropertyChanged for this property.
        /// </summary>
        private ObservableCollection<string> _pageTemplates = new ObservableCollection<string>();
        public ObservableCollection<string> PageTemplates
        {
            get { return _pageTemplates; }
            set { Set(ref _pageTemplates, value); }
        }

        private string _selectedPageTemplate = string.Empty;
        public string SelectedPageTemplate
        {
            get { return _selectedPageTemplate; }
            set { Set(ref _selectedPageTemplate, value); }
        }

        private string _customLogoPath = string.Empty;
        public string CustomLogoPath
        {
            get { return _customLogoPath; }
            set
            {
                // Also notifies ImageLogoSource, which has no field of its own and is rebuilt from
                // this path when read. The footer setter below does the same for
                // ImageFooterSource.
                if (_customLogoPath != value)
                {
                    _customLogoPath = value;
                    OnPropertyChanged("CustomLogoPath");
                    OnPropertyChanged("ImageLogoSource");
                }
            }
        }

        private string _customFooterPath = string.Empty;
        public string CustomFooterPath
        {
            get { return _customFooterPath; }
            set
            {
                if (_customFooterPath != value)
                {
                    _customFooterPath = value;
                    OnPropertyChanged("CustomFooterPath");
                    OnPropertyChanged("ImageFooterSource");
                }
            }
        }

        /// <summary>
        /// The custom logo image, or null when there is none.
        /// </summary>
        public ImageSource ImageLogoSource
        {
            // Each read builds a new image from disk, so a binding that re-reads after the
            // notification gets the file currently at the path.
            get { return LoadImage(CustomLogoPath); }
        }

        /// <summary>
        /// The custom footer image, or null when there is none.
        /// </summary>
        public ImageSource ImageFooterSource
        {
            get { return LoadImage(CustomFooterPath); }
        }

        private static ImageSource LoadImage(string path)
        {
            // An empty or missing path gives null rather than an exception. A file deleted after
            // it was chosen therefore just shows no image.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole file during EndInit, so the file is not kept open and can be
            // replaced or deleted while the image is shown.
            image.CacheOption = BitmapCacheOption.OnLoad;
            // With UriKind.Absolute, a relative path throws here rather than being resolved
            // against the working folder.
            image.UriSource = new Uri(path, UriKind.Absolute);
            image.EndInit();
            // Freezing makes the image read-only, so it can be used from a thread other than the
            // one that built it.
            image.Freeze();
            return image;
        }

        #endregion Page Settings

        #region Serial Port Settings

        public List<string> ListOfComPorts
        {
            // The system is queried on every read and a new list is returned, so ports attached
            // since the last read appear. No change notification is raised for this property.
            get { return new List<string>(SerialPort.GetPortNames()); }
        }

        /// <summary>
        /// The default SelectedBaudRate of 4800 is one of these entries. Replacing the list through
        /// the setter notifies, but Add or Remove on the list does not.
        /// </summary>
        private List<int> _listOfBaudRates = new List<int> { 110, 300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 56000, 57600, 115200 };
        public List<int> ListOfBaudRates
        {
            get { return _listOfBaudRates; }
            set { Set(ref _listOfBaudRates, value); }
        }

        private string _selectedComPort = string.Empty;
        public string SelectedComPort
        {
            get { return _selectedComPort; }
            set { Set(ref _selectedComPort, value); }
        }

        private int _selectedBaudRate = 4800;
        public int SelectedBaudRate
        {
            get { return _selectedBaudRate; }
            set { Set(ref _selectedBaudRate, value); }
        }

        private int _selectedDataBits = 8;
        public int SelectedDataBits
        {
            get { return _selectedDataBits; }
            set { Set(ref _selectedDataBits, value); }
        }

        private Parity _selectedParity = Parity.None;
        public Parity SelectedParity
        {
            get { return _selectedParity; }
            set { Set(ref _selectedParity, value); }
        }

        private StopBits _selectedStopBits = StopBits.One;
        public StopBits SelectedStopBits
        {
            get { return _selectedStopBits; }
            set { Set(ref _selectedStopBits, value); }
        }

        private Handshake _selectedHandshake = Handshake.None;
        public Handshake SelectedHandshake
        {
            get { return _selectedHandshake; }
            set { Set(ref _selectedHandshake, value); }
        }

        private string _incomingData = string.Empty;
        /// <summary>
        /// The latest text read from the open port.
        /// </summary>
        public string IncomingData
        {
            get { return _incomingData; }
            // Because this goes through Set, a reading identical to the previous one raises no
            // PropertyChanged.
            set { Set(ref _incomingData, value); }
        }

        #endregion Serial Port Settings

        #region Startup

        private bool _checkForUpdatesAtStartup = true;
        public bool CheckForUpdatesAtStartup
        {
            get { return _checkForUpdatesAtStartup; }
            set { Set(ref _checkForUpdatesAtStartup, value); }
        }

        /// <summary>
        /// Starts false, since the field has no initializer.
        /// </summary>
        private bool _redirectToLicenseDownloadAtStartup;
        public bool RedirectToLicenseDownloadAtStartup
        {
            get { return _redirectToLicenseDownloadAtStartup; }
            set { Set(ref _redirectToLicenseDownloadAtStartup, value); }
        }

        #endregion Startup
    }
}
