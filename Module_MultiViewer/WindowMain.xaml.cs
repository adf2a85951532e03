/*
 * Lets the user pick raster layers (.TORDARA) and vector layers (.PCTV) in a layer browser, loads
 * them, draws them on a map control and reports statistics and a histogram for the raster under
 * the mouse. Browser selection events go through AddDataLayer or AddVectorLayer, which fill the
 * SelectedRasterStores and SelectedVectorLayers dictionaries and push each layer to the mapper
 * under the same key. Mouse moves pick a CurrentRasterStore, and its change callback calls
 * UpdateRasterInfo to refresh the statistics tab and the histogram. Several rasters that share one
 * layer name can be drawn with shared statistics and saved as one TORDARA file, and all vector
 * placemarks can be merged into one PCTV file. Settings are filled from command-line arguments in
 * the constructor, applied to the browser on Loaded, and reused for saving and printing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Markup;

using MapLib;

using ControlCommon;
using ControlTordaraLayerBrowser;

using CommonLib.HelperCode;
using CommonLib.HelperCode.IO;

using ClientLib;

using Mapper;
using Mapper.HelperCode;
using MapperToolbar;

using CommonWindows;
using CommonWindows.HelperCode;

using System.Collections.ObjectModel;
using System.Text;

using TalveTor.HelperCode;
using VelroRa.HelperCode;
using VelroRa.HelperCode.FileComponents;
using TordaraDdsMifConversions;

using SharpKml.Dom;
using Shapes;

using Point = System.Windows.Point;
using Path = System.IO.Path;

namespace Module_MultiViewer
{
    public partial class WindowMain : Window
    {
        /// <summary>
        /// Handlers are attached after InitializeComponent because mapper and layerBrowser only
        /// exist once the XAML is loaded. Both selection dictionaries are created before any
        /// browser event can arrive. Each missing command-line argument becomes an empty string
        /// rather than null, so the Length checks in WindowMain_Loaded can read it directly.
        /// </summary>
        public WindowMain()
        {
            InitializeComponent();
            this.Loaded += WindowMain_Loaded;

            this.Closing += WindowMain_Closing;
            this.mapper.OnMouseMoveEvent += mapper_OnMouseMoveEvent;
            this.mapper.OnMouseLeaveEvent += mapper_OnMouseLeaveEvent;

            this.layerBrowser.LayerSelectedEvent += layerBrowser_LayerSelectedEvent;
            this.layerBrowser.LayerUnselectedEvent += layerBrowser_LayerUnselectedEvent;
            this.layerBrowser.SelectedLayerTypeChangedEvent += layerBrowser_SelectedLayerTypeChangedEvent;

            this.SelectedRasterStores = new Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>>();
            this.SelectedVectorLayers = new Dictionary<string, KeyValuePair<PctvLayerPreviewInfo, List<Placemark>>>();

            // Settings is replaced here by the server settings object, and the next four lines
            // overwrite fields on that same object.
            this.Settings = ServerSettings.GetServerSettings();

            this.Settings.VADataPath = ComandLineArgs.ValueOfArg("datapath") == null ? string.Empty : ComandLineArgs.ValueOfArg("datapath");
            this.Settings.LastGrower = ComandLineArgs.ValueOfArg("lastgrower") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastgrower");
            this.Settings.LastFarm = ComandLineArgs.ValueOfArg("lastfarm") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastfarm");
            this.Settings.LastField = ComandLineArgs.ValueOfArg("lastfield") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastfield");
        }

        #region Properties

        /// <summary>
        /// Settings is a dependency property so that XAML bindings can reach it once
        /// WindowMain_Loaded sets DataContext to the window.
        /// </summary>
        public GlobalProperties Settings
        {
            get { return (GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(GlobalProperties), typeof(WindowMain));

        /// <summary>
        /// -1 marks "no zone yet". AddDataLayer sets it from the loaded raster, and UnselectLayer
        /// resets it. The backing field is also passed by ref into PctvRead in AddVectorLayer, so
        /// those calls can change it without going through the setter.
        /// </summary>
        private int _utmZone = -1;
        public int UtmZone
        {
            get { return this._utmZone; }
            set { this._utmZone = value; }
        }

        public GradedColorScale CurrentColorScaler
        {
            get;
            set;
        }

        /// <summary>
        /// Keyed by RasterName, which AddDataLayer sets to Filename + "_" + LayerIndex. For
        /// example, layer 2 of "b.tordara" gets the key "b.tordara_2". The same string is used as
        /// the mapper's raster layer name, which is why SetLocationView can index this dictionary
        /// with a map layer's LayerName.
        /// </summary>
        public Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> SelectedRasterStores
        {
            get;
            set;
        }

        /// <summary>
        /// Keyed by a new GUID string per loaded vector layer; that GUID is also the mapper's
        /// interactive layer id, which RemoveVectorLayer uses to delete it.
        /// </summary>
        public Dictionary<string, KeyValuePair<PctvLayerPreviewInfo, List<Placemark>>> SelectedVectorLayers
        {
            get;
            set;
        }

        /// <summary>
        /// ShowRasterInfo and ShowJointRasterInfo assign a whole new collection rather than editing
        /// this one, so bindings see a property change each time.
        /// </summary>
        public ObservableCollection<MapStat> MapInfo
        {
            get { return (ObservableCollection<MapStat>)GetValue(MapInfoProperty); }
            set { SetValue(MapInfoProperty, value); }
        }

        public static readonly DependencyProperty MapInfoProperty =
            DependencyProperty.Register("MapInfo", typeof(ObservableCollection<MapStat>), typeof(WindowMain), new UIPropertyMetadata(new ObservableCollection<MapStat>()));

        /// <summary>
        /// Set from SetLocationView. WPF calls OnRasterStoreChanged only when the value actually
        /// changes, so setting the same store again on every mouse move does not rebuild the info
        /// panel.
        /// </summary>
        public RasterStore CurrentRasterStore
        {
            get { return (RasterStore)GetValue(CurrentRasterStoreProperty); }
            set { SetValue(CurrentRasterStoreProperty, value); }
        }
        public static void OnRasterStoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine("OnRasterStoreChanged");
            (d as WindowMain).UpdateRasterInfo();
        }

        /// <summary>
        /// The change callback is how moving onto a different raster refreshes the statistics and
        /// histogram, through UpdateRasterInfo.
        /// </summary>
        public static readonly DependencyProperty CurrentRasterStoreProperty =
            DependencyProperty.Register("CurrentRasterStore", typeof(RasterStore),
            typeof(WindowMain), new FrameworkPropertyMetadata(null, OnRasterStoreChanged));

        /// <summary>
        /// Built by buttonJoinDataLayers_Click and cleared by UnselectLayer once at most one raster
        /// remains. UpdateRasterInfo and SaveJoinedDataLayers read it.
        /// </summary>
        public JointLayerInfo JointDataLayers
        {
            get;
            set;
        }

        /// <summary>
        /// Builds VADataPath\grower\farm\TordaRaMAGE from the browser's current selection and
        /// creates the folder on every read. For example, data path D:\VA, grower G1 and farm F1
        /// give D:\VA\G1\F1\TordaRaMAGE.
        /// </summary>
        public string DataLayerSavingFolder
        {
            get
            {
                string folder = Path.Combine(this.Settings.VADataPath, this.layerBrowser.SelectedGrower);
                folder = Path.Combine(folder, this.layerBrowser.SelectedFarm);
                folder = Path.Combine(folder, "TordaRaMAGE");
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                return folder;
            }
        }

        /// <summary>
        /// Same layout as DataLayerSavingFolder, but ends in the PCTvECTOR subfolder, which is the
        /// start folder for saving merged vector layers.
        /// </summary>
        public string VectorLayerSavingFolder
        {
            get
            {
                string folder = Path.Combine(this.Settings.VADataPath, this.layerBrowser.SelectedGrower);
                folder = Path.Combine(folder, this.layerBrowser.SelectedFarm);
                folder = Path.Combine(folder, "PCTvECTOR");
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                return folder;
            }
        }

        /// <summary>
        /// Resolves the templates relative to the parent of the executable's folder. An empty
        /// string is the "not found" signal, and the message box appears on every read that fails,
        /// so PrintCommandHandler checks it before building a page.
        /// </summary>
        public string PrintTemplatesFolder
        {
            get
            {
                string folder = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "VA Resources\\Resources\\PrintTemplates");
                if (Directory.Exists(folder)) return folder;

                MessageBox.Show("There is a problem with your print templates. You may need to download the latest VA Resources module...");
                return string.Empty;
            }
        }

        #endregion

        #region LayerLists

        /// <summary>
        /// Recomputed by DecideWhetherDataLayersCanBeJoined after every raster selection change or
        /// browser type change.
        /// </summary>
        public bool AllowDataLayersToBeJoined
        {
            get { return (bool)GetValue(AllowDataLayersToBeJoinedProperty); }
            set { SetValue(AllowDataLayersToBeJoinedProperty, value); }
        }

        public static readonly DependencyProperty AllowDataLayersToBeJoinedProperty =
            DependencyProperty.Register("AllowDataLayersToBeJoined", typeof(bool), typeof(WindowMain), new UIPropertyMetadata(false));

        /// <summary>
        /// Set to true only by a successful join, and reset to false whenever a new raster is
        /// added. UpdateRasterInfo shows joint statistics only when this is true and
        /// JointDataLayers is not null.
        /// </summary>
        public bool DataLayersAreJoined
        {
            get { return (bool)GetValue(DataLayersAreJoinedProperty); }
            set { SetValue(DataLayersAreJoinedProperty, value); }
        }

        public static readonly DependencyProperty DataLayersAreJoinedProperty =
            DependencyProperty.Register("DataLayersAreJoined", typeof(bool), typeof(WindowMain), new UIPropertyMetadata(false));


        /// <summary>
        /// Recomputed by DecideWhetherVectorLayersCanBeJoined after each vector selection change.
        /// </summary>
        public bool AllowVectorLayersToBeJoined
        {
            get { return (bool)GetValue(AllowVectorLayersToBeJoinedProperty); }
            set { SetValue(AllowVectorLayersToBeJoinedProperty, value); }
        }

        public static readonly DependencyProperty AllowVectorLayersToBeJoinedProperty =
            DependencyProperty.Register("AllowVectorLayersToBeJoined", typeof(bool), typeof(WindowMain), new UIPropertyMetadata(false));

        /// <summary>
        /// Reset to false each time a vector layer is added in layerBrowser_LayerSelectedEvent.
        /// </summary>
        public bool VectorLayersAreJoined
        {
            get { return (bool)GetValue(VectorLayersAreJoinedProperty); }
            set { SetValue(VectorLayersAreJoinedProperty, value); }
        }

        public static readonly DependencyProperty VectorLayersAreJoinedProperty =
            DependencyProperty.Register("VectorLayersAreJoined", typeof(bool), typeof(WindowMain), new UIPropertyMetadata(false));

        #endregion

        #region MapperProperties

        /// <summary>
        /// When true, SetLocationView shows the raw map coordinates; otherwise it converts them to
        /// latitude/longitude using the zone of the first map raster.
        /// </summary>
        public bool ShowCoordsAsUtm
        {
            get { return (bool)GetValue(ShowCoordsAsUtmProperty); }
            set { SetValue(ShowCoordsAsUtmProperty, value); }
        }

        public static readonly DependencyProperty ShowCoordsAsUtmProperty =
            DependencyProperty.Register("ShowCoordsAsUtm", typeof(bool), typeof(WindowMain), new UIPropertyMetadata(false));

        #endregion

        #region CursorLocationInformation

        /// <summary>
        /// Either map coordinates or converted lat/long, depending on ShowCoordsAsUtm; written only
        /// by SetLocationView.
        /// </summary>
        public Point CursorLocation
        {
            get { return (Point)GetValue(CursorLocationProperty); }
            set { SetValue(CursorLocationProperty, value); }
        }

        public static readonly DependencyProperty CursorLocationProperty =
            DependencyProperty.Register("CursorLocation", typeof(Point), typeof(WindowMain), new UIPropertyMetadata(new Point(0, 0)));

        /// <summary>
        /// The display value of CurrentRasterStore at the cursor, or an empty string when no raster
        /// gives one.
        /// </summary>
        public string CursorValue
        {
            get { return (string)GetValue(CursorValueProperty); }
            set { SetValue(CursorValueProperty, value); }
        }

        public static readonly DependencyProperty CursorValueProperty =
            DependencyProperty.Register("CursorValue", typeof(string), typeof(WindowMain), new UIPropertyMetadata(string.Empty));

        #endregion

        #region Event handlers

        /// <summary>
        /// The last grower, farm and field are handed to the browser as defaults before its
        /// RootFolder is set. Pointing DataContext at the window makes the XAML bindings resolve
        /// against this window's dependency properties.
        /// </summary>
        private void WindowMain_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Settings.LastGrower.Length != 0) this.layerBrowser.DefaultGrower = this.Settings.LastGrower;
            if (this.Settings.LastFarm.Length != 0) this.layerBrowser.DefaultFarm = this.Settings.LastFarm;
            if (this.Settings.LastField.Length != 0) this.layerBrowser.DefaultField = this.Settings.LastField;

            this.layerBrowser.RootFolder = this.Settings.VADataPath;

            this.DataContext = this;
        }

        /// <summary>
        /// Shutting down the application here also closes windows opened without a modal owner,
        /// such as the report window from PrintCommandHandler.
        /// </summary>
        private void WindowMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Each preview is routed by its upper-cased extension, so ".tordara" and ".TORDARA" are
        /// treated alike; other extensions are ignored. Afterwards the browser's grower, farm and
        /// field are stored in Settings and, when the server pipe answers "Living!", sent to the
        /// server as well.
        /// </summary>
        private void layerBrowser_LayerSelectedEvent(object sender, List<ILayerPreviewInfo> layerPreviews)
        {
            if (layerPreviews == null) return;

            foreach (ILayerPreviewInfo layerPreview in layerPreviews)
            {
                string extension = Path.GetExtension(layerPreview.Filename).ToUpperInvariant();
                if (extension == ".TORDARA")
                {
                    bool alreadySelected = false;
                    // Reference comparison on the preview object: re-selecting the same preview
                    // does not reload the raster, and its joined state is left as it was.
                    foreach (KeyValuePair<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> keyVal in this.SelectedRasterStores)
                    {
                        if (keyVal.Value.Key == layerPreview)
                        {
                            alreadySelected = true;
                            break;
                        }
                    }

                    if (!alreadySelected)
                    {
                        AddDataLayer(layerPreview);
                        this.DataLayersAreJoined = false;
                    }

                    // Joinability is re-evaluated even when nothing new was added, because the
                    // browser's type filter may have changed.
                    DecideWhetherDataLayersCanBeJoined();
                }
                else if (extension == ".PCTV")
                {
                    PctvLayerPreviewInfo vectorPreview = layerPreview as PctvLayerPreviewInfo;
                    // A preview that is already loaded is unselected first, so selecting it again
                    // reloads its placemarks. The break is required because UnselectLayer removes
                    // from the dictionary being enumerated, and continuing the foreach would throw
                    // InvalidOperationException.
                    foreach (KeyValuePair<string, KeyValuePair<PctvLayerPreviewInfo, List<Placemark>>> keyVal in this.SelectedVectorLayers)
                    {
                        // The object casts force a reference comparison between the stored preview
                        // and this one.
                        if ((object)keyVal.Value.Key == (object)vectorPreview)
                        {
                            UnselectLayer(layerPreview);
                            break;
                        }
                    }

                    AddVectorLayer(vectorPreview);
                    this.VectorLayersAreJoined = false;
                    DecideWhetherVectorLayersCanBeJoined();
                }
            }

            if (ServerPipe.CheckServerPipe() == "Living!")
            {
                ServerPipe.SetLastGrower(this.layerBrowser.SelectedGrower);
                ServerPipe.SetLastFarm(this.layerBrowser.SelectedFarm);
                ServerPipe.SetLastField(this.layerBrowser.SelectedField);
            }

            this.Settings.LastGrower = this.layerBrowser.SelectedGrower;
            this.Settings.LastFarm = this.layerBrowser.SelectedFarm;
            this.Settings.LastField = this.layerBrowser.SelectedField;
        }

        private void layerBrowser_LayerUnselectedEvent(object sender, ILayerPreviewInfo layerPreviewInfo)
        {
            UnselectLayer(layerPreviewInfo);
        }

        /// <summary>
        /// Only raster joinability depends on the layer-name check tied to the "all types" filter,
        /// so only that decision is refreshed here.
        /// </summary>
        private void layerBrowser_SelectedLayerTypeChangedEvent(object sender, EventArgs e)
        {
            DecideWhetherDataLayersCanBeJoined();
        }

        /// <summary>
        /// With no rasters loaded, the cursor readout is hidden, since there is no value to show;
        /// vector-only maps get no readout. Otherwise the real-world location is passed on.
        /// </summary>
        private void mapper_OnMouseMoveEvent(object sender, MapControl.OnMouseMoveEventArgs e)
        {
            if (this.SelectedRasterStores == null || this.SelectedRasterStores.Count == 0)
            {
                this.stackPanelMapperCursor.Visibility = Visibility.Collapsed;
                return;
            }

            SetLocationView(e.location_Real);
        }

        /// <summary>
        /// The readout panel sits over the map, so the map raises MouseLeave when the pointer moves
        /// onto it. The IsMouseOver check keeps the panel visible in that case.
        /// </summary>
        private void mapper_OnMouseLeaveEvent(object sender, MouseEventArgs e)
        {
            if (!this.stackPanelMapperCursor.IsMouseOver)
            {
                this.stackPanelMapperCursor.Visibility = Visibility.Collapsed;
                if (this.mapper.ShowCrosshairs) DeleteAllCrosshairs();
            }
        }

        /// <summary>
        /// Tools that are not listed fall through and do nothing. Crosshairs toggles the mapper
        /// flag. Rotate adds 90 degrees to the current rotation through UnitConversions.AngleAdd
        /// each click.
        /// </summary>
        private void mappertoolbar_ToolClickedEvent(object sender, ToolClickEventArgs e)
        {
            switch (e.Tool)
            {
                case ToolTypes.Pointer:
                    this.mapper.TypeOfCursor = MappingCursorType.Pointer;
                    break;
                case ToolTypes.Pan:
                    this.mapper.TypeOfCursor = MappingCursorType.Pan;
                    break;
                case ToolTypes.Zoom:
                    this.mapper.TypeOfCursor = MappingCursorType.Zoom;
                    break;
                case ToolTypes.FullExtent:
                    this.mapper.ZoomToFullExtent();
                    break;
                case ToolTypes.Crosshairs:
                    this.mapper.ShowCrosshairs = !this.mapper.ShowCrosshairs;
                    break;
                case ToolTypes.SnapShot:
                    this.mapper.SaveGeoreferencedSnapShot("Captured View");
                    break;
                case ToolTypes.ExportKmz:
                    this.mapper.ExportKmz();
                    break;
                case ToolTypes.LayerWindow:
                    this.mapper.ToggleLayerWindow();
                    break;
                case ToolTypes.Measure:
                    this.mapper.TypeOfCursor = MappingCursorType.Measure;
                    break;
                case ToolTypes.Rotate:
                    this.mapper.MapRotation = UnitConversions.AngleAdd(this.mapper.MapRotation, 90d);
                    break;
            }
        }

        /// <summary>
        /// A null JointLayerInfo leaves the map and the joined flag as they were. On success every
        /// layer is removed and each selected raster is redrawn with the joint statistics, so
        /// continuous colour ramps share one value range. UpdateRasterInfo then switches the panel
        /// to the joint figures.
        /// </summary>
        private void buttonJoinDataLayers_Click(object sender, RoutedEventArgs e)
        {
            bool joined = false;
            if (this.SelectedRasterStores.Count > 1)
            {
                JointLayerInfo jointLayerInfo = RasterMorphs.CreateJointLayerInfo(this.SelectedRasterStores);
                if (jointLayerInfo == null) return;

                this.JointDataLayers = jointLayerInfo;
                this.mapper.DeleteAllLayers();
                foreach (KeyValuePair<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> keyVal in this.SelectedRasterStores)
                {
                    AddRasterToMap(keyVal.Value.Value, jointLayerInfo.Stats);
                }
                joined = true;
            }
            else
            {
                MessageBox.Show("Not much point in joining layers when you only have one selected???");
            }

            this.DataLayersAreJoined = joined;
            UpdateRasterInfo();
        }

        private void buttonSaveJoinedDataLayer_Click(object sender, RoutedEventArgs e)
        {
            SaveJoinedDataLayers();
        }

        private void buttonSaveVectorLayer_Click(object sender, RoutedEventArgs e)
        {
            SaveJoinedVectorLayers();
        }

        /// <summary>
        /// Smoothing runs in a modal dialog on CurrentRasterStore. Its cancel and complete events
        /// redraw either the original store or the dialog's LocalRasterStore.
        /// </summary>
        private void buttonSmoothGrid_Click(object sender, RoutedEventArgs e)
        {
            WindowSmooth window = new WindowSmooth(this.CurrentRasterStore);
            window.Owner = this;
            window.SmoothCancelledEvent += window_SmoothCancelledEvent;
            window.SmoothCompleteEvent += window_SmoothCompleteEvent;
            window.ShowDialog();
        }

        private void window_SmoothCancelledEvent(object sender, EventArgs e)
        {
            AddRasterToMap(this.CurrentRasterStore);
            ShowRasterInfo(this.CurrentRasterStore);
            CreateRasterHistogram(this.CurrentRasterStore);
        }

        /// <summary>
        /// ShowRasterInfo and CreateRasterHistogram look up LocalRasterStore.RasterName in
        /// SelectedRasterStores. The smoothed store must therefore carry a name that is already
        /// selected, or the lookup throws KeyNotFoundException.
        /// </summary>
        private void window_SmoothCompleteEvent(object sender, EventArgs e)
        {
            WindowSmooth window = sender as WindowSmooth;
            AddRasterToMap(window.LocalRasterStore);
            ShowRasterInfo(window.LocalRasterStore);
            CreateRasterHistogram(window.LocalRasterStore);
        }

        /// <summary>
        /// This and the following mouse handlers re-raise the panel's routed events on the mapper.
        /// Panning, zooming and clicking then keep working while the pointer is over the readout
        /// panel.
        /// </summary>
        private void stackPanelMapperCursor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseEnter(object sender, MouseEventArgs e)
        {
            this.mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseLeave(object sender, MouseEventArgs e)
        {
            this.mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseMove(object sender, MouseEventArgs e)
        {
            this.mapper.RaiseEvent(e);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Re-checks ShowCrosshairs so it can also be called when crosshairs are off; the readout
        /// panel is hidden in either case.
        /// </summary>
        private void DeleteAllCrosshairs()
        {
            if (this.mapper.ShowCrosshairs)
            {
                this.mapper.DeleteCrosshairsLayer();
            }

            this.stackPanelMapperCursor.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Picks the raster under the cursor, updates CursorValue and CursorLocation, and shows the
        /// readout panel. Every map raster layer name must be a key in SelectedRasterStores, or the
        /// dictionary lookups throw KeyNotFoundException.
        /// </summary>
        public void SetLocationView(Point location)
        {
            if (this.SelectedRasterStores != null && this.SelectedRasterStores.Count > 0)
            {
                this.stackPanelMapperCursor.Visibility = Visibility.Visible;

                //check which rasterstore to use...
                string rasterDisplayValue = string.Empty;
                // Walks the mapper's raster list from the end backwards, so a later entry wins
                // where envelopes overlap. The first raster whose inclusive envelope contains the
                // point and whose display value is non-empty becomes CurrentRasterStore.
                for (int index = mapper.ListOfRasterLayers.Count - 1; index >= 0; index--)
                {
                    if (location.X >= mapper.ListOfRasterLayers[index].Envelope.X &&
                        location.X <= mapper.ListOfRasterLayers[index].Envelope.X + mapper.ListOfRasterLayers[index].Envelope.Width)
                    {
                        if (location.Y >= mapper.ListOfRasterLayers[index].Envelope.Y &&
                            location.Y <= mapper.ListOfRasterLayers[index].Envelope.Y + mapper.ListOfRasterLayers[index].Envelope.Height)
                        {
                            KeyValuePair<ILayerPreviewInfo, RasterStore> selectedLayerPreviewInfo = SelectedRasterStores[this.mapper.ListOfRasterLayers[index].LayerName];

                            rasterDisplayValue = MapLib.RasterMorphs.GetRasterDisplayValue(selectedLayerPreviewInfo.Value, location);
                            if (rasterDisplayValue.Length > 0)
                            {
                                this.CurrentRasterStore = this.SelectedRasterStores[this.mapper.ListOfRasterLayers[index].LayerName].Value;
                                break;
                            }
                        }
                    }
                }

                // If no raster matched, CurrentRasterStore keeps the store from an earlier move.
                // CursorValue is then read from that store, which usually returns an empty string
                // outside its data.
                if (this.CurrentRasterStore != null)
                {
                    this.CursorValue = MapLib.RasterMorphs.GetRasterDisplayValue(this.CurrentRasterStore, location);
                }
                else
                {
                    this.CursorValue = rasterDisplayValue;
                }

                // For lat/long, the zone passed in is the int UTMZone joined to the UTMNS string
                // of the first map raster layer. For example, zone 55 and "S" give "55S", whatever
                // raster is under the cursor.
                if (this.ShowCoordsAsUtm)
                {
                    this.CursorLocation = location;
                }
                else
                {
                    //convert to latLong...
                    this.CursorLocation = CommonLib.HelperCode.CoordsConvert.ConvertUtmToLl(location, this.SelectedRasterStores[this.mapper.ListOfRasterLayers[0].LayerName].Value.UTMZone + this.SelectedRasterStores[this.mapper.ListOfRasterLayers[0].LayerName].Value.UTMNS);
                }
            }
            else
            {
                this.stackPanelMapperCursor.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Dispatches on extension in the same way as the selection handler. Each branch returns
        /// right after removing an entry, because the dictionary it is enumerating has just
        /// changed. An unknown preview does nothing.
        /// </summary>
        private void UnselectLayer(ILayerPreviewInfo layerPreviewInfo)
        {
            string extension = Path.GetExtension(layerPreviewInfo.Filename).ToUpperInvariant();
            if (extension == ".TORDARA")
            {
                foreach (KeyValuePair<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> keyVal in this.SelectedRasterStores)
                {
                    if (keyVal.Value.Key == layerPreviewInfo)
                    {
                        RemoveDataLayer(layerPreviewInfo);
                        // Clearing JointDataLayers is enough to stop joint statistics being shown,
                        // because UpdateRasterInfo needs both DataLayersAreJoined and a non-null
                        // JointDataLayers.
                        if (this.SelectedRasterStores.Count <= 1) this.JointDataLayers = null;

                        DecideWhetherDataLayersCanBeJoined();
                        return;
                    }
                }
            }
            else if (extension == ".PCTV")
            {
                foreach (KeyValuePair<string, KeyValuePair<PctvLayerPreviewInfo, List<Placemark>>> keyVal in this.SelectedVectorLayers)
                {
                    if ((object)keyVal.Value.Key == (object)layerPreviewInfo)
                    {
                        RemoveVectorLayer(keyVal.Key);
                        if (this.SelectedRasterStores.Count <= 1) this.UtmZone = -1;

                        DecideWhetherVectorLayersCanBeJoined();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Joining needs at least two rasters. When the browser shows all data types, every
        /// selected raster must also share one LayerName. For example, "Yield" and "Yield" pass,
        /// but "Yield" and "EC" do not. With a single type filter chosen, the name check is
        /// skipped.
        /// </summary>
        private void DecideWhetherDataLayersCanBeJoined()
        {
            if (this.SelectedRasterStores.Count > 1)
            {
                if (this.layerBrowser.SelectedDataLayerType == this.layerBrowser.AllDataLayerTypesString)
                {
                    List<string> selectedLayersNames = new List<string>();
                    foreach (KeyValuePair<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> keyVal in this.SelectedRasterStores)
                    {
                        if (!selectedLayersNames.Contains(keyVal.Value.Key.LayerName)) selectedLayersNames.Add(keyVal.Value.Key.LayerName);
                        if (selectedLayersNames.Count > 1)
                        {
                            this.AllowDataLayersToBeJoined = false;
                            return;
                        }
                    }
                }

                this.AllowDataLayersToBeJoined = true;
            }
            else
            {
                this.AllowDataLayersToBeJoined = false;
            }
        }

        /// <summary>
        /// Vector layers can be joined when at least two are loaded and the browser is filtered to
        /// one vector type, not the "all types" entry.
        /// </summary>
        private void DecideWhetherVectorLayersCanBeJoined()
        {
            this.AllowVectorLayersToBeJoined = this.SelectedVectorLayers.Count > 1 &&
                this.layerBrowser.SelectedVectorLayerType != this.layerBrowser.AllVectorLayerTypesString;
        }

        /// <summary>
        /// Returns the distinct LayerName values in dictionary enumeration order, or an empty list
        /// when nothing is selected. SaveJoinedDataLayers indexes element 0, so it needs at least
        /// one raster.
        /// </summary>
        private List<string> GetSelectedDataTypes()
        {
            List<string> dataTypes = new List<string>();
            if (this.SelectedRasterStores.Count > 0)
            {
                foreach (KeyValuePair<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> keyVal in this.SelectedRasterStores)
                {
                    if (!dataTypes.Contains(keyVal.Value.Key.LayerName)) dataTypes.Add(keyVal.Value.Key.LayerName);
                }
            }

            return dataTypes;
        }

        /// <summary>
        /// Distinct season names of the selected rasters. SaveJoinedDataLayers turns more than one
        /// into "Multi seasons".
        /// </summary>
        private List<string> GetSelectedSeasonNames()
        {
            List<string> seasons = new List<string>();
            if (this.SelectedRasterStores.Count > 0)
            {
                foreach (KeyValuePair<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> keyVal in this.SelectedRasterStores)
                {
                    if (!seasons.Contains(keyVal.Value.Key.SeasonName)) seasons.Add(keyVal.Value.Key.SeasonName);
                }
            }

            return seasons;
        }

        /// <summary>
        /// Distinct field names of the selected rasters. SaveJoinedDataLayers turns more than one
        /// into "Multi fields".
        /// </summary>
        private List<string> GetSelectedFieldNames()
        {
            List<string> fields = new List<string>();
            if (this.SelectedRasterStores.Count > 0)
            {
                foreach (KeyValuePair<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> keyVal in this.SelectedRasterStores)
                {
                    if (!fields.Contains(keyVal.Value.Key.FieldName)) fields.Add(keyVal.Value.Key.FieldName);
                }
            }

            return fields;
        }

        /// <summary>
        /// The window is disabled with a wait cursor while the raster loads, and both are restored
        /// on the failure path as well as the success path.
        /// </summary>
        private void AddDataLayer(ILayerPreviewInfo layerPreviewInfo)
        {
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;

            string errorMessage;
            RasterStore rasterStore = DualReadWrite.GetRasterStore(layerPreviewInfo, out errorMessage);
            if (rasterStore == null)
            {
                MessageBox.Show(errorMessage);
                this.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
                return;
            }
            // RasterName is overwritten with the dictionary key formula, so RemoveDataLayer can
            // rebuild the same key from the preview alone. Dictionary.Add throws if that key
            // already exists; the caller's reference check is what keeps a preview from being
            // added twice.
            rasterStore.RasterName = layerPreviewInfo.Filename + "_" + layerPreviewInfo.LayerIndex.ToString();
            this.UtmZone = rasterStore.UTMZone;

            this.SelectedRasterStores.Add(rasterStore.RasterName, new KeyValuePair<ILayerPreviewInfo, RasterStore>(layerPreviewInfo, rasterStore));
            AddRasterToMap(rasterStore);
            this.mapper.ZoomToFullExtent();

            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Rebuilds the key the same way AddDataLayer did; the indexer throws if the raster is not
        /// selected, and UnselectLayer checks this first. Removing the last raster hides the
        /// histogram and the info tab. Otherwise the map re-zooms to what remains.
        /// </summary>
        private void RemoveDataLayer(ILayerPreviewInfo layerPreviewInfo)
        {
            string rasterName = layerPreviewInfo.Filename + "_" + layerPreviewInfo.LayerIndex.ToString();
            RemoveRasterFromMap(this.SelectedRasterStores[rasterName].Value);
            this.SelectedRasterStores.Remove(rasterName);

            if (this.SelectedRasterStores.Count == 0)
            {
                this.mapHistoChart.DataLegendBins = null;
                this.mapHistoChart.Visibility = Visibility.Collapsed;
                this.tabControlLayerInfo.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.mapper.ZoomToFullExtent();
            }
        }

        /// <summary>
        /// When placemarks are null, nothing is added and all interactive vector layers on the map
        /// are cleared, not just this one. The mapper's zone is reset to -1 as well if no raster is
        /// current.
        /// </summary>
        private void AddVectorLayer(PctvLayerPreviewInfo layerPreviewInfo)
        {
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;

            List<Placemark> placemarks = PctvRead.GetPlacemarks(layerPreviewInfo.Filename, layerPreviewInfo.GrowerName, layerPreviewInfo.FarmName, layerPreviewInfo.FieldName, layerPreviewInfo.SeasonName, layerPreviewInfo.LayerName);
            if (placemarks == null)
            {
                if (this.CurrentRasterStore == null) this.mapper.UTMZone = -1;

                Console.WriteLine("mapper.DeleteInteractiveVectorLayer");
                this.mapper.DeleteAllInteractiveVectorLayers();
            }
            else
            {
                // The GUID is both the dictionary key and the mapper layer id, so repeated loads
                // of one file never collide.
                string vectorLayerId = Guid.NewGuid().ToString();
                this.SelectedVectorLayers.Add(vectorLayerId, new KeyValuePair<PctvLayerPreviewInfo, List<Placemark>>(layerPreviewInfo, placemarks));

                // Only the first vector layer on an empty map sets the projection, from the centre
                // of its placemarks. A centre with negative Y, for example -33.9, gives hemisphere
                // "S".
                if (this.mapper.UTMZone == -1)
                {
                    Point centerPoint = PctvRead.GetCenterPointFromPlacemarks(placemarks);
                    this.mapper.UTMZone = CoordsConvert.GetUtmZone(centerPoint);
                    this.mapper.UTMNS = centerPoint.Y < 0d ? "S" : "N";
                }

                // Placemarks are grouped by the full runtime type name of their geometry, for
                // example "SharpKml.Dom.Polygon", so each group can go to the matching mapper
                // call.
                Dictionary<string, List<Placemark>> placemarksByGeometry = new Dictionary<string, List<Placemark>>();
                foreach (Placemark placemark in placemarks)
                {
                    string geometryType = placemark.Geometry.GetType().ToString();
                    if (!placemarksByGeometry.ContainsKey(geometryType)) placemarksByGeometry.Add(geometryType, new List<Placemark>());
                    placemarksByGeometry[geometryType].Add(placemark);
                }

                // shapeIndex is passed by ref so the PctvRead calls can advance it per shape, and
                // it is bumped once more after each geometry group. _utmZone is passed by ref so
                // those calls can read or set the window's zone.
                int shapeIndex = 0;
                foreach (string geometryType in placemarksByGeometry.Keys)
                {
                    switch (geometryType)
                    {
                        case "SharpKml.Dom.Polygon":
                            List<ShapePolyLineWithHoles> polygons = PctvRead.CreatePolygonShapes(placemarksByGeometry[geometryType], false, ref this._utmZone, ref shapeIndex);
                            this.mapper.SetInteractivePolygons(vectorLayerId, polygons);
                            break;
                        case "SharpKml.Dom.Point":
                            List<ShapeCircle> points = PctvRead.CreatePoints(placemarksByGeometry[geometryType], layerPreviewInfo.SelectedAttribute, layerPreviewInfo.ShowLabels, ref this._utmZone, ref shapeIndex);
                            this.mapper.SetInteractiveShapes(vectorLayerId, new List<IShape>(points));
                            break;
                        default:
                            MessageBox.Show("The type '" + geometryType + "' has not yet been implemented...");
                            break;
                    }

                    shapeIndex++;
                }

                this.mapper.ZoomToFullExtent();
            }

            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Removes the map layer first, using the GUID key, and then the dictionary entry. The
        /// histogram and info tab are hidden only when no rasters are selected; otherwise the map
        /// re-zooms.
        /// </summary>
        private void RemoveVectorLayer(string vectorLayerId)
        {
            RemoveVectorFromMap(vectorLayerId);
            this.SelectedVectorLayers.Remove(vectorLayerId);

            if (this.SelectedRasterStores.Count == 0)
            {
                this.mapHistoChart.DataLegendBins = null;
                this.mapHistoChart.Visibility = Visibility.Collapsed;
                this.tabControlLayerInfo.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.mapper.ZoomToFullExtent();
            }
        }

        /// <summary>
        /// The mapper's UTM zone and hemisphere are overwritten by each raster drawn, so the last
        /// one drawn decides them. Valid discrete colour tables give a thematic bitmap; otherwise a
        /// continuous ramp from the raster's own range is used.
        /// </summary>
        public void AddRasterToMap(RasterStore rasterStore)
        {
            this.mapper.UTMNS = rasterStore.UTMNS;
            this.mapper.UTMZone = rasterStore.UTMZone;

            if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore))
            {
                this.mapper.AddRasterData(rasterStore.RasterName, rasterStore.Envelope, BitmapHelpers.CreateBitmapUsingThematicColors(rasterStore));
            }
            else
            {
                this.mapper.AddRasterData(rasterStore.RasterName, rasterStore.Envelope, BitmapHelpers.CreateBitmapUsingContinuousColors(rasterStore));
            }
        }

        /// <summary>
        /// Same as the single-argument overload, except the continuous ramp uses the supplied
        /// shared statistics. The thematic path ignores dataStatistics.
        /// </summary>
        public void AddRasterToMap(RasterStore rasterStore, DataStatistics dataStatistics)
        {
            this.mapper.UTMNS = rasterStore.UTMNS;
            this.mapper.UTMZone = rasterStore.UTMZone;

            if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore))
            {
                this.mapper.AddRasterData(rasterStore.RasterName, rasterStore.Envelope, BitmapHelpers.CreateBitmapUsingThematicColors(rasterStore));
            }
            else
            {
                this.mapper.AddRasterData(rasterStore.RasterName, rasterStore.Envelope, BitmapHelpers.CreateBitmapUsingContinuousColors(rasterStore, dataStatistics));
            }
        }

        /// <summary>
        /// The name must match the one passed to AddRasterData, which is the RasterName set in
        /// AddDataLayer.
        /// </summary>
        public void RemoveRasterFromMap(RasterStore rasterStore)
        {
            this.mapper.DeleteRasterLayer(rasterStore.RasterName);
        }

        public void RemoveVectorFromMap(string layerName)
        {
            this.mapper.DeleteInteractiveVectorLayer(layerName);
        }

        /// <summary>
        /// Needs rasterStore.RasterName to be a key in SelectedRasterStores for the layer, field
        /// and season rows. Area is Count × CellWidth × CellHeight in square metres before
        /// conversion. For example, 400 cells of 10 × 10 give 40,000. Total is Mean × converted
        /// area, so a mean of 2.5 over an area of 4 gives 10. CV is scaled by 100, so 0.1234 shows
        /// as "12.34%".
        /// </summary>
        private void ShowRasterInfo(RasterStore rasterStore)
        {
            if (rasterStore == null) return;

            ILayerPreviewInfo layerPreview = this.SelectedRasterStores[rasterStore.RasterName].Key;
            ObservableCollection<MapStat> stats = new ObservableCollection<MapStat>();
            stats.Add(new MapStat("Layer name", layerPreview.LayerName));
            stats.Add(new MapStat("Field name", layerPreview.FieldName));
            stats.Add(new MapStat("Season", layerPreview.SeasonName));
            stats.Add(new MapStat("Min", Math.Round(rasterStore.ZStatistics.Minimum, 2).ToString()));
            stats.Add(new MapStat("Mean", Math.Round(rasterStore.ZStatistics.Mean, 2).ToString()));
            stats.Add(new MapStat("Max", Math.Round(rasterStore.ZStatistics.Maximum, 2).ToString()));
            stats.Add(new MapStat("SD", Math.Round(rasterStore.ZStatistics.StandardDeviation, 2).ToString()));
            stats.Add(new MapStat("CV", (100d * rasterStore.ZStatistics.CoefficientOfVariance).ToString("F2") + "%"));

            double areaSquareMeters = rasterStore.ZStatistics.Count * rasterStore.CellWidth * rasterStore.CellHeight;
            double area = Units.SquareMeters2ChosenAreaUnits(areaSquareMeters);
            stats.Add(new MapStat("Total", Math.Round(rasterStore.ZStatistics.Mean * area, 2).ToString()));
            stats.Add(new MapStat("Area", Math.Round(area, 2).ToString() + " " + Units.CurrentAreaUnitAbbreviation()));

            this.MapInfo = stats;
        }

        /// <summary>
        /// Same figures as ShowRasterInfo, but taken from the joint statistics. Area is Count ×
        /// PixelArea, and there are no layer, field or season rows because several rasters are
        /// combined.
        /// </summary>
        private void ShowJointRasterInfo()
        {
            ObservableCollection<MapStat> stats = new ObservableCollection<MapStat>();
            stats.Add(new MapStat("Min", Math.Round(this.JointDataLayers.Stats.Minimum, 2).ToString()));
            stats.Add(new MapStat("Mean", Math.Round(this.JointDataLayers.Stats.Mean, 2).ToString()));
            stats.Add(new MapStat("Max", Math.Round(this.JointDataLayers.Stats.Maximum, 2).ToString()));
            stats.Add(new MapStat("SD", Math.Round(this.JointDataLayers.Stats.StandardDeviation, 2).ToString()));
            stats.Add(new MapStat("CV", (100d * this.JointDataLayers.Stats.CoefficientOfVariance).ToString("F2") + "%"));

            double areaSquareMeters = this.JointDataLayers.Stats.Count * this.JointDataLayers.PixelArea;
            double area = Units.SquareMeters2ChosenAreaUnits(areaSquareMeters);
            stats.Add(new MapStat("Total", Math.Round(this.JointDataLayers.Stats.Mean * area, 2).ToString()));
            stats.Add(new MapStat("Area", Math.Round(area, 2).ToString() + " " + Units.CurrentAreaUnitAbbreviation()));

            this.MapInfo = stats;
        }

        /// <summary>
        /// The axis title lookup throws if the store is not selected. RGB rasters have no
        /// histogram, so the chart is hidden. Indexed data uses its index. Valid discrete tables
        /// get one bin per entry, capped at 100: 250 entries give 100 bins and 12 give 12. Anything
        /// else gets 45 continuous bins.
        /// </summary>
        private void CreateRasterHistogram(RasterStore rasterStore)
        {
            this.mapHistoChart.XAxisTitle = this.SelectedRasterStores[rasterStore.RasterName].Key.LayerName;

            if (rasterStore.RasterDataType == RasterDataTypes.Rgb)
            {
                this.mapHistoChart.DataLegendBins = null;
                this.mapHistoChart.Visibility = Visibility.Collapsed;
                return;
            }

            if (rasterStore.DataIndex != null && rasterStore.DataIndex.Count > 0)
            {
                this.mapHistoChart.DataLegendBins = MakeHistogramBins.MakeIndexedBins(rasterStore);
            }
            else if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore))
            {
                int binCount = rasterStore.ColorTableList.Count > 100 ? 100 : rasterStore.ColorTableList.Count;
                this.mapHistoChart.DataLegendBins = MakeHistogramBins.MakeBins(rasterStore, binCount, true);
            }
            else
            {
                this.mapHistoChart.DataLegendBins = MakeHistogramBins.MakeBins(rasterStore, 45, false);
            }

            // MapInfoGrid's height is read before the chart is made visible, and the map is
            // re-zoomed only when that grid had no height yet.
            bool mapInfoShown = this.MapInfoGrid.ActualHeight > 0d;
            if (this.mapHistoChart.Visibility == Visibility.Collapsed)
            {
                this.mapHistoChart.Visibility = Visibility.Visible;
                if (!mapInfoShown) this.mapper.ZoomToFullExtent();
            }
        }

        /// <summary>
        /// Runs from the CurrentRasterStore change callback and after joining. The info tab is made
        /// visible before any early return.
        /// </summary>
        private void UpdateRasterInfo()
        {
            this.tabControlLayerInfo.Visibility = Visibility.Visible;

            if (this.DataLayersAreJoined && this.JointDataLayers != null)
            {
                // Joint figures win when no raster is current or the current one is part of the
                // join. The comments tab is hidden because it belongs to a single raster.
                if (this.CurrentRasterStore == null || this.JointDataLayers.LayerKeys.Contains(this.CurrentRasterStore.RasterName))
                {
                    ShowJointRasterInfo();
                    this.tabItemComments.Visibility = Visibility.Collapsed;
                    this.mapHistoChart.DataLegendBins = this.JointDataLayers.DataLegendBins;
                    this.mapHistoChart.Visibility = Visibility.Visible;
                    return;
                }
            }

            // RemoveDataLayer does not clear CurrentRasterStore, so this guard skips a store that
            // is no longer selected.
            if (this.CurrentRasterStore == null || !this.SelectedRasterStores.ContainsKey(this.CurrentRasterStore.RasterName)) return;

            ShowRasterInfo(this.CurrentRasterStore);
            this.tabControlLayerInfo.SelectedIndex = 0;

            string comments = this.CurrentRasterStore.Comments.Trim();
            this.tabItemComments.Visibility = comments.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
            this.textBoxComments.Text = comments;

            CreateRasterHistogram(this.CurrentRasterStore);
        }

        /// <summary>
        /// Suggests "field - type - season" as the name. For example, one field "North", type
        /// "Yield" and two distinct seasons give "North - Yield - Multi seasons". Needs at least
        /// one selected raster because of the [0] index.
        /// </summary>
        private void SaveJoinedDataLayers()
        {
            string dataType = GetSelectedDataTypes()[0];

            List<string> seasons = GetSelectedSeasonNames();
            string selectedSeason = DateTime.Now.Year.ToString();
            if (seasons.Count > 0) selectedSeason = seasons.Count == 1 ? seasons[0] : "Multi seasons";

            List<string> fields = GetSelectedFieldNames();
            string selectedField = fields.Count == 1 ? fields[0] : "Multi fields";

            string filename = selectedField + " - " + dataType + " - " + selectedSeason;

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "TORDARA files (*.tordara)|*.tordara";
            dialog.RestoreDirectory = true;
            dialog.InitialDirectory = this.DataLayerSavingFolder;
            dialog.FileName = filename;

            if (dialog.ShowDialog() != true) return;

            filename = dialog.FileName;
            // If the chosen name lacks the data type (case-insensitive), the browser's selected
            // type is appended. For example, "Field1.tordara" with type "Yield" becomes "Field1
            // Yield.tordara". Any other extension is then replaced, so "x.txt" becomes
            // "x.tordara".
            if (!Path.GetFileNameWithoutExtension(filename).ToUpperInvariant().Contains(dataType.ToUpperInvariant()))
            {
                filename = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + " " + this.layerBrowser.SelectedDataLayerType + Path.GetExtension(filename));
            }
            if (Path.GetExtension(filename).ToLowerInvariant() != ".tordara") filename = Path.ChangeExtension(filename, ".tordara");

            // When the selected rasters have more than one resolution, the helper returns a
            // replacement dictionary. It is assigned back to SelectedRasterStores, which the map
            // lookups and later joins then use.
            if (RasterMorphs.CountResolutions(this.SelectedRasterStores, this.JointDataLayers) > 1)
            {
                this.SelectedRasterStores = WindowSynchronizeRasterStoreResolutionsHelper.SynchronizeRasterStoresResolution(this.SelectedRasterStores, this.JointDataLayers, this);
            }

            RasterStore joinedRasterStore = RasterMorphs.JoinRasterStores(this.SelectedRasterStores, this.JointDataLayers);
            // A null join result saves nothing and shows no message. On success the browser is
            // refreshed and pre-selects the new file, channel 0.
            if (joinedRasterStore != null)
            {
                SaveJoinedDataLayers(filename, selectedField, selectedSeason, joinedRasterStore);
                this.layerBrowser.RefreshList();
                this.layerBrowser.SetPostSearchSelectedDataLayerType(this.layerBrowser.SelectedDataLayerType);
                this.layerBrowser.SetPostSearchSelectedDataFilenameAndChannel(filename, 0);
            }
        }

        /// <summary>
        /// Writes a one-layer TORDARA file tagged "Joined Fields" and marked Derived, with zip
        /// compression. Grower and farm come from Settings, which every browser selection updates.
        /// </summary>
        private void SaveJoinedDataLayers(string filename, string selectedField, string selectedSeason, RasterStore rasterStore)
        {
            TordaraSeason season = RasterStoreToTordara.TordaraGetSeason(selectedSeason);

            List<string> layerTags = new List<string>();
            layerTags.Add("Joined Fields");
            TordaraLayerInfo layerInfo = RasterStoreToTordara.GetTordaraLayerInfoFromRasterStore(rasterStore, rasterStore.RasterName, layerTags, "", DataDerivativeTypes.Derived, season, null, "", 0);

            List<TordaraLayerInfo> layerInfos = new List<TordaraLayerInfo>(1);
            layerInfos.Add(layerInfo);
            List<RasterStore> rasterStores = new List<RasterStore>();
            rasterStores.Add(rasterStore);

            RasterStoreToTordara.Create(filename, this.Settings.LastGrower, this.Settings.LastFarm, selectedField, "", "Created using VA Gateway MultiViewer", null, "", layerInfos, rasterStores, TordaraCompressionMethods.Zip);
            MessageBox.Show("Layer saved!");
        }

        /// <summary>
        /// Concatenates every loaded vector layer's placemarks in dictionary enumeration order and
        /// stops when there are none. A dialog asks for field, season and layer name, and
        /// cancelling it ends without saving.
        /// </summary>
        private void SaveJoinedVectorLayers()
        {
            List<Placemark> placemarks = new List<Placemark>();
            foreach (KeyValuePair<PctvLayerPreviewInfo, List<Placemark>> vectorLayer in this.SelectedVectorLayers.Values)
            {
                placemarks.AddRange(vectorLayer.Value);
            }

            if (placemarks.Count == 0) return;

            WindowFieldAndSeasonDialog fieldAndSeasonDialog = new WindowFieldAndSeasonDialog("Multi-fields", DateTime.Now.Year.ToString(), this.layerBrowser.SelectedVectorLayerType);
            fieldAndSeasonDialog.Owner = this;
            fieldAndSeasonDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            fieldAndSeasonDialog.ShowDialog();
            if (fieldAndSeasonDialog.IsCancelled) return;

            // The field name is passed through MakeValidFileName; the layer name is appended as
            // given.
            string filename = FileIoHelpers.MakeValidFileName(fieldAndSeasonDialog.Fieldname) + " " + fieldAndSeasonDialog.LayerName;

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "PCTV files (*.pctv)|*.pctv";
            dialog.RestoreDirectory = true;
            dialog.InitialDirectory = this.VectorLayerSavingFolder;
            dialog.FileName = filename;

            if (dialog.ShowDialog() != true) return;

            filename = dialog.FileName;
            // Same name rules as the raster save: the layer name is appended when missing, and the
            // extension is forced to ".pctv".
            if (!Path.GetFileNameWithoutExtension(filename).ToUpperInvariant().Contains(fieldAndSeasonDialog.LayerName.ToUpperInvariant()))
            {
                filename = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + " " + fieldAndSeasonDialog.LayerName + Path.GetExtension(filename));
            }
            if (Path.GetExtension(filename).ToLowerInvariant() != ".pctv") filename = Path.ChangeExtension(filename, ".pctv");

            // The browser is refreshed after export and told to pre-select the new file under its
            // layer type.
            PctvWrite.ExportPlacemarks(filename, placemarks, this.Settings.LastGrower, this.Settings.LastFarm, fieldAndSeasonDialog.Fieldname, fieldAndSeasonDialog.Season, fieldAndSeasonDialog.LayerName, "pctv");
            this.layerBrowser.RefreshList();
            this.layerBrowser.SetPostSearchSelectedVectorLayerType(fieldAndSeasonDialog.LayerName);
            this.layerBrowser.SetPostSearchSelectedVectorFilename(filename);
        }
        #endregion

        #region Menu handlers
        /// <summary>
        /// Close raises Closing, whose handler shuts down the whole application.
        /// </summary>
        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Printing

        /// <summary>
        /// An empty template folder means the getter has already shown its message, so nothing is
        /// built. The report opens non-modal and maximized.
        /// </summary>
        private void PrintCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.PrintTemplatesFolder.Length == 0) return;
            FixedDocument document = GetFixedDocument();
            WindowReport reportWindow = new WindowReport(document);
            reportWindow.WindowState = WindowState.Maximized;
            reportWindow.Show();
        }

        /// <summary>
        /// Printing is enabled only while at least one raster is selected; vector-only maps cannot
        /// be printed.
        /// </summary>
        private void PrintCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedRasterStores != null && this.SelectedRasterStores.Count > 0;
        }

        /// <summary>
        /// Page sizes are in WPF units of 1/96 inch. For Letter, 8.5 × 96 = 816 and 11 × 96 = 1056;
        /// the A4 values work out to about 210 × 297 mm. A PageType with no case keeps the default
        /// page size.
        /// </summary>
        private FixedDocument GetFixedDocument()
        {
            FixedDocument document = new FixedDocument();
            switch (this.Settings.PageType)
            {
                case PageTypes.A4:
                    document.DocumentPaginator.PageSize = new System.Windows.Size(793.6992, 1122.5184);
                    break;
                case PageTypes.Letter:
                    document.DocumentPaginator.PageSize = new System.Windows.Size(816d, 1056d);
                    break;
            }

            // A FixedPage is attached to its PageContent through IAddChild.AddChild.
            PageContent pageContent = new PageContent();
            document.Pages.Add(pageContent);
            ((IAddChild)pageContent).AddChild(GetFixedPage());

            return document;
        }

        /// <summary>
        /// The dimensions repeat those set in GetFixedDocument, so the two switches must stay in
        /// step. Margins are 50 units on each side.
        /// </summary>
        private FixedPage GetFixedPage()
        {
            PageData pageData = new PageData();
            switch (this.Settings.PageType)
            {
                case PageTypes.A4:
                    pageData.PageHeight = 1122.5184;
                    pageData.PageWidth = 793.6992;
                    break;
                case PageTypes.Letter:
                    pageData.PageHeight = 1056d;
                    pageData.PageWidth = 816d;
                    break;
            }

            pageData.PageMarginLeft = 50d;
            pageData.PageMarginRight = 50d;
            pageData.PageMarginTop = 50d;
            pageData.PageMarginBottom = 50d;
            pageData.Grower = this.Settings.LastGrower;
            pageData.Farm = this.Settings.LastFarm;
            pageData.Field = "Multi field";
            pageData.PageTitle = string.Empty;
            pageData.PageNumber = 1;
            pageData.CustomLogoPath = this.Settings.CustomLogoPath;
            pageData.CustomFooterPath = this.Settings.CustomFooterPath;

            StringBuilder reportText = new StringBuilder();
            reportText.AppendLine("Multi field/layer report");

            // Zooms to full extent before taking the snapshot so the printed map shows every
            // layer. The user's current view is changed as a side effect.
            this.mapper.ZoomToFullExtent();
            BitmapSource snapShot = this.mapper.SnapShot;
            pageData.BodyContent = new ctrlContent(snapShot, this.mapHistoChart.DataLegendBins, this.MapInfo, false);

            // The template is the selected template name plus ".xaml" inside PrintTemplatesFolder.
            string templatePath = Path.Combine(this.PrintTemplatesFolder, this.Settings.SelectedPageTemplate + ".xaml");
            string templateFolder = Path.GetDirectoryName(templatePath);

            FixedPage page;
            using (FileStream stream = File.OpenRead(templatePath))
            {
                ParserContext parserContext = new ParserContext();
                // The trailing backslash makes the base URI a folder, so relative resource paths
                // inside the template resolve against the template's folder instead of its parent.
                parserContext.BaseUri = new Uri(templateFolder + "\\");
                // The cast throws InvalidCastException if the template's root element is not a
                // FixedPage.
                page = (FixedPage)XamlReader.Load(stream, parserContext);
            }

            // Template bindings read grower, farm, margins and body content from pageData through
            // this DataContext.
            page.DataContext = pageData;
            return page;
        }
        #endregion
    }
}
