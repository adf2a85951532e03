/*
 * Lets the user pick one or more data layers from a folder tree laid out as root folder, grower
 * folders, farm folders and an IMAGE folder of .DDS_MIF files, and announces picks through
 * LayerSelectedEvent and LayerUnselectedEvent. Choosing a root folder, grower or farm cascades
 * through the dependency-property callbacks: each one fills the next list and picks an entry, and
 * picking a farm scans its files on a BackgroundWorker into AllLayers. When the scan completes,
 * FillDropdowns builds the field, season and layer-type lists from AllLayers, and ShowLayers
 * copies the matching layers into Layers for the list box. The _freezeUpdates flag lets several
 * filter properties be set with a single refresh afterwards. The Default* values are static, so
 * every instance of the control shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.ComponentModel;
using System.Text.RegularExpressions;
using MapLib;
using CommonLib.HelperCode;

namespace ZentaTra.ComboBrowser
{
    public partial class ComboBrowserOld : UserControl
    {
        /// <summary>
        /// Handler type for LayerSelectedEvent; the list holds every layer currently selected, not
        /// only the one just checked.
        /// </summary>
        public delegate void LayerSelectedHandler(object sender, List<ILayerPreviewInfo> mifLayers);
        /// <summary>
        /// Handler type for LayerUnselectedEvent, raised with the one layer that was unchecked or
        /// deleted.
        /// </summary>
        public delegate void LayerUnselectedHandler(object sender, ILayerPreviewInfo mifLayer);
        public event LayerSelectedHandler LayerSelectedEvent;
        public event LayerUnselectedHandler LayerUnselectedEvent;

        /// <summary>
        /// Wildcard entries placed at the top of each dropdown; when one of them is selected,
        /// ShowLayers and FillDropdowns apply no filter on that dropdown.
        /// </summary>
        private string _allFieldsString = "All fields";
        private string _allSeasonsString = "All seasons";
        private string _allLayerTypesString = "All layer types";

        /// <summary>
        /// Gives each instance its own SelectedLayers list and makes the wildcard entries the
        /// starting defaults for field, season and layer type.
        /// </summary>
        public ComboBrowserOld()
        {
            InitializeComponent();
            // Replaces the single default list object stored in the SelectedLayer property
            // metadata, so Add and Remove on one control do not reach another control.
            SelectedLayers = new List<ILayerPreviewInfo>();
            // These assignments write static fields, so constructing another instance resets the
            // defaults for all instances.
            _defaultField = _allFieldsString;
            _defaultSeason = _allSeasonsString;
            _defaultLayerType = _allLayerTypesString;
            Loaded += ComboBrowser_Loaded;
        }

        private void ComboBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes the control its own binding source, so bindings without an explicit source
            // resolve against the properties declared here.
            DataContext = this;
        }

        #region SET/GET propeties

        /// <summary>
        /// Setting this, directly or through SetRootFolder, starts the cascade: its callback lists
        /// the grower folders under the new path.
        /// </summary>
        public static readonly DependencyProperty RootFolderProperty = DependencyProperty.Register("RootFolder", typeof(string), 
            typeof(ComboBrowserOld),
            new PropertyMetadata("", 
                new PropertyChangedCallback(RootFolder_PropertyChanged)));

        /// <summary>
        /// Static, so it is shared across instances; RefreshAllLists lists growers from this value
        /// rather than from RootFolder.
        /// </summary>
        private static string _defaultRootFolder = string.Empty;
        public string DefaultRootFolder
        {
            get { return _defaultRootFolder; }
            set { _defaultRootFolder = value;  }
        }

        public string RootFolder
        {
            get
            {
                return (string)GetValue(RootFolderProperty);
            }
            set
            {
                SetValue(RootFolderProperty, value);
            }
        }
        /// <summary>
        /// Runs only when the value actually changes, so assigning the same path again does not
        /// rescan.
        /// </summary>
        private static void RootFolder_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine(String.Format("Property changed is fired : OldValue {0} NewValue : {1}", e.OldValue, e.NewValue));
            ((ComboBrowserOld)dobj).FindAllGrowers(e.NewValue.ToString());
        }

        /// <summary>
        /// Names of the grower folders; FindAllGrowers replaces the whole list rather than editing
        /// it.
        /// </summary>
        public static readonly DependencyProperty GrowersProperty = DependencyProperty.Register("Growers", typeof(List<string>),
            typeof(ComboBrowserOld),
            new UIPropertyMetadata(new List<string>()));

        /// <summary>
        /// One-shot preferred grower: FindAllGrowers selects it if present and then clears it.
        /// While it names a folder that is not found, it stays set and is tried again on the next
        /// listing.
        /// </summary>
        private static string _defaultGrower = string.Empty;
        public string DefaultGrower
        {
            get { return _defaultGrower; }
            set { _defaultGrower = value; }
        }
                
        public List<string> Growers
        {
            get { return (List<string>)GetValue(GrowersProperty); }
            set { SetValue(GrowersProperty, value); }
        }

        /// <summary>
        /// Changing the grower clears the farm, deselects layers and lists the farms of the new
        /// grower, which in turn picks a farm and starts a scan.
        /// </summary>
        public static readonly DependencyProperty SelectedGrowerProperty = DependencyProperty.Register("SelectedGrower", typeof(string),
            typeof(ComboBrowserOld),
            new PropertyMetadata("", 
                new PropertyChangedCallback(SelectedGrower_PropertyChanged)));            

        public string SelectedGrower
        {
            get
            {
                return (string)GetValue(SelectedGrowerProperty);
            }
            set
            {
                SetValue(SelectedGrowerProperty, value);
            }
        }
        /// <summary>
        /// Setting SelectedFarm to null re-enters SelectedFarm_PropertyChanged, which ignores null;
        /// FindAllFarms then chooses a farm from the new list, since null is never contained in it.
        /// </summary>
        private static void SelectedGrower_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            //clear <selected farm> when we select something else for grower
            ((ComboBrowserOld)dobj).SelectedFarm = null; 
            ((ComboBrowserOld)dobj).DeselectAllLayers(); //selected layers must be deselected, or they'll still act on the map!
            ((ComboBrowserOld)dobj).FindAllFarms(e.NewValue.ToString());            
        }

        /// <summary>
        /// Names of the farm folders under the selected grower, replaced as a whole by
        /// FindAllFarms.
        /// </summary>
        public static readonly DependencyProperty FarmsProperty = DependencyProperty.Register("Farms", typeof(List<string>),
            typeof(ComboBrowserOld),
            new UIPropertyMetadata(new List<string>()));

        /// <summary>
        /// Works like DefaultGrower: a one-shot preferred farm, cleared only once it has been found
        /// and selected.
        /// </summary>
        private static string _defaultFarm = string.Empty;
        public string DefaultFarm
        {
            get { return _defaultFarm; }
            set { _defaultFarm = value; }
        }
        
        public List<string> Farms
        {
            get { return (List<string>)GetValue(FarmsProperty); }
            set { SetValue(FarmsProperty, value); }
        }

        /// <summary>
        /// Choosing a farm starts the background scan of its IMAGE folder through SetupFarm.
        /// </summary>
        public static readonly DependencyProperty SelectedFarmProperty = DependencyProperty.Register("SelectedFarm", typeof(string),
            typeof(ComboBrowserOld),
            new PropertyMetadata("", 
                new PropertyChangedCallback(SelectedFarm_PropertyChanged)));        

        public string SelectedFarm
        {
            get
            {
                return (string)GetValue(SelectedFarmProperty);
            }
            set
            {
                SetValue(SelectedFarmProperty, value);
            }
        }
        private static void SelectedFarm_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            // Null comes from SelectedGrower_PropertyChanged clearing the farm, and there is
            // nothing to load for it.
            if (e.NewValue != null)
            {
                ((ComboBrowserOld)dobj).DeselectAllLayers(); //selected layers must be deselected, or they'll still act on the map!
                ((ComboBrowserOld)dobj).SetupFarm(e.NewValue.ToString());
            }
        }

        /// <summary>
        /// Distinct field names from AllLayers plus the all-fields entry, rebuilt by FillDropdowns.
        /// </summary>
        public static readonly DependencyProperty FieldsProperty = DependencyProperty.Register("Fields", typeof(List<string>),
            typeof(ComboBrowserOld),
            new UIPropertyMetadata(new List<string>()));

        /// <summary>
        /// Static value that ResetFieldSeasonAndLayerType applies to SelectedField; the constructor
        /// sets it to the all-fields entry.
        /// </summary>
        private static string _defaultField = string.Empty;
        public string DefaultField
        {
            get { return _defaultField; }
            set { _defaultField = value; }
        }

        public List<string> Fields
        {
            get { return (List<string>)GetValue(FieldsProperty); }
            set { SetValue(FieldsProperty, value); }
        }

        /// <summary>
        /// Field filter for ShowLayers; a change also rebuilds the layer-type list, because
        /// FillDropdowns lists only the types found for the chosen field and season.
        /// </summary>
        public static readonly DependencyProperty SelectedFieldProperty = DependencyProperty.Register("SelectedField", typeof(string),
            typeof(ComboBrowserOld),
            new PropertyMetadata("", 
                new PropertyChangedCallback(SelectedField_PropertyChanged)));            

        public string SelectedField
        {
            get
            {
                return (string)GetValue(SelectedFieldProperty);
            }
            set
            {
                SetValue(SelectedFieldProperty, value);
            }
        }
        private static void SelectedField_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {      
            if (!((ComboBrowserOld)dobj)._freezeUpdates)
            {
                // When a specific field is picked while a specific layer type is set, the type is
                // widened to all layer types. For example, picking field North with type Yield
                // sets the type to the wildcard. That assignment fires
                // SelectedLayerType_PropertyChanged, which deselects, refills and shows the layers
                // with the new field already in place.
                if ((e.NewValue != null) 
                    && (e.NewValue.ToString() != ((ComboBrowserOld)dobj)._allFieldsString) 
                    && (((ComboBrowserOld)dobj).SelectedLayerType != ((ComboBrowserOld)dobj)._allLayerTypesString))
                {
                    //reset the layer type to all layer types
                    ((ComboBrowserOld)dobj).SelectedLayerType = ((ComboBrowserOld)dobj)._allLayerTypesString;
                    // Returning here keeps the deselect, refill and show from running a second
                    // time.
                    return;
                }

                ((ComboBrowserOld)dobj).DeselectAllLayers(); //selected layers must be deselected, or they'll still act on the map!
                ((ComboBrowserOld)dobj).FillDropdowns();
                ((ComboBrowserOld)dobj).ShowLayers();
            }
        }

        /// <summary>
        /// Distinct season names from AllLayers plus the all-seasons entry.
        /// </summary>
        public static readonly DependencyProperty SeasonsProperty = DependencyProperty.Register("Seasons", typeof(List<string>),
            typeof(ComboBrowserOld),
            new UIPropertyMetadata(new List<string>()));
        
        private static string _defaultSeason = string.Empty;
        public string DefaultSeason
        {
            get { return _defaultSeason; }
            set { _defaultSeason = value; }
        }


        public List<string> Seasons
        {
            get { return (List<string>)GetValue(SeasonsProperty); }
            set { SetValue(SeasonsProperty, value); }
        }

        /// <summary>
        /// Season filter for ShowLayers; there, a layer whose own season name is the all-seasons
        /// string matches any selected season.
        /// </summary>
        public static readonly DependencyProperty SelectedSeasonProperty = DependencyProperty.Register("SelectedSeason", typeof(string),
            typeof(ComboBrowserOld),
            new PropertyMetadata("", 
                new PropertyChangedCallback(SelectedSeason_PropertyChanged)));            

        public string SelectedSeason
        {
            get
            {
                return (string)GetValue(SelectedSeasonProperty);
            }
            set
            {
                SetValue(SelectedSeasonProperty, value);
            }
        }
        /// <summary>
        /// Skipped while _freezeUpdates is set, so ResetFieldSeasonAndLayerType can assign all
        /// three filters and refresh only once.
        /// </summary>
        private static void SelectedSeason_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (!((ComboBrowserOld)dobj)._freezeUpdates)
            {
                ((ComboBrowserOld)dobj).DeselectAllLayers(); //selected layers must be deselected, or they'll still act on the map!
                ((ComboBrowserOld)dobj).FillDropdowns();                
                ((ComboBrowserOld)dobj).ShowLayers();
            }
        }

        /// <summary>
        /// Layer names found for the current field and season, plus the all-layer-types entry.
        /// </summary>
        public static readonly DependencyProperty LayerTypesProperty = DependencyProperty.Register("LayerTypes", typeof(List<string>),
            typeof(ComboBrowserOld),
            new UIPropertyMetadata(new List<string>()));

        private static string _defaultLayerType = string.Empty;
        public string DefaultLayerType
        {
            get { return _defaultLayerType; }
            set { _defaultLayerType = value; }
        }

        
        public List<string> LayerTypes
        {
            get { return (List<string>)GetValue(LayerTypesProperty); }
            set { SetValue(LayerTypesProperty, value); }
        }

        /// <summary>
        /// Filters layers by LayerName; SelectedField_PropertyChanged may reset it to the wildcard.
        /// </summary>
        public static readonly DependencyProperty SelectedLayerTypeProperty = DependencyProperty.Register("SelectedLayerType", typeof(string),
            typeof(ComboBrowserOld),
            new PropertyMetadata("", 
                new PropertyChangedCallback(SelectedLayerType_PropertyChanged)));         
       
        public string SelectedLayerType
        {
            get
            {
                return (string)GetValue(SelectedLayerTypeProperty);
            }
            set
            {
                SetValue(SelectedLayerTypeProperty, value);
            }
        }
        private static void SelectedLayerType_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (!((ComboBrowserOld)dobj)._freezeUpdates)
            {
                ((ComboBrowserOld)dobj).DeselectAllLayers(); //selected layers must be deselected, or they'll still act on the map!
                ((ComboBrowserOld)dobj).FillDropdowns();
                ((ComboBrowserOld)dobj).ShowLayers();
            }
        }

        /// <summary>
        /// What the list box shows. ShowLayers replaces it with a new collection on every filter
        /// change, while layer deletion edits it in place.
        /// </summary>
        public static readonly DependencyProperty LayersProperty = DependencyProperty.Register("Layers", typeof(ObservableCollection<ILayerPreviewInfo>),
            typeof(ComboBrowserOld),
            new UIPropertyMetadata(new ObservableCollection<ILayerPreviewInfo>()));

        public ObservableCollection<ILayerPreviewInfo> Layers
        {
            get { return (ObservableCollection<ILayerPreviewInfo>)GetValue(LayersProperty); }
            set { SetValue(LayersProperty, value); }
        }

        /// <summary>
        /// Registered under the name SelectedLayer, though the CLR wrapper is SelectedLayers. The
        /// callback fires only when the list object is replaced, not on Add or Remove, so the
        /// checkbox handlers raise the selection event themselves.
        /// </summary>
        public static readonly DependencyProperty SelectedLayerProperty = DependencyProperty.Register("SelectedLayer", typeof(List<ILayerPreviewInfo>),
            typeof(ComboBrowserOld),
            new PropertyMetadata(new List<ILayerPreviewInfo>(), 
                new PropertyChangedCallback(SelectedLayer_PropertyChanged)));

        public List<ILayerPreviewInfo> SelectedLayers
        {
            get
            {
                return (List<ILayerPreviewInfo>)GetValue(SelectedLayerProperty);
            }
            set
            {
                SetValue(SelectedLayerProperty, value);
            }
        }
        private static void SelectedLayer_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {           
            ((ComboBrowserOld)dobj).RaiseSelectedLayerEvent();            
        }
        
        /// <summary>
        /// Exposed through FreezeUpdates; while true, the field, season and layer-type callbacks do
        /// nothing.
        /// </summary>
        private bool _freezeUpdates = false;
        public bool FreezeUpdates
        {
            get
            {
                return _freezeUpdates;
            }
            set
            {
                _freezeUpdates = value;
            }
        }

        /// <summary>
        /// When false, checking a layer unchecks every other selected layer in Layers.
        /// </summary>
        public static readonly DependencyProperty AllowMultiLayerSelectProperty = DependencyProperty.Register("AllowMultiLayerSelect",
            typeof(bool),
            typeof(ComboBrowserOld),
            new UIPropertyMetadata(false));

        public bool AllowMultiLayerSelect
        {
            get
            {
                return (bool)GetValue(AllowMultiLayerSelectProperty);
            }
            set
            {
                SetValue(AllowMultiLayerSelectProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Every layer found by the last farm scan that passed the regex filter; FillDropdowns and
        /// ShowLayers derive their lists from it. It is replaced with an empty list as soon as a
        /// scan starts.
        /// </summary>
        public List<ILayerPreviewInfo> AllLayers { get; set;}

        #region User interface events
        
        /// <summary>
        /// Rebuilds everything from the folders down, after clearing the current selection flags.
        /// </summary>
        public void RefreshAllLists()
        {
            DeselectAllLayers();
            // Lists growers under DefaultRootFolder, not RootFolder, while the farm lookup below
            // builds its path from RootFolder.
            FindAllGrowers(DefaultRootFolder);
            // If the grower selection changed, its callback has already listed the farms. When the
            // selection stayed the same no callback fired, so this call rescans the farm folder
            // explicitly.
            FindAllFarms(SelectedGrower); //selected grower gets set in FindAllGrowers
            // Starts a background scan when a farm is selected. The reset below then works on the
            // empty AllLayers set at scan start, and the scan's completion handler resets the
            // filters again.
            SetupFarm(SelectedFarm); //selected farm gets set in FindAllFarms
            ResetFieldSeasonAndLayerType();
        }

        /// <summary>
        /// Puts the three filters back to their default values and refreshes the dropdowns and the
        /// list once.
        /// </summary>
        public void ResetFieldSeasonAndLayerType()
        {
            _freezeUpdates = true; //freeze updates to prevent triggering events (to save cpu power)
            SelectedField = DefaultField;
            SelectedSeason = DefaultSeason;
            SelectedLayerType = DefaultLayerType;
            _freezeUpdates = false;
            // The callbacks were silenced for the assignments above, so the refresh has to be done
            // here explicitly.
            FillDropdowns();
            ShowLayers();
        }

        #endregion

        /// <summary>
        /// Case-insensitive pattern that a layer name must match somewhere to be kept during a
        /// scan; null or empty keeps every layer. It is read on the worker thread while scanning.
        /// </summary>
        public string DataLayerRegexPattern { get; set; }

        /// <summary>
        /// Ignores paths that do not exist. An existing path equal to the current RootFolder fires
        /// no callback and so causes no rescan.
        /// </summary>
        public void SetRootFolder(string rootFolder)
        {                     
            if (Directory.Exists(rootFolder))
            { 
                RootFolder = rootFolder;
            };
        }

        /// <summary>
        /// Lists the subfolders of path as growers, skipping any whose name starts with DDS_ in any
        /// letter case, then keeps, restores or picks the selected grower. A missing path leaves
        /// Growers and the selection unchanged, and an empty folder leaves the selection unchanged.
        /// </summary>
        private void FindAllGrowers(string path)
        {
            if (Directory.Exists(path))
            { 
                List<string> dirlist = new List<string>(Directory.GetDirectories(path));            
                List<string> newdirlist = new List<string>();
                foreach (string dir in dirlist)
                {
                    // Example: subfolders Alpha, dds_cache and Beta give Growers [Alpha, Beta], in
                    // the order Directory.GetDirectories returns them.
                    if (!Path.GetFileName(dir).StartsWith("DDS_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        newdirlist.Add(Path.GetFileName(dir));
                    }
                }
                Growers = newdirlist;
                if (Growers.Count > 0)
                {
                    // The current grower is kept when it still exists, so no callback fires and no
                    // farm rescan happens.
                    if (!Growers.Contains(SelectedGrower))
                    {
                        // Example: with Growers [Alpha, Beta], no current match and DefaultGrower
                        // Beta, Beta is selected and the default is cleared. With DefaultGrower
                        // Gamma, Alpha is selected and Gamma stays as the default.
                        if (DefaultGrower.Length > 0)
                        { //when this function is initially called, the default grower is set to the last-used value
                            if (Growers.Contains(DefaultGrower))
                            {
                                // This assignment fires SelectedGrower_PropertyChanged, which
                                // lists the farms for the new grower.
                                SelectedGrower = DefaultGrower;
                                DefaultGrower = string.Empty; //erase the default grower, so that the function won't try this again
                            }                            
                            else
                            {
                                SelectedGrower = Growers[0];
                            }
                        }
                        else
                        { //if it doesn't contain the selected grower, select the first one in the list
                            SelectedGrower = Growers[0]; // makes comboBox select the item in the .XAML code
                        }                        
                    }
                }
            }            
        }

        /// <summary>
        /// Uses the same selection rules as FindAllGrowers, but every subfolder counts as a farm,
        /// and a missing grower folder is reported in a message box.
        /// </summary>
        private void FindAllFarms(string grower)
        {            
            // Built from RootFolder even when the growers were listed from DefaultRootFolder.
            string dataFolder = Path.Combine(RootFolder, grower);
           
            if (Directory.Exists(dataFolder))
            {
                List<string> dirlist = new List<string>(Directory.GetDirectories(dataFolder));
                List<string> newdirlist = new List<string>();
                foreach (string dir in dirlist)
                {
                    newdirlist.Add(Path.GetFileName(dir));
                }
                Farms = newdirlist;
                if (Farms.Count > 0)
                {
                    if (!Farms.Contains(SelectedFarm))
                    {
                        if (DefaultFarm.Length > 0)
                        { //when this function is initially called, the default farm is set to the last-used value
                            if (Farms.Contains(DefaultFarm))
                            {
                                // Fires SelectedFarm_PropertyChanged, which deselects layers and
                                // starts the scan for this farm.
                                SelectedFarm = DefaultFarm;
                                DefaultFarm = string.Empty; //erase the default farm, so that the function won't try this again
                            }
                            else
                            {
                                SelectedFarm = Farms[0];
                            }
                        }
                        else
                        { //if it doesn't contain the selected farm, select the first one in the list
                            SelectedFarm = Farms[0]; // makes comboBox select the item in the .XAML code
                        }
                    }
                }
            }
            else
            {
                // Farms and SelectedFarm keep their previous values in this case.
                MessageBox.Show("There does not currently appear to be a data folder available for grower '" + grower + "' at the location '" + RootFolder + "'");
            }
        }

        /// <summary>
        /// Builds RootFolder, grower, farm and IMAGE into one path and hands its .DDS_MIF files to
        /// FindAllLayers. The guard checks SelectedFarm rather than the argument; in every call
        /// shown here the two are the same value.
        /// </summary>
        private void SetupFarm(string farm)
        {
            if (!string.IsNullOrEmpty(SelectedFarm))
            {
                string imageFolder = Path.Combine(RootFolder, SelectedGrower);
                imageFolder = Path.Combine(imageFolder, farm);
                imageFolder = Path.Combine(imageFolder, "IMAGE");
                List<string> mifFileList = new List<string>();
                // A missing IMAGE folder still goes on to FindAllLayers with an empty list, so the
                // previous farm's layers are cleared and the filters reset.
                if (Directory.Exists(imageFolder))
                {
                    mifFileList = new List<string>(Directory.GetFiles(imageFolder, "*.DDS_MIF"));
                }
                FindAllLayers(mifFileList);
            }
        }

        /// <summary>
        /// Scans each file on a BackgroundWorker and, on completion, replaces AllLayers and resets
        /// the filters. MaskGrid stays visible while the scan runs, and the progress bar and text
        /// report the file just read.
        /// </summary>
        private void FindAllLayers(List<string> mifFileList)
        {
            // Cleared first, so any refresh during the scan sees no layers.
            AllLayers = new List<ILayerPreviewInfo>();

            //setup worker to do the work
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;            
            MaskGrid.Visibility = System.Windows.Visibility.Visible;
            // Runs on the thread that started the worker, so it can touch the UI; this handler is
            // where AllLayers receives the scanned layers.
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                    // After an exception in DoWork, AllLayers stays empty, but the filters are
                    // still reset and the mask hidden, leaving an empty list instead of the
                    // overlay.
                    if (e.Error == null)
                    {
                        AllLayers = (List<ILayerPreviewInfo>)(e.Result);
                    }
                    ResetFieldSeasonAndLayerType();
                    MaskGrid.Visibility = Visibility.Collapsed;            
                }
            );
            worker.ProgressChanged += new ProgressChangedEventHandler(
                delegate(object sender, ProgressChangedEventArgs e)
                {
                    // status bar updated when progress changes ...
                    pbProgress.Value = e.ProgressPercentage;
                    textBlockProgressUpper.Text = "Scanning...";
                    // UserState carries the full path of the file just finished; only its file
                    // name is shown.
                    textBlockProgressLower.Text = Path.GetFileName(e.UserState.ToString());
                }
            );

            // Runs on a worker thread and touches no UI element; all of its inputs come through
            // e.Argument.
            worker.DoWork += new DoWorkEventHandler(
                delegate(object sender, DoWorkEventArgs e)
                {
                    // Argument order is set by RunWorkerAsync below: index 0 is the file list, 1
                    // the grower and 2 the farm.
                    List<string> fileList = (List<string>)((List<object>)e.Argument)[0];
                    string Grower = ((List<object>)e.Argument)[1].ToString();                    
                    string Farm = ((List<object>)e.Argument)[2].ToString();

                    List<ILayerPreviewInfo> tmpAllLayers = new List<ILayerPreviewInfo>();                    

                    int totalFiles = fileList.Count;
                    int currFile = 0;
                    foreach (string filename in fileList)
                    {                        
                        List<ILayerPreviewInfo> newMifLayers = LayerList.GetAllMifLayersFast(filename);
                        // Layers are tagged with the grower and farm captured when the scan
                        // started, not with whatever is selected when it finishes.
                        foreach (ILayerPreviewInfo newMifLayer in newMifLayers) //add the grower and farm info to the new layers
                        {
                            newMifLayer.GrowerName = Grower;                            
                            newMifLayer.FarmName= Farm;
                        }
                        
                        if ((DataLayerRegexPattern == null) || (DataLayerRegexPattern.Length == 0))
                        {
                            tmpAllLayers.AddRange(newMifLayers);
                        }
                        else
                        {                            
                            // A new Regex is built for each file. Match succeeds on a match
                            // anywhere in LayerName unless the pattern is anchored; for example,
                            // pattern yield keeps both Yield_2 and DryYield.
                            Regex sdf = new Regex(DataLayerRegexPattern, RegexOptions.IgnoreCase);
                            foreach (ILayerPreviewInfo newMifLayer in newMifLayers)
                            {                                
                                if (sdf.Match(newMifLayer.LayerName).Success)
                                {
                                    tmpAllLayers.Add(newMifLayer);
                                }                                
                            }                            
                        }                        

                        currFile++;
                        // Integer percentage: with 3 files it reports 33, 66 and then 100. With no
                        // files the loop body never runs, so a zero count is never used as a
                        // divisor.
                        worker.ReportProgress(Convert.ToInt32(100 * currFile / totalFiles), filename);
                    }                    

                    // Read back as e.Result in the completion handler.
                    e.Result = tmpAllLayers;                                        
                }
            );            
            // Grower and farm are read here on the UI thread, before the worker starts.
            worker.RunWorkerAsync(new List<object> { mifFileList, SelectedGrower, SelectedFarm });  // this kicks off the processing for the worker, no more code after this statement               
        }

        /// <summary>
        /// Clears IsSelected on each layer currently in Layers. Layers in AllLayers that are
        /// filtered out, and the SelectedLayers list itself, are not touched here.
        /// </summary>
        private void DeselectAllLayers()
        {
            if (Layers.Count > 0)
            {
                foreach (ILayerPreviewInfo layer in Layers)
                {
                    layer.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Copies the AllLayers entries that pass all three filters into a new collection and
        /// assigns it to Layers.
        /// </summary>
        private void ShowLayers()
        {
            ObservableCollection<ILayerPreviewInfo> selectedLayers = new ObservableCollection<ILayerPreviewInfo>();
            foreach (ILayerPreviewInfo layer in AllLayers)
            {
                if ((layer.FieldName == SelectedField) || (SelectedField == _allFieldsString))
                {
                    // A layer whose own SeasonName is the all-seasons string passes every season
                    // filter.
                    if ((layer.SeasonName == SelectedSeason) || (layer.SeasonName == _allSeasonsString) || (SelectedSeason == _allSeasonsString))
                    {
                        // The layer type is compared with LayerName, the same value FillDropdowns
                        // lists as types.
                        if ((layer.LayerName == SelectedLayerType) || (SelectedLayerType == _allLayerTypesString))
                        {
                            selectedLayers.Add(layer);
                        }
                    }
                }
            }

            Layers = selectedLayers;
            if (Layers.Count > 0)
            { //try to make the first item in the list visible
                listBoxLayers.ScrollIntoView(Layers[0]);
            }
        }

        /// <summary>
        /// Rebuilds the three dropdown lists from AllLayers. Fields and seasons list every distinct
        /// value, while layer types list only the names of layers matching the current field and
        /// season. Unlike ShowLayers, this method does not treat a layer whose season name is the
        /// all-seasons string as matching every season.
        /// </summary>
        private void FillDropdowns()
        {                        
            List<string> fieldNames = new List<string>();
            List<string> seasonNames = new List<string>();
            List<string> layerTypeNames = new List<string>();
            foreach (ILayerPreviewInfo layer in AllLayers)
            {
                if (!fieldNames.Contains(layer.FieldName))
                {
                    fieldNames.Add(layer.FieldName);
                }
                if (!seasonNames.Contains(layer.SeasonName))
                {
                    seasonNames.Add(layer.SeasonName);
                }                
                if ((SelectedField == layer.FieldName) || (SelectedField == _allFieldsString))
                {
                    if ((SelectedSeason == layer.SeasonName) || (SelectedSeason == _allSeasonsString))
                    {
                        if (!layerTypeNames.Contains(layer.LayerName))
                        {
                            layerTypeNames.Add(layer.LayerName);
                        }
                    }
                }
            }            
            // Sorted before the wildcard is inserted, so the wildcard lands first. Example: fields
            // B and A give [All fields, A, B]. If a layer's own field name were the wildcard
            // string, it would keep its sorted place and no second copy would be added.
            fieldNames.Sort();
            seasonNames.Sort();
            layerTypeNames.Sort();                       

            if (!fieldNames.Contains(_allFieldsString))
            {
                fieldNames.Insert(0, _allFieldsString);
            }
            // Assigning a new list object through the dependency property notifies bindings, which
            // editing the old list in place would not do.
            Fields = fieldNames;            

            if (!seasonNames.Contains(_allSeasonsString))
            {
                seasonNames.Insert(0, _allSeasonsString);
            }
            Seasons = seasonNames;

            if (!layerTypeNames.Contains(_allLayerTypesString))
            {
                layerTypeNames.Insert(0, _allLayerTypesString);
            }
            LayerTypes = layerTypeNames;
        }                     

        /// <summary>
        /// Called by the SelectedLayers property callback.
        /// </summary>
        private void RaiseSelectedLayerEvent()
        {
            RaiseSelectedLayerEvent(SelectedLayers);
        }

        /// <summary>
        /// Passes on the list it is given; with SelectedLayers that is the live list, so handlers
        /// see its later changes.
        /// </summary>
        private void RaiseSelectedLayerEvent(List<ILayerPreviewInfo> mifLayers)
        {
            // if someone is listening ... raise the event
            if (LayerSelectedEvent != null)
            {
                LayerSelectedEvent(this, mifLayers);
            }
        }
        /// <summary>
        /// Raised when a layer is unchecked or deleted.
        /// </summary>
        private void RaiseUnselectedLayerEvent(ILayerPreviewInfo mifLayer)
        {            
            if (LayerUnselectedEvent != null)
            {
                LayerUnselectedEvent(this, mifLayer);
            }
        }

        /// <summary>
        /// Selects the list-box row under the clicked panel; TryFindParent walks up to the
        /// enclosing ListBoxItem, whose DataContext is the layer.
        /// </summary>
        private void stackPanelSelection_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = UIHelper.TryFindParent<ListBoxItem>((StackPanel)sender);
            listBoxLayers.SelectedItem = (ILayerPreviewInfo)listBoxItem.DataContext;
        }

        private void gridSelection_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = UIHelper.TryFindParent<ListBoxItem>((Grid)sender);
            listBoxLayers.SelectedItem = (ILayerPreviewInfo)listBoxItem.DataContext;
        }

        /// <summary>
        /// After a Yes, deletes either the whole file or one channel of it, shifts the indices of
        /// later layers in the same file, and drops the layer from the selection, the map and both
        /// lists.
        /// </summary>
        private void buttonDeleteLayer_Click(object sender, RoutedEventArgs e)
        {
            // get the datacontext of the listboxitem            
            ListBoxItem listBoxItem = UIHelper.TryFindParent<ListBoxItem>((Button)sender);
            ILayerPreviewInfo curLayer = (ILayerPreviewInfo)listBoxItem.DataContext;
            // ask the user if they want to delete the file
            if (MessageBox.Show("Do you really want to erase the data layer " + curLayer.LayerName + " from your local hard drive?", "Caution, you're erasing data permanently!", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            { 
                // delete the file
                if (File.Exists(curLayer.Filename))
                {
                    // Removing from the list in place does not fire the SelectedLayers property
                    // callback; the map learns of the removal through RaiseUnselectedLayerEvent
                    // below.
                    if (SelectedLayers.Contains(curLayer))
                    {
                        SelectedLayers.Remove(curLayer); //remove from the list of selected layers
                    }                    
                    
                    // The header's channel count decides between deleting the whole file and
                    // deleting one channel.
                    RecordHolders.ZentaTra.MainHeaderInfoRecord mainHdr = SelectiveRead.ReadMainHeaderInfoRecord(curLayer.Filename);
                    if (mainHdr.NumberOfChannels == 1)
                    {  //if the file only holds one layer, then remove the whole file                       
                        File.Delete(curLayer.Filename);
                    }
                    else
                    { //in a multilayer file, just remove the current layer (channel)
                        ChannelDelete.Delete(curLayer.Filename, curLayer.LayerIndex);
                        //now decrement the layernumber of all subsequent layers for the same file, because we removed one from the file                        
                        foreach (ILayerPreviewInfo layer in AllLayers)
                        {
                            // Example: a file holds layers at indexes 0, 1 and 2; deleting index 1
                            // turns the old index 2 into 1, while 0 stays. Only layers held in
                            // AllLayers are adjusted.
                            if ((layer.Filename == curLayer.Filename) && (layer.LayerIndex > curLayer.LayerIndex))
                            {
                                layer.LayerIndex = layer.LayerIndex - 1; //decrement the layer's position number
                            }
                        }
                    }

                                                            
                    // Raised before the layer is removed from the lists.
                    RaiseUnselectedLayerEvent(curLayer); //remove it from the map if it's still there
                    //remove the layer from the observable collection
                    Layers.Remove(curLayer);
                    AllLayers.Remove(curLayer);

                }
                else //jic the layer doesn't exist anymore
                {
                    MessageBox.Show("That's odd. It appears that the file " + curLayer.Filename + " has already been erased...");
                }              
            }
        }

        #region ListBox Layer Checkbox events

        /// <summary>
        /// Drops the layer from SelectedLayers if it is present, and always raises
        /// LayerUnselectedEvent for it, even when it was not in the list.
        /// </summary>
        private void checkBoxLayer_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chkbox = (CheckBox)sender;
            ListBoxItem listBoxItem = UIHelper.TryFindParent<ListBoxItem>(chkbox);
            ILayerPreviewInfo layer = (ILayerPreviewInfo)listBoxItem.DataContext;
            if (SelectedLayers.Contains(layer)) //remove it from the selected layers if it's in there
            {
                SelectedLayers.Remove(layer);
            }

            //let the map know to remove the layer      
            RaiseUnselectedLayerEvent(layer);
        }

        /// <summary>
        /// Adds the checked layer to SelectedLayers and raises LayerSelectedEvent with the whole
        /// list. In single-select mode, the other layers in Layers are unchecked first.
        /// </summary>
        private void checkBoxLayer_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chkbox = (CheckBox)sender;
            ListBoxItem listBoxItem = UIHelper.TryFindParent<ListBoxItem>(chkbox);
            ILayerPreviewInfo layer = (ILayerPreviewInfo)listBoxItem.DataContext;
            
            if (!AllowMultiLayerSelect) //only one can be selected, so deselect the others
            {
                //deselect all the rest of the layers
                foreach (ILayerPreviewInfo checkedLayer in Layers)
                {
                    // Reference comparison; only layers in the current filtered Layers are
                    // cleared, not hidden ones in AllLayers.
                    if ((checkedLayer.IsSelected) && (layer != checkedLayer)) //if it's selected and it's not the one this event refers to then deselect it
                    { //deselect it
                        checkedLayer.IsSelected = false;
                    }                
                }

            }

            // A layer already in the list raises no event, so checking it again does not notify
            // twice.
            if (!SelectedLayers.Contains(layer))
            { // add it to the selection list
                SelectedLayers.Add(layer);

                //let the map know to show the layer              
                RaiseSelectedLayerEvent(SelectedLayers);
            }
        }

        #endregion
    }
}
