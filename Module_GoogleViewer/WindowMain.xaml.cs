/*
 * Hosts an embedded Google Earth plugin in a WPF window and overlays layers that the user picks in
 * a layer browser. The constructor empties the temporary kml folder, starts a local server rooted
 * there and loads settings, with command-line values overriding them. Loaded checks for internet
 * access, creates the plugin host and subscribes to its events, and PluginReady then enables the
 * window and syncs the menu checks. Selecting a .TORDARA layer renders its raster to a PNG plus
 * KML and stats files in that folder, then shows it under the id "ddd", with the image fetched
 * back from the local server; .PCTV layers are shown as KML under "fff". Plugin mouse events feed
 * the cursor coordinate and value display, and closing the window clears the folder, stops the
 * server and shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO;
using MapLib;
using System.Windows.Forms.Integration;
using CommonLib;
using CommonLib.HelperCode;
using ClientLib;
using TordaraDdsMifConversions;
using VelroRa.HelperCode;
using System.Xml.Serialization;
using VelroRa.HelperCode.FileComponents;
using System.Xml.Linq;
using TalveTor.HelperCode;
using System.Net.NetworkInformation;
using System.Net;
using Module_GoogleViewer.HelperCode;


namespace Module_GoogleViewer
{
    public partial class WindowMain : Window, INotifyPropertyChanged
    {
        
        #region Fields...

        /// <summary>
        /// Shared converter whose UTMZone is reset from the current raster on every cursor update
        /// before it is used.
        /// </summary>
        CoordinateConversion cCon = new CoordinateConversion();

        /// <summary>
        /// Routed commands for the navigation and view menus; each one is matched by a Handler and
        /// CanExecute pair further down that forwards to the plugin.
        /// </summary>
        public static RoutedUICommand ShowNavAutoCommand =
            new RoutedUICommand("ShowNavAutoCommand", "ShowNavAutoCommand", typeof(WindowMain));

        public static RoutedUICommand ShowNavAlwaysCommand =
            new RoutedUICommand("ShowNavAlwaysCommand", "ShowNavAlwaysCommand", typeof(WindowMain));

        public static RoutedUICommand ShowNavNeverCommand =
            new RoutedUICommand("ShowNavNeverCommand", "ShowNavNeverCommand", typeof(WindowMain));

        public static RoutedUICommand ShowStatusBarCommand =
            new RoutedUICommand("ShowStatusBarCommand", "ShowStatusBarCommand", typeof(WindowMain));

        /// <summary>
        /// Ctrl+L is the keyboard gesture for toggling the grid.
        /// </summary>
        public static RoutedUICommand ShowGridCommand =
            new RoutedUICommand("ShowGridCommand", "ShowGridCommand", typeof(WindowMain),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.L, ModifierKeys.Control, "Ctrl+L") }));

        /// <summary>
        /// Ctrl+M is the keyboard gesture for toggling the overview map.
        /// </summary>
        public static RoutedUICommand ShowOverviewMapCommand =
            new RoutedUICommand("ShowOverviewMapCommand", "ShowOverviewMapCommand", typeof(WindowMain),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.M, ModifierKeys.Control, "Ctrl+M") }));

        public static RoutedUICommand ShowScaleLegendCommand =
            new RoutedUICommand("ShowScaleLegendCommand", "ShowScaleLegendCommand", typeof(WindowMain));

        public static RoutedUICommand ShowAtmosphereCommand =
            new RoutedUICommand("ShowAtmosphereCommand", "ShowAtmosphereCommand", typeof(WindowMain));

        public static RoutedUICommand ShowRoadsCommand =
            new RoutedUICommand("ShowRoadsCommand", "ShowRoadsCommand", typeof(WindowMain));

        public static RoutedUICommand ShowBordersCommand =
            new RoutedUICommand("ShowBordersCommand", "ShowBordersCommand", typeof(WindowMain));
        

      
        #endregion

        /// <summary>
        /// Created in WindowMain_Loaded, so it stays null until then and also stays null if the
        /// connectivity check fails; only the opacity handler checks for null before using it.
        /// </summary>
        public Controls.GePluginWindow webBrowser;
        /// <summary>
        /// Local server that serves the generated PNGs; its root is KmlPath and its Port is written
        /// into each overlay's KML href.
        /// </summary>
        internal Controls.Server server = new Controls.Server();

        #region DependencyProperties

        /// <summary>
        /// Gets or sets the currently selected TORDARA layer info
        /// </summary>
        public MapLib.ILayerPreviewInfo CurrentDataLayerPreviewInfo
        {
            // Set when a .TORDARA layer is selected; the save-comments button reads its Filename
            // and LayerIndex, and unselecting compares against it.
            get { return (MapLib.ILayerPreviewInfo)GetValue(CurrentDataLayerProperty); }
            set { SetValue(CurrentDataLayerProperty, value); }
        }

        public static readonly DependencyProperty CurrentDataLayerProperty =
            DependencyProperty.Register("CurrentDataLayerPreviewInfo", typeof(MapLib.ILayerPreviewInfo),
            typeof(WindowMain), new UIPropertyMetadata(null));


        /// <summary>
        /// Gets or sets the currently selected PCTV layer preview info
        /// </summary>
        public MapLib.ILayerPreviewInfo CurrentVectorLayerPreviewInfo
        {
            // Set when a .PCTV layer is selected and cleared by RemoveVectorLayer; RemoveDataLayer
            // checks it to decide whether UtmZone can be reset.
            get { return (MapLib.ILayerPreviewInfo)GetValue(CurrentVectorLayerPreviewInfoProperty); }
            set { SetValue(CurrentVectorLayerPreviewInfoProperty, value); }
        }

        public static readonly DependencyProperty CurrentVectorLayerPreviewInfoProperty =
            DependencyProperty.Register("CurrentVectorLayerPreviewInfo", typeof(MapLib.ILayerPreviewInfo),
            typeof(WindowMain), new UIPropertyMetadata(null));



        public GlobalProperties Settings
        {
            // Filled in the constructor from ServerSettings and the command-line arguments, and
            // read again in Loaded to restore the layer browser's selection.
            get { return (GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(GlobalProperties), typeof(WindowMain), new UIPropertyMetadata(null));


        

        /// <summary>
        /// Gets or Sets the current raster
        /// </summary>
        public RasterStore CurrentRasterStore
        {
            // Raster of the displayed data layer, or null when none is shown; cursor lookups and
            // the comment comparison read it.
            get { return (RasterStore)GetValue(CurrentRasterStoreProperty); }
            set { SetValue(CurrentRasterStoreProperty, value); }
        }

        public static readonly DependencyProperty CurrentRasterStoreProperty =
            DependencyProperty.Register("CurrentRasterStore", typeof(RasterStore), typeof(WindowMain), new UIPropertyMetadata(null));
      

        


        /// <summary>
        /// A value of -1 means no layer is loaded; it is reset to -1 only once both the raster and
        /// the vector layer have been removed.
        /// </summary>
        int _utmZone = -1;
        public int UtmZone
        {
            get { return _utmZone; }
            set { _utmZone = value; }
        }

   

        /// <summary>
        /// Gets or sets if the display should show the coordinates as UTM or lat/lon
        /// </summary>
        public bool ShowCoordsAsUtm
        {
            // Defaults to false.
            get { return (bool)GetValue(ShowCoordsAsUtmProperty); }
            set { SetValue(ShowCoordsAsUtmProperty, value); }
        }

        public static readonly DependencyProperty ShowCoordsAsUtmProperty =
            DependencyProperty.Register("ShowCoordsAsUtm", typeof(bool), typeof(WindowMain), new UIPropertyMetadata(false));


        /// <summary>
        /// Gets or sets the current cursor location
        /// </summary>
        public Point CursorLocation
        {
            // Updated from plugin mouse events; holds the converted coordinates, with longitude as
            // X.
            get { return (Point)GetValue(CursorLocationProperty); }
            set { SetValue(CursorLocationProperty, value); }
        }

        public static readonly DependencyProperty CursorLocationProperty =
            DependencyProperty.Register("CursorLocation", typeof(Point), typeof(WindowMain), new UIPropertyMetadata(new Point(0.0, 0.0)));


        /// <summary>
        /// Gets or sets the value at the current cursor location
        /// </summary>
        public double CursorValue
        {
            // Holds negative infinity when the cursor is over a cell whose value equals the
            // raster's null value.
            get { return (double)GetValue(CursorValueProperty); }
            set { SetValue(CursorValueProperty, value); }
        }

        public static readonly DependencyProperty CursorValueProperty =
            DependencyProperty.Register("CursorValue", typeof(double), typeof(WindowMain), new UIPropertyMetadata(0.0));


        // Where the KML files will reside
        string _kmlPath = string.Empty;
        public string KmlPath
        {
            // The getter always rebuilds the path from GlobalProperties.Instance.TempAreaPath and
            // creates the folder if it is missing, so a value assigned through the setter is
            // replaced on the next read, and a folder removed by ClearCache comes back on the next
            // access.
            get 
            {
                _kmlPath = System.IO.Path.Combine(GlobalProperties.Instance.TempAreaPath, "kml");
                if(!System.IO.Directory.Exists(_kmlPath))
                    System.IO.Directory.CreateDirectory(_kmlPath);

                return _kmlPath;
            }
            set { _kmlPath = value; }
        }

        // Data bound fields for map info
        ObservableCollection<MapStat> _mapInfo = new ObservableCollection<MapStat>();
        public ObservableCollection<MapStat> MapInfo
        {
            get { return _mapInfo; }
            // The whole collection is replaced by ShowRasterInfo, so the setter raises
            // PropertyChanged to let bindings pick up the new instance.
            set 
            { 
                _mapInfo = value;
                OnPropertyChanged("MapInfo");
            }
        }


        /// <summary>
        /// Gets or sets the current layer comments
        /// </summary>
        public string LayerComments
        {
            get { return (string)GetValue(LayerCommentsProperty); }
            set { SetValue(LayerCommentsProperty, value); }
        }

        public static readonly DependencyProperty LayerCommentsProperty =
            DependencyProperty.Register("LayerComments", typeof(string), typeof(WindowMain), new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnLayerCommentsChanged)));

        /// <summary>
        /// Shows the save button only when the edited text differs from the raster's trimmed stored
        /// comments. When AddDataLayer loads those same trimmed comments, the values match and the
        /// button stays hidden.
        /// </summary>
        public static void OnLayerCommentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.ToString() == ((WindowMain)d).CurrentRasterStore.Comments.Trim())
                ((WindowMain)d).buttonSaveComments.Visibility = Visibility.Hidden;
            else
                ((WindowMain)d).buttonSaveComments.Visibility = Visibility.Visible;
        }


        #endregion


        /// <summary>
        /// The folder the application was launched from.
        /// </summary>
        public string ProgramPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        #region Constructors...
        public WindowMain()
        {
            // Named controls such as layerBrowser only exist after InitializeComponent, so the
            // event wiring below has to come after it.
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(WindowMain_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(WindowMain_Closing);
            layerBrowser.LayerSelectedEvent += new ControlTordaraLayerBrowser.ctrlLayerBrowser.LayerSelectedHandler(layerBrowser_LayerSelectedEvent);
            layerBrowser.LayerUnselectedEvent += new ControlTordaraLayerBrowser.ctrlLayerBrowser.LayerUnselectedHandler(layerBrowser_LayerUnselectedEvent);

            // The window stays disabled until the plugin reports ready or reports a load error.
            this.Title += " ::: Loading Google Earth viewer.... please wait.";
            this.IsEnabled = false;
            
            // Empties the kml folder left over from a previous run. Reading KmlPath on the next
            // line recreates the folder, so the server starts with an empty root.
            ClearCache();
            server.RootDirectory = this.KmlPath;
            server.Start();

            // Command-line values override the loaded settings. A missing argument becomes an
            // empty string rather than null, so the Length checks in Loaded are safe.
            Settings = ServerSettings.GetServerSettings();

            Settings.VADataPath = ComandLineArgs.ValueOfArg("datapath") == null ? string.Empty : ComandLineArgs.ValueOfArg("datapath");
            Settings.LastGrower = ComandLineArgs.ValueOfArg("lastgrower") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastgrower");
            Settings.LastFarm = ComandLineArgs.ValueOfArg("lastfarm") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastfarm");
            Settings.LastField = ComandLineArgs.ValueOfArg("lastfield") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastfield");


            
        }

        /// <summary>
        /// Only the last layer in the list is acted on. The extension test ignores case, so
        /// ".tordara" also matches, and any other extension is ignored.
        /// </summary>
        void layerBrowser_LayerSelectedEvent(object sender, List<MapLib.ILayerPreviewInfo> layers)
        {
            MapLib.ILayerPreviewInfo lpi = null;
            if (layers != null && layers.Count > 0)
            {
                lpi = layers[layers.Count - 1];
                if (System.IO.Path.GetExtension(lpi.Filename).ToUpperInvariant() == ".TORDARA")
                {
                    CurrentDataLayerPreviewInfo = lpi;
                    this.AddDataLayer(lpi);
                }
                else if (System.IO.Path.GetExtension(lpi.Filename).ToUpperInvariant() == ".PCTV")
                {
                    CurrentVectorLayerPreviewInfo = lpi;
                    this.AddVectorLayer(lpi);
                }

            }
        }
        
        void layerBrowser_LayerUnselectedEvent(object sender, MapLib.ILayerPreviewInfo layerPreviewInfo)
        {
            UnselectLayer(layerPreviewInfo);
        }

        /// <summary>
        /// A layer is removed only if it is the one currently shown as the data or vector layer and
        /// its extension matches that role; otherwise nothing happens.
        /// </summary>
        void UnselectLayer(MapLib.ILayerPreviewInfo layerPreviewInfo)
        {
            if (layerPreviewInfo != null)
            {
                if (CurrentDataLayerPreviewInfo == layerPreviewInfo)
                {
                    if (System.IO.Path.GetExtension(layerPreviewInfo.Filename).ToUpperInvariant() == ".TORDARA")
                    {
                        this.RemoveDataLayer(layerPreviewInfo);
                    }
                }
                else if (CurrentVectorLayerPreviewInfo == layerPreviewInfo)
                {
                    if (System.IO.Path.GetExtension(layerPreviewInfo.Filename).ToUpperInvariant() == ".PCTV")
                    {
                        this.RemoveVectorLayer(layerPreviewInfo);
                    }
                }
            }
        }

        


        void WindowMain_Loaded(object sender, RoutedEventArgs e)
        {


            // Either no network interface or a failed DNS lookup ends setup here, leaving the
            // window disabled from the constructor and webBrowser null.
            if (NetworkInterface.GetIsNetworkAvailable() == false || this.CanReachGoogle() == false)
            {
                this.Title = "Google Viewer -  No internet connection? Feed some more coins into the meter and try again!";
                MessageBox.Show("This module requires a functioning internet connection, and access to Google web sites. It would appear that you are not meeting one of these requirements. Close this window, check your internet connection, and try again...");
                return;
            }

            // Restore any default selection...
            if (Settings.LastGrower.Length > 0)
                layerBrowser.DefaultGrower = Settings.LastGrower;
            if (Settings.LastFarm.Length > 0)
                layerBrowser.DefaultFarm = Settings.LastFarm;
            if (Settings.LastField.Length > 0)
                layerBrowser.DefaultField = Settings.LastField;
            // The default grower, farm and field are restored only when they are non-empty.
            layerBrowser.RootFolder = Settings.VADataPath;

            // The plugin control is a Windows Forms control, so it has to be placed inside a
            // WindowsFormsHost before it can go into the WPF grid.
            WindowsFormsHost host = new WindowsFormsHost();
            gepluginGrid.Children.Add(host);
            webBrowser = new Controls.GePluginWindow();
            host.Child = webBrowser;

            // Load the map base
            webBrowser.LoadEmbededPlugin();

            webBrowser.PluginEvent += new Controls.GePluginWindow.ExternalEventHandler(webBrowser_PluginEvent);
            webBrowser.PluginKmlEvent += new Controls.GePluginWindow.ExternalEventHandler(webBrowser_PluginKmlEvent);
            webBrowser.PluginReady += new Controls.GePluginWindow.ExternalEventHandler(webBrowser_PluginReady);
            webBrowser.PluginScriptError += new Controls.GePluginWindow.ExternalEventHandler(webBrowser_PluginScriptError);
            webBrowser.PluginViewEvent += new Controls.GePluginWindow.ExternalEventHandler(webBrowser_PluginViewEvent);

            // Makes the window's own properties the binding source for the XAML.
            this.DataContext = this;
            
        }

        /// <summary>
        /// Exceptions from stopping the server are swallowed, and the finally block makes sure the
        /// application shuts down regardless.
        /// </summary>
        void WindowMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ClearCache();
            
            try { server.Stop(); }
            catch (Exception) { }
            finally
            {
                Application.Current.Shutdown();
            }
        }

        

        /// <summary>
        /// Scales the slider value by 255 and rounds it for the "ddd" overlay only. For example,
        /// 0.5 gives 127.5, and Math.Round's default to-even rule makes that 128.
        /// </summary>
        private void opacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (webBrowser != null)
            {
                webBrowser.SetObjectOpacityByUniqueId("ddd", Convert.ToInt32(Math.Round(255.0 * e.NewValue, 0)));
            }
        }

        /// <summary>
        /// Re-reads the document info, replaces the selected layer's Comments, re-reads that
        /// layer's data and writes both back with ReplaceLayer. Any non-empty error string skips
        /// the write and falls through to the message box; the button is hidden only after a
        /// successful write.
        /// </summary>
        private void buttonSaveComments_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string errStr;
                TordaraDocumentInfo TordaraDocumentInfo = VelroRa.HelperCode.TordaraRead.ReadTordaraDocumentInfoSection(CurrentDataLayerPreviewInfo.Filename, out errStr);

                if(errStr.Length == 0)
                {
                    TordaraLayerInfo layerInfo = TordaraDocumentInfo.DataLayers[CurrentDataLayerPreviewInfo.LayerIndex];
                    layerInfo.Comments = LayerComments;
                    TordaraLayerData layerData = VelroRa.HelperCode.TordaraRead.ReadTordaraLayerDataSection(CurrentDataLayerPreviewInfo.Filename, CurrentDataLayerPreviewInfo.LayerIndex, TordaraDocumentInfo, out errStr);
                    if(errStr.Length == 0)
                    {
                        VelroRa.HelperCode.TordaraAlter.ReplaceLayer(CurrentDataLayerPreviewInfo.Filename, CurrentDataLayerPreviewInfo.LayerIndex, layerInfo, layerData);
                        buttonSaveComments.Visibility = Visibility.Hidden;
                        return;
                    }
                }

                MessageBox.Show("Problem saving the comments!" + Environment.NewLine + errStr);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problem saving the comments!" + Environment.NewLine + ex.Message);
            }
        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        void webBrowser_PluginViewEvent(object sender, Controls.GEEventArgs e)
        {
            string message = e.Message;
        }

        /// <summary>
        /// Each of the three known failure messages re-enables the window so the user can still use
        /// or close it. Any other message is ignored.
        /// </summary>
        void webBrowser_PluginScriptError(object sender, Controls.GEEventArgs e)
        {
            string message = e.Message;
            string data = e.Data;
            switch(message)
            {
                case "PluginLoadFailError":
                    this.Title = "Google Viewer - the Google Earth viewer failed to load (PluginLoadFailError)";
                    this.IsEnabled = true;
                    MessageBox.Show("The Google Earth viewer failed to load (PluginLoadFailError)." + Environment.NewLine + "Do you have the Google Earth plugin loaded?");
                    break;
                case "Google Load Error":
                    this.Title = "Google Viewer - the Google Earth viewer failed to load";
                    this.IsEnabled = true;
                    MessageBox.Show("Google Load Error" + Environment.NewLine + "Are you connected to the internet?");
                    break;
                case "'application' is null or not an object":
                    this.Title = "Google Viewer - the Google Earth viewer failed to load";
                    this.IsEnabled = true;
                    MessageBox.Show("You do not appear to have the Google Earth plugin loaded!");
                    break;

            }
                
        }

        /// <summary>
        /// Only tags that are exactly KmlMouseEvent are handled. The Point is built with longitude
        /// as X and latitude as Y, which is the order DisplayCurrentLocationInfo expects.
        /// </summary>
        void webBrowser_PluginKmlEvent(object sender, Controls.GEEventArgs e)
        {
            if (e.Tag.GetType() == typeof(Controls.KmlMouseEvent))
            {
                var mouseEvent = e.Tag as Controls.KmlMouseEvent;
                DisplayCurrentLocationInfo(new Point(mouseEvent.Longitude, mouseEvent.Latitude));
            }
        }

        void webBrowser_PluginEvent(object sender, Controls.GEEventArgs e)
        {
            string message = e.Message;
        }

        /// <summary>
        /// Message carries the API version and Data carries the plugin version. The globe mousemove
        /// listener is what drives PluginKmlEvent and the cursor readout.
        /// </summary>
        void webBrowser_PluginReady(object sender, Controls.GEEventArgs e)
        {
            string apiVersion = e.Message;
            string pluginVersion = e.Data;
            this.Title = "Google Viewer - API Version " + apiVersion + ", Plugin Version " + pluginVersion;
            this.IsEnabled = true;
            SetupMapSettings();
            webBrowser.AddEventListener("window", "mousedown");
            webBrowser.AddEventListener("window", "mouseup");
            webBrowser.AddEventListener("globe", "mousemove");
        }

        #region Navigation Events
        /// <summary>
        /// Every CanExecute handler in these regions sets true, so the commands are always enabled.
        /// </summary>
        private void ToggleUploadDownloadCenterCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowNavAutoCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowNavigationControls(NavigationControls.Automatically);
        }

        private void ShowNavAutoCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowNavAlwaysCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowNavigationControls(NavigationControls.Always);
        }

        private void ShowNavAlwaysCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowNavNeverCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowNavigationControls(NavigationControls.Never);
        }

        private void ShowNavNeverCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region View...
        private void ShowStatusBarCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ToggleStatusBar();
        }

        private void ShowStatusBarCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowGridCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ToggleGrid();
        }

        private void ShowGridCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowOverviewMapCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ToggleOverviewMap();
        }

        private void ShowOverviewMapCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowScaleLegendCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ToggleScaleLegend();
        }

        private void ShowScaleLegendCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowAtmosphereCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ToggleAtmosphere();
        }

        private void ShowAtmosphereCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowRoadsCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ToggleRoads();
        }

        private void ShowRoadsCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowBordersCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ToggleBorders();
        }

        private void ShowBordersCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #endregion

        #region Private...


        /// <summary>
        /// Disables the window and shows a wait cursor for the whole conversion; the early error
        /// return and the normal end both restore them.
        /// </summary>
        void AddDataLayer(MapLib.ILayerPreviewInfo layerPreviewInfo)
        {


            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;

            // This will be used as the image name...
            string uniqueLayerName = layerPreviewInfo.FieldName + "_" + layerPreviewInfo.LayerName + "_" + layerPreviewInfo.SeasonName + "_" + layerPreviewInfo.LayerIndex + ".png";
            // Spaces become underscores so the name can be used as a file name and in the server
            // URL. For example, field "North Field", layer "Yield", season "Spring" and index 3
            // give "North_Field_Yield_Spring_3.png".
            uniqueLayerName = uniqueLayerName.Replace(" ", "_");
            string imagePath = System.IO.Path.Combine(this.KmlPath, uniqueLayerName);
            // The KML and stats files share the PNG's base name and differ only in extension.
            string kmlPath = System.IO.Path.ChangeExtension(imagePath, ".kml");
            string statsPath = System.IO.Path.ChangeExtension(imagePath, ".stats");
            string histoPath = System.IO.Path.ChangeExtension(imagePath, ".histo");
            string returnedKml = string.Empty;

            double north = 0.0;
            double south = 0.0;
            double west = 0.0;
            double east = 0.0;

            // Get the raster store
            
            string errStr;
            CurrentRasterStore = DualReadWrite.GetRasterStore(layerPreviewInfo, out errStr);
            // A non-empty error or a null store clears CurrentRasterStore, restores the UI and
            // aborts before any files are written.
            if (!string.IsNullOrEmpty(errStr) || CurrentRasterStore == null)
            {
                CurrentRasterStore = null;
                this.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
                MessageBox.Show("Problem reading the layer!" + Environment.NewLine + errStr);
                return;
            }
            UtmZone = CurrentRasterStore.UTMZone;

            // Make the lat/lon grid
            UtmGrid2LlGridNew utmGrid2LlGrid = new UtmGrid2LlGridNew();
            // Resamples the UTM raster onto a lat/lon grid; the bitmap and the overlay bounds
            // below both come from this grid.
            utmGrid2LlGrid.CreateGrid(CurrentRasterStore, true);

            // Make the KML bitmap
            WriteableBitmap writableBitmap;
            // A non-empty color table produces thematic coloring; otherwise the colors are
            // stretched over the Z statistics with the continuous table.
            if (CurrentRasterStore.ColorTableList != null && CurrentRasterStore.ColorTableList.Count > 0)
                writableBitmap = BitmapHelpers.CreateBitmapUsingThematicColors(utmGrid2LlGrid.LlGrid, CurrentRasterStore.NullValue, CurrentRasterStore.ColorTableList);
            else
                writableBitmap = BitmapHelpers.CreateBitmapUsingContinuousColors(utmGrid2LlGrid.LlGrid, CurrentRasterStore.NullValue, CurrentRasterStore.ZStatistics,
                    CurrentRasterStore.ContinuousColorTable, CurrentRasterStore.RasterDataType);



            // Make a stream to save to disk
            MemoryStream stream = new MemoryStream();
            PngBitmapEncoder pngBitmapEncoder = this.PngEncoder(writableBitmap);
            pngBitmapEncoder.Save(stream);
            // FileMode.Create overwrites a PNG left by an earlier selection of the same layer.
            using (FileStream fileStream = new FileStream(imagePath, FileMode.Create))
            {
                stream.WriteTo(fileStream);
            }
          
          
            // Query lat/lons
            north = utmGrid2LlGrid.MaxLat;
            south = utmGrid2LlGrid.MinLat;
            west = utmGrid2LlGrid.MinLon;
            east = utmGrid2LlGrid.MaxLon;

            // Write the KML file
            returnedKml = CreateKmlForLayer(uniqueLayerName, north, south, west, east, server.Port);
            // The image href in this KML points to the local server, so the plugin loads the PNG
            // just written to KmlPath.
            File.WriteAllText(kmlPath, returnedKml);

            // Serialize the stats
            RasterStats rasterStats = new RasterStats();
            rasterStats.Min = CurrentRasterStore.ZStatistics.Minimum;
            rasterStats.Mean = CurrentRasterStore.ZStatistics.Mean;
            rasterStats.Max = CurrentRasterStore.ZStatistics.Maximum;
            rasterStats.StdDev = CurrentRasterStore.ZStatistics.StandardDeviation;
            rasterStats.Sum = CurrentRasterStore.ZStatistics.Sum;
            rasterStats.Count = CurrentRasterStore.ZStatistics.Count;

            // The Z statistics are written to XML so that ShowRasterInfo below can read them back
            // from disk.
            XmlSerializer serializer = new XmlSerializer(typeof(RasterStats));
            using (TextWriter writer = new StreamWriter(statsPath))
            {
                serializer.Serialize(writer, rasterStats);
            }

            // Make the histogram
            this.CreateRasterHistogram(CurrentRasterStore);


            if (returnedKml.Length == 0)
                returnedKml = File.ReadAllText(kmlPath);

            // Parse the KML for values
            XDocument xDoc = XDocument.Parse(returnedKml);
            north = Convert.ToDouble((from p1 in xDoc.Descendants("{http://www.opengis.net/kml/2.2}north") select p1.Value).FirstOrDefault(), System.Globalization.CultureInfo.InvariantCulture);
            south = Convert.ToDouble((from p2 in xDoc.Descendants("{http://www.opengis.net/kml/2.2}south") select p2.Value).FirstOrDefault(), System.Globalization.CultureInfo.InvariantCulture);
            west = Convert.ToDouble((from p3 in xDoc.Descendants("{http://www.opengis.net/kml/2.2}west") select p3.Value).FirstOrDefault(), System.Globalization.CultureInfo.InvariantCulture);
            east = Convert.ToDouble((from p4 in xDoc.Descendants("{http://www.opengis.net/kml/2.2}east") select p4.Value).FirstOrDefault(), System.Globalization.CultureInfo.InvariantCulture);

            
          

            tabControlLayerInfo.Visibility = Visibility.Visible;

            

           

            XmlSerializer statsSerializer = new XmlSerializer(typeof(RasterStats));
            try
            {
                // A missing or unreadable stats file leaves the info panel unchanged, because
                // exceptions here are swallowed.
                if (File.Exists(statsPath))
                {
                    using (StreamReader rdr = new StreamReader(statsPath))
                    {
                        RasterStats stats = statsSerializer.Deserialize(rdr) as RasterStats;
                        if(stats != null)
                            this.ShowRasterInfo(stats, CurrentRasterStore, layerPreviewInfo);
                    }
                }
            }
            catch (Exception)
            {
            }

            tabControlLayerInfo.SelectedIndex = 0;

            // Comments
            LayerComments = CurrentRasterStore.Comments.Trim();

            // Swap in the new data as a kml layer
            webBrowser.RemoveObjectByUniqueId("ddd");
            webBrowser.DisplayKml(returnedKml, "ddd", true);
            webBrowser.SetViewToAll();

            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
            
        }

        /// <summary>
        /// UtmZone goes back to -1 only if no vector layer is still shown. The histogram and info
        /// tabs are hidden together with the overlay.
        /// </summary>
        void RemoveDataLayer(MapLib.ILayerPreviewInfo layerPreviewInfo)
        {
            webBrowser.RemoveObjectByUniqueId("ddd");
            CurrentRasterStore = null;
            if(CurrentVectorLayerPreviewInfo == null)
                this.UtmZone = -1;
            
            mapHistoChart.Visibility = Visibility.Hidden;
            tabControlLayerInfo.Visibility = Visibility.Hidden;
        }

        void AddVectorLayer(MapLib.ILayerPreviewInfo layerPreviewInfo)
        {
            // Builds a KML folder from the .PCTV file, filtered by the layer's grower, farm,
            // field, season and layer names, and shows it under "fff", replacing any earlier
            // vector overlay.
            string tordara = TalveTor.HelperCode.PctvRead.GetKmlFolderAsXml(layerPreviewInfo.Filename, layerPreviewInfo.GrowerName, layerPreviewInfo.FarmName, layerPreviewInfo.FieldName, layerPreviewInfo.SeasonName, layerPreviewInfo.LayerName);
            webBrowser.RemoveObjectByUniqueId("fff");
            webBrowser.DisplayKml(tordara, "fff", true);
            
            webBrowser.SetViewToAll();
        }

        void RemoveVectorLayer(MapLib.ILayerPreviewInfo layerPreviewInfo)
        {
            CurrentVectorLayerPreviewInfo = null;

            webBrowser.RemoveObjectByUniqueId("fff");
            if (CurrentRasterStore == null)
                this.UtmZone = -1;
        }

        /// <summary>
        /// Clamps mean plus or minus three standard deviations to the data's range. For example,
        /// with mean 10, SD 2, min 5 and max 20, the low end 4 is below 5 and becomes 5, while the
        /// high end 16 stays 16.
        /// </summary>
        private GradedColorScale GetColorScale(RasterStore rasterStore)
        {
            DataStatistics dataStatistics = rasterStore.ZStatistics;

            // Need to compute min max
            double min = dataStatistics.Mean - 3.0 * dataStatistics.StandardDeviation < dataStatistics.Minimum ? dataStatistics.Minimum :
                dataStatistics.Mean - 3.0 * dataStatistics.StandardDeviation;

            double max = dataStatistics.Mean + 3.0 * dataStatistics.StandardDeviation > dataStatistics.Maximum ? dataStatistics.Maximum :
                dataStatistics.Mean + 3.0 * dataStatistics.StandardDeviation;

            return (new GradedColorScale(min, max));
        }


        /// <summary>
        /// Builds a GroundOverlay whose image is fetched over HTTP from the loopback address on the
        /// given port and refreshed every 86400 seconds. The bounds use the invariant culture so
        /// they are always written with a decimal point.
        /// </summary>
        private string CreateKmlForLayer(string imageName, double north, double south, double west, double east, int port)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.AppendLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\" xmlns:gx=\"http://www.google.com/kml/ext/2.2\" xmlns:kml=\"http://www.opengis.net/kml/2.2\" xmlns:atom=\"http://www.w3.org/2005/Atom\">)");
            sb.AppendLine("<GroundOverlay>)");
            sb.AppendLine("\t<name>" + imageName + "</name>)");
            sb.AppendLine("\t<visibility>0</visibility>)");
            sb.AppendLine("\t<description><![CDATA[Description]]></description>)");
            sb.AppendLine("\t<drawOrder>1</drawOrder>");
            sb.AppendLine("\t<Icon>");
            sb.AppendLine("\t\t<href>http://" + IPAddress.Loopback.ToString() + ":" + port + "/" + imageName + "</href>");  

            sb.AppendLine("\t\t<refreshMode>onInterval</refreshMode>");
            sb.AppendLine("\t\t<refreshInterval>86400</refreshInterval>");
            sb.AppendLine("\t\t<viewBoundScale>0.75</viewBoundScale>");
            sb.AppendLine("\t</Icon>");
            sb.AppendLine("\t<LatLonBox>");
            sb.AppendLine("\t\t<north>" + north.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</north>");
            sb.AppendLine("\t\t<south>" + south.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</south>");
            sb.AppendLine("\t\t<east>" + east.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</east>");
            sb.AppendLine("\t\t<west>" + west.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</west>");
            sb.AppendLine("\t</LatLonBox>");
            sb.AppendLine("</GroundOverlay>");
            sb.AppendLine("</kml>");

            return sb.ToString();
            
        }

        /// <summary>
        /// Copies the pixels at 4 bytes per pixel and re-creates them as a Pbgra32 BitmapSource for
        /// the PNG frame. For example, a 100 by 50 bitmap needs 20000 bytes.
        /// </summary>
        private PngBitmapEncoder PngEncoder(WriteableBitmap wb)
        {
            byte[] pixels = new byte[wb.PixelWidth * wb.PixelHeight * 4];
            wb.CopyPixels(pixels, wb.PixelWidth * 4, 0);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            BitmapSource men = BitmapSource.Create(wb.PixelWidth, wb.PixelHeight, wb.DpiX, wb.DpiY, PixelFormats.Pbgra32, wb.Palette, pixels, wb.BackBufferStride);
            encoder.Frames.Add(BitmapFrame.Create(men));
            return encoder;
        }

        /// <summary>
        /// CV is 100 times SD over the absolute mean; for example, SD 2 and mean 8 give "25.00%",
        /// and a zero mean yields a non-finite value instead of throwing. Area is the cell count
        /// times the cell size in square meters, converted to the chosen unit, so 400 cells of 10
        /// by 10 m give 40000 m² before conversion. Total is the mean multiplied by that converted
        /// area.
        /// </summary>
        void ShowRasterInfo(RasterStats rasterStats, RasterStore rasterStore, MapLib.ILayerPreviewInfo layerPreviewInfo)
        {
            ObservableCollection<MapStat> mapStats = new ObservableCollection<MapStat>();
            mapStats.Add(new MapStat("Layer name", layerPreviewInfo.LayerName));
            mapStats.Add(new MapStat("Field name", layerPreviewInfo.FieldName));
            mapStats.Add(new MapStat("Season", layerPreviewInfo.SeasonName));
            mapStats.Add(new MapStat("Min", (Math.Round(rasterStats.Min, 2).ToString())));
            mapStats.Add(new MapStat("Mean", (Math.Round(rasterStats.Mean, 2).ToString())));
            mapStats.Add(new MapStat("Max", (Math.Round(rasterStats.Max, 2).ToString())));
            mapStats.Add(new MapStat("SD", (Math.Round(rasterStats.StdDev, 2).ToString())));
            mapStats.Add(new MapStat("CV", (100.0 * rasterStats.StdDev / Math.Abs(rasterStats.Mean)).ToString("F2") + "%" ));
            double totalSqM = (double)rasterStats.Count * rasterStore.CellWidth * rasterStore.CellHeight;
            double convertToChosenArea = CommonLib.HelperCode.Units.SquareMeters2ChosenAreaUnits(totalSqM);
            mapStats.Add(new MapStat("Total", Math.Round(rasterStats.Mean * convertToChosenArea, 2).ToString()));
            mapStats.Add(new MapStat("Area", Math.Round(convertToChosenArea, 2).ToString() + " " + CommonLib.HelperCode.Units.CurrentAreaUnitAbbreviation()));
            MapInfo = mapStats;
        }

        /// <summary>
        /// RGB rasters get no histogram. Indexed data uses its index bins, valid discrete color
        /// tables get one bin per entry up to 100, and anything else gets 45 continuous bins. The
        /// opacity slider is shown in every case.
        /// </summary>
        void CreateRasterHistogram(RasterStore rasterStore)
        {
            if (rasterStore.RasterDataType == RasterDataTypes.Rgb888)
            {
                mapHistoChart.Visibility = Visibility.Hidden;
            }
            else
            {
                mapHistoChart.Visibility = Visibility.Visible;
                if (rasterStore.DataIndex != null && rasterStore.DataIndex.Count > 0)
                    mapHistoChart.DataLegendBins = MapLib.MakeHistogramBins.MakeIndexedBins(rasterStore);
                else if (MapLib.ColorTablesLib.DiscreteColorTablesAreValid(rasterStore))
                {
                    if (rasterStore.ColorTableList.Count > 100)
                        mapHistoChart.DataLegendBins = MapLib.MakeHistogramBins.MakeBins(rasterStore, 100, true);
                    else
                        mapHistoChart.DataLegendBins = MapLib.MakeHistogramBins.MakeBins(rasterStore, rasterStore.ColorTableList.Count, true);
                    
                }
                else
                    mapHistoChart.DataLegendBins = MapLib.MakeHistogramBins.MakeBins(rasterStore, 45, false);
            }
            opacitySlider.Visibility = Visibility.Visible;

        }


        /// <summary>
        /// Does nothing without a raster. Otherwise it converts the plugin's lon/lat into the
        /// raster's UTM zone and samples the raster at that point.
        /// </summary>
        void DisplayCurrentLocationInfo(Point location)
        {
            if (CurrentRasterStore == null)
                return;
            string unused = string.Empty;
            cCon.UTMZone = CurrentRasterStore.UTMZone;
            double latitude = 0.0;
            double longitude = 0.0;
            cCon.iLatLon2UTM(location.Y, location.X, ref latitude, ref longitude, ref unused);
            CursorLocation = new Point(longitude, latitude);

            double value = RasterMorphs.GetRasterValue(CurrentRasterStore, longitude, latitude);
            // If its the null do this...
            CursorValue = (value == CurrentRasterStore.NullValue ? double.NegativeInfinity : value);
        }
       


        /// <summary>
        /// All three menu checks are cleared first so that exactly one ends up checked. The
        /// plugin's visibility codes are 2 for automatic, 1 for always and 0 for never.
        /// </summary>
        void ShowNavigationControls(NavigationControls type)
        {
            mnuShowNavAuto.IsChecked = false;
            mnuShowNavAlways.IsChecked = false;
            mnuShowNavNever.IsChecked = false;
            switch (type)
            {
                case NavigationControls.Automatically:
                    webBrowser.NavigationControlVisibility = 2;
                    mnuShowNavAuto.IsChecked = true;
                    break;
                case NavigationControls.Always:
                    webBrowser.NavigationControlVisibility = 1;
                    mnuShowNavAlways.IsChecked = true;
                    break;
                case NavigationControls.Never:
                    webBrowser.NavigationControlVisibility = 0;
                    mnuShowNavNever.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// The toggles below all follow the same steps: read the plugin's integer flag, treat any
        /// non-zero value as visible, write back the inverse as 1 or 0, and set the menu check to
        /// the new state.
        /// </summary>
        void ToggleAtmosphere()
        {
            bool visible = Convert.ToBoolean(webBrowser.AtmosphereVisibility);
            mnuShowAtmosphere.IsChecked = !visible;
            webBrowser.AtmosphereVisibility = Convert.ToInt32(!visible);
        }

        void ToggleRoads()
        {
            bool visible = Convert.ToBoolean(webBrowser.RoadsVisibility);
            mnuShowRoads.IsChecked = !visible;
            webBrowser.RoadsVisibility = Convert.ToInt32(!visible);
        }

        void ToggleBorders()
        {
            bool visible = Convert.ToBoolean(webBrowser.BordersVisibility);
            mnuShowBorders.IsChecked = !visible;
            webBrowser.BordersVisibility = Convert.ToInt32(!visible);
        }

        void ToggleScaleLegend()
        {
            bool visible = Convert.ToBoolean(webBrowser.ScaleLegendVisibility);
            mnuShowScaleLegend.IsChecked = !visible;
            webBrowser.ScaleLegendVisibility = Convert.ToInt32(!visible);
        }

        void ToggleOverviewMap()
        {
            bool visible = Convert.ToBoolean(webBrowser.OverviewMapVisibility);
            mnuShowOverviewMap.IsChecked = !visible;
            webBrowser.OverviewMapVisibility = Convert.ToInt32(!visible);
        }

        void ToggleGrid()
        {
            bool visible = Convert.ToBoolean(webBrowser.GridVisibility);
            mnuShowGrid.IsChecked = !visible;
            webBrowser.GridVisibility = Convert.ToInt32(!visible);
        }

        void ToggleStatusBar()
        {
            bool visible = Convert.ToBoolean(webBrowser.StatusBarVisibility);
            mnuShowStatusBar.IsChecked = !visible;
            webBrowser.StatusBarVisibility = Convert.ToInt32(!visible);
        }

        /// <summary>
        /// Copies the plugin's current display flags into the menu checks and sets navigation
        /// controls to automatic, but only once the plugin reports ready.
        /// </summary>
        public void SetupMapSettings()
        {
            if (webBrowser.IsPluginReady)
            {
                mnuShowAtmosphere.IsChecked = Convert.ToBoolean(webBrowser.AtmosphereVisibility);
                mnuShowScaleLegend.IsChecked = Convert.ToBoolean(webBrowser.ScaleLegendVisibility);
                mnuShowOverviewMap.IsChecked = Convert.ToBoolean(webBrowser.OverviewMapVisibility);
                mnuShowGrid.IsChecked = Convert.ToBoolean(webBrowser.GridVisibility);
                mnuShowStatusBar.IsChecked = Convert.ToBoolean(webBrowser.StatusBarVisibility);
                this.ShowNavigationControls(NavigationControls.Automatically);
            }

           
            
        }

        /// <summary>
        /// Checks only that the name resolves through DNS, without making an HTTP request; any
        /// exception counts as unreachable.
        /// </summary>
        bool CanReachGoogle()
        {
            try
            {
                IPHostEntry iPHostEntry = Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes each file and then the folder itself. Reading KmlPath recreates the folder
        /// first, so the listing always has a directory, and any failure here is silently ignored.
        /// </summary>
        void ClearCache()
        {
            // Clear the cache
            try
            {
                List<string> files = new List<string>(Directory.GetFiles(this.KmlPath));
                foreach(string f in files)
                    File.Delete(f);
                
                Directory.Delete(this.KmlPath, true);
            }
            catch (Exception) { }
        }


       


        #endregion


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name if anyone is subscribed; in this class it is
        /// called only from the MapInfo setter.
        /// </summary>
        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }



    }
}
