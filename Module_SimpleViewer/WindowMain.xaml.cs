/*
 * Runs the main map-viewer window: a layer browser picks either a raster layer file or a vector
 * placemark file, and the window loads it, draws it on the map control, and fills a statistics
 * list, histogram and points grid. Dependency properties hold the shared state, and their change
 * callbacks chain the work: setting the vector preview reloads placemarks, which redraws shapes,
 * while setting the selected placemarks rebuilds the points table. Map drags, region-selector
 * commands and grid deletions all edit the selected placemarks and then redraw. Printing fills a
 * XAML page template with a map snapshot and the statistics.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Mapper;
using Mapper.HelperCode;
using CommonLib.HelperCode;
using CommonLib.HelperCode.Extensions;
using CommonWindows;
using ControlCommon;
using ControlTordaraLayerBrowser;
using ControlRegionSelector;
using MapLib;
using MapperToolbar;
using VelroRa.HelperCode;
using VelroRa.HelperCode.FileComponents;
using TalveTor.HelperCode;
using SharpKml.Dom;
using Shapes;
using Shapes2DHelper;
using Point = System.Windows.Point;


namespace Module_SimpleViewer
{
    public partial class WindowMain : Window
    {
        /// <summary>
        /// Column headers the points grid lets the user edit; CurrentVectorLayerPreviewInfoChange
        /// sets a fixed list for one specific layer name and an empty list for every other vector
        /// layer.
        /// </summary>
        public static readonly DependencyProperty HeadersOfEditableColumnsProperty = DependencyProperty.Register("HeadersOfEditableColumns", typeof(List<string>), typeof(WindowMain), new UIPropertyMetadata(new List<string>()));

        public static readonly DependencyProperty AllowGinPreferredExportProperty = DependencyProperty.Register("AllowGinPreferredExport", typeof(Boolean), typeof(WindowMain), new UIPropertyMetadata(false));

        /// <summary>
        /// Preview of the raster layer now shown; UnselectLayer compares against it by reference to
        /// decide whether an unselected layer is the current raster.
        /// </summary>
        public static readonly DependencyProperty CurrentDataLayerPreviewInfoProperty = DependencyProperty.Register("CurrentDataLayerPreviewInfo", typeof(ILayerPreviewInfo), typeof(WindowMain), new UIPropertyMetadata(null));

        /// <summary>
        /// Preview of the vector layer now shown. Its change callback reloads CurrentPlacemarks,
        /// and because a dependency property raises no change when set to the same value,
        /// SelectLayer first clears it to force a reload of the same layer.
        /// </summary>
        public static readonly DependencyProperty CurrentVectorLayerPreviewInfoProperty = DependencyProperty.Register("CurrentVectorLayerPreviewInfo", typeof(ILayerPreviewInfo), typeof(WindowMain), new FrameworkPropertyMetadata(null, OnCurrentDataLayerPreviewInfoChanged));

        /// <summary>
        /// Rows of the statistics list bound in the window; ShowRasterInfo and
        /// ShowRasterInfoExtended replace the whole collection rather than editing it.
        /// </summary>
        public static readonly DependencyProperty MapInfoProperty = DependencyProperty.Register("MapInfo", typeof(ObservableCollection<MapStat>), typeof(WindowMain), new UIPropertyMetadata(new ObservableCollection<MapStat>()));

        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(GlobalProperties), typeof(WindowMain), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CurrentRasterStoreProperty = DependencyProperty.Register("CurrentRasterStore", typeof(RasterStore), typeof(WindowMain), new UIPropertyMetadata(null));

        /// <summary>
        /// Every placemark of the current vector layer; its change callback redraws them through
        /// ShowPlacemarks, so assigning this property is enough to refresh the map.
        /// </summary>
        public static readonly DependencyProperty CurrentPlacemarksProperty = DependencyProperty.Register("CurrentPlacemarks", typeof(List<Placemark>), typeof(WindowMain), new FrameworkPropertyMetadata(null, OnCurrentPlacemarksChanged));

        /// <summary>
        /// Placemarks the user has selected, by reference into CurrentPlacemarks. Only assigning a
        /// new list fires the callback that rebuilds the points table; editing the list in place
        /// does not, so callers that mutate it redraw by hand.
        /// </summary>
        public static readonly DependencyProperty SelectedPlacemarksProperty = DependencyProperty.Register("SelectedPlacemarks", typeof(List<Placemark>), typeof(WindowMain), new FrameworkPropertyMetadata(null, OnSelectedPlacemarksChanged));

        /// <summary>
        /// Table built from the selected placemarks' extended data; its callback hands it to the
        /// points grid.
        /// </summary>
        public static readonly DependencyProperty SelectedLocationDataTableProperty = DependencyProperty.Register("SelectedLocationDataTable", typeof(DataTable), typeof(WindowMain), new FrameworkPropertyMetadata(null, OnSelectedLocationDataTableChanged));

        public static readonly DependencyProperty ShowCoordsAsUtmProperty = DependencyProperty.Register("ShowCoordsAsUtm", typeof(Boolean), typeof(WindowMain), new UIPropertyMetadata(false));

        public static readonly DependencyProperty CursorLocationProperty = DependencyProperty.Register("CursorLocation", typeof(Point), typeof(WindowMain), new UIPropertyMetadata(new Point(0, 0)));

        public static readonly DependencyProperty CursorValueProperty = DependencyProperty.Register("CursorValue", typeof(String), typeof(WindowMain), new UIPropertyMetadata(String.Empty));

        /// <summary>
        /// Editable comment text of the current raster layer; its callback compares it with the
        /// stored comments to show or hide the Save button.
        /// </summary>
        public static readonly DependencyProperty LayerCommentsProperty = DependencyProperty.Register("LayerComments", typeof(String), typeof(WindowMain),
            new FrameworkPropertyMetadata(String.Empty, OnLayerCommentsChanged));

        public static readonly DependencyProperty HistogramBinsProperty = DependencyProperty.Register("HistogramBins", typeof(ObservableCollection<HistogramBin>), typeof(WindowMain), new UIPropertyMetadata(null));
        /// <summary>
        /// UTM zone of the loaded layers, -1 when none is loaded; passed by reference into the
        /// shape builders in ShowPlacemarks, which can read or set it.
        /// </summary>
        private int _utmZone = -1;
        /// <summary>
        /// Histogram bins for the selected cells only, built in SelectionChanged from the full
        /// histogram's bins; null when the selection holds no values.
        /// </summary>
        public ObservableCollection<HistogramBin> ExtendedHistogramBins { get; set; }

        public WindowMain()
        {
            // Event hookups below must come after InitializeComponent, which creates the named
            // controls they subscribe to.
            InitializeComponent();
            Loaded += WindowMain_Loaded;
            Closing += WindowMain_Closing;

            #region EventHandlers
            mapper.OnMouseMoveEvent += mapper_OnMouseMoveEvent;
            mapper.OnMouseLeaveEvent += mapper_OnMouseLeaveEvent;
            mapper.RectangleAreaSelectedEvent += mapper_RectangleAreaSelectedEvent;
            mapper.PolygonAreaSelectedEvent += mapper_PolygonAreaSelectedEvent;
            
            regionSelectorTool.SelectionChangedEvent += regionSelectorTool_SelectionChangedEvent;
            regionSelectorTool.SelectAllEvent += regionSelectorTool_SelectAllEvent;
            regionSelectorTool.SelectNoneEvent += regionSelectorTool_SelectNoneEvent;
            regionSelectorTool.InvertSelectionEvent += regionSelectorTool_InvertSelectionEvent;

            layerBrowser.LayerSelectedEvent += layerBrowser_LayerSelectedEvent;
            layerBrowser.LayerUnselectedEvent += layerBrowser_LayerUnselectedEvent;

            pointsGrid.DataRowChangedEvent += pointsGrid_DataRowChangedEvent;
            pointsGrid.DataRowChangingEvent += pointsGrid_DataRowChangingEvent;            
            #endregion EventHandlers

            // A WPF element can have only one logical parent, so the selections menu item is
            // removed from the region selector's grid before being inserted into the main menu.
            regionSelectorTool.RootGrid.Children.Remove(regionSelectorTool.MenuItemSelections);
            // Inserting at Count-1 places the selections menu just before the main menu's last
            // item.
            menuMain.Items.Insert(menuMain.Items.Count-1, regionSelectorTool.MenuItemSelections);
            regionSelectorTool.MenuItemSelections.Visibility = Visibility.Visible;

            #region Region select command bindings

            // Each selection command is bound on its own menu item, so when that item invokes the
            // command the routed search finds the handler on the item itself and the region
            // selector does the work.
            CommandBinding cmdSelectAll = new CommandBinding(ctrlRegionSelector.SelectAllCommand);
            cmdSelectAll.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectAllCommandHandler);
            cmdSelectAll.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectAllCommandCanExecute);
            regionSelectorTool.MenuItemSelectAll.CommandBindings.Add(cmdSelectAll);

            CommandBinding cmdSelectAllIncludingBackground = new CommandBinding(ctrlRegionSelector.SelectAllIncludingBackgroundCommand);
            cmdSelectAllIncludingBackground.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectAllIncludingBackgroundCommandHandler);
            cmdSelectAllIncludingBackground.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectAllIncludingBackgroundCommandCanExecute);
            regionSelectorTool.MenuItemSelectAllIncludingBackground.CommandBindings.Add(cmdSelectAllIncludingBackground);

            CommandBinding cmdSelectNone = new CommandBinding(ctrlRegionSelector.SelectNoneCommand);
            cmdSelectNone.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectNoneCommandHandler);
            cmdSelectNone.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectNoneCommandCanExecute);
            regionSelectorTool.MenuItemSelectNone.CommandBindings.Add(cmdSelectNone);

            CommandBinding cmdSelectInvert = new CommandBinding(ctrlRegionSelector.SelectInvertCommand);
            cmdSelectInvert.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectInvertCommandHandler);
            cmdSelectInvert.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectInvertCommandCanExecute);
            regionSelectorTool.MenuItemSelectInvert.CommandBindings.Add(cmdSelectInvert);

            CommandBinding cmdSelectExpand = new CommandBinding(ctrlRegionSelector.SelectExpandCommand);
            cmdSelectExpand.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectExpandCommandHandler);
            cmdSelectExpand.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectExpandCommandCanExecute);
            regionSelectorTool.MenuItemSelectExpand.CommandBindings.Add(cmdSelectExpand);

            CommandBinding cmdSelectContract = new CommandBinding(ctrlRegionSelector.SelectContractCommand);
            cmdSelectContract.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectContractCommandHandler);
            cmdSelectContract.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectContractCommandCanExecute);
            regionSelectorTool.MenuItemSelectContract.CommandBindings.Add(cmdSelectContract);

            CommandBinding cmdSelectBuffer = new CommandBinding(ctrlRegionSelector.SelectBufferCommand);
            cmdSelectBuffer.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectBufferCommandHandler);
            cmdSelectBuffer.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectBufferCommandCanExecute);
            regionSelectorTool.MenuItemSelectBuffer.CommandBindings.Add(cmdSelectBuffer);

            CommandBinding cmdSelectCollapseBackground = new CommandBinding(ctrlRegionSelector.SelectCollapseBackgroundCommand);
            cmdSelectCollapseBackground.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectCollapseBackgroundCommandHandler);
            cmdSelectCollapseBackground.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectCollapseBackgroundCommandCanExecute);
            regionSelectorTool.MenuItemCollapseBackground.CommandBindings.Add(cmdSelectCollapseBackground);

            CommandBinding cmdSelectLoad = new CommandBinding(ctrlRegionSelector.SelectLoadCommand);
            cmdSelectLoad.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectLoadCommandHandler);
            cmdSelectLoad.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectLoadCommandCanExecute);
            regionSelectorTool.MenuItemLoadSelectionFromDisk.CommandBindings.Add(cmdSelectLoad);

            CommandBinding cmdSelectSave = new CommandBinding(ctrlRegionSelector.SelectSaveCommand);
            cmdSelectSave.Executed += new ExecutedRoutedEventHandler(regionSelectorTool.SelectSaveCommandHandler);
            cmdSelectSave.CanExecute += new CanExecuteRoutedEventHandler(regionSelectorTool.SelectSaveCommandCanExecute);
            regionSelectorTool.MenuItemSaveSelectionToDisk.CommandBindings.Add(cmdSelectSave);
            #endregion Region select command bindings

            // Settings start from the server, then the command-line arguments override four
            // values; a missing argument becomes an empty string, and WindowMain_Loaded skips
            // empty values.
            Settings = ClientLib.ServerSettings.GetServerSettings();

            Settings.VADataPath = ClientLib.ComandLineArgs.ValueOfArg("datapath") == null ? String.Empty : ClientLib.ComandLineArgs.ValueOfArg("datapath");
            Settings.LastGrower = ClientLib.ComandLineArgs.ValueOfArg("lastgrower") == null ? String.Empty : ClientLib.ComandLineArgs.ValueOfArg("lastgrower");
            Settings.LastFarm = ClientLib.ComandLineArgs.ValueOfArg("lastfarm") == null ? String.Empty : ClientLib.ComandLineArgs.ValueOfArg("lastfarm");
            Settings.LastField = ClientLib.ComandLineArgs.ValueOfArg("lastfield") == null ? String.Empty : ClientLib.ComandLineArgs.ValueOfArg("lastfield");
        }

        #region PointGrid Event Handler Methods
        private void pointsGrid_DataRowChangedEvent(object sender, DataRowChangeEventArgs e)
        {
            // Only reads the action; deletions are handled in the Changing handler, while the row
            // still has its position in the table.
            DataRowAction action = e.Action;
        }

        private void pointsGrid_DataRowChangingEvent(object sender, DataRowChangeEventArgs e)
        {
            // The row's index in the table is used as its index in SelectedPlacemarks, which holds
            // because SelectedPlacemarksChanged adds one row per selected placemark in list order.
            if (e.Action == DataRowAction.Delete)
            {
                int rowIndex = ((DataTable)sender).Rows.IndexOf(e.Row);
                // RemoveAt edits the list in place, so no property change fires; ShowPlacemarks is
                // called directly to drop the yellow highlight from the deleted point.
                SelectedPlacemarks.RemoveAt(rowIndex);
                ShowPlacemarks(CurrentPlacemarks, (PctvLayerPreviewInfo)CurrentVectorLayerPreviewInfo);
            }
        }
        #endregion PointGrid Event Handler Methods
        
        #region Window Event Handler Methods
        private void WindowMain_Loaded(object sender, RoutedEventArgs e)
        {
            // Non-empty last-used names become the browser's defaults; an empty value leaves the
            // browser's own default in place.
            if (Settings.LastGrower.Length != 0) layerBrowser.DefaultGrower = Settings.LastGrower;
            if (Settings.LastFarm.Length != 0) layerBrowser.DefaultFarm = Settings.LastFarm;
            if (Settings.LastField.Length != 0) layerBrowser.DefaultField = Settings.LastField;

            layerBrowser.RootFolder = Settings.VADataPath;

            // DataContext is set last, so bindings first resolve against this window after
            // Settings and the browser defaults are in place.
            DataContext = this;
        }
        
        private void WindowMain_Closing(object sender, CancelEventArgs e)
        {
            // Closing the main window ends the whole application, including any other open windows
            // such as a report preview.
            Application.Current.Shutdown();
        }
        #endregion Window Event Handler Methods
        
        #region ctrlRegionSelector Event Handler Methods
        /// <summary>
        /// Recomputes statistics and the selected-cells histogram whenever the raster region
        /// selection changes.
        /// </summary>
        private void regionSelectorTool_SelectionChangedEvent(object sender, EventArgs e)
        {
            Console.WriteLine("regionSelectorTool_SelectionChangedEvent");
            SelectionChanged();
        }

        /// <summary>
        /// The invert, none and all events act on vector placemarks, not raster cells.
        /// </summary>
        private void regionSelectorTool_InvertSelectionEvent(object sender, EventArgs e)
        {
            SelectInvertLocations();
        }

        private void regionSelectorTool_SelectNoneEvent(object sender, EventArgs e)
        {
            SelectNoLocations();
        }

        private void regionSelectorTool_SelectAllEvent(object sender, EventArgs e)
        {
            SelectAllLocations();
        }        
        #endregion ctrlRegionSelector Event Handler Methods

        #region Mapper Event Handler Methods
        private void mapper_PolygonAreaSelectedEvent(object sender, Mapper.MapControl.OnPolygonAreaSelectedEventArgs e)
        {
            ApplySelectionToLocations(e.Boundary, e.PressedButton, e.ModifierKeysKeyDown);
        }

        private void mapper_RectangleAreaSelectedEvent(object sender, Mapper.MapControl.OnRectangleAreaSelectedEventArgs e)
        {
            // The rectangle becomes a four-corner polygon so rectangle and polygon drags share one
            // hit test. Example: X=100, Y=200, Width=50, Height=30 gives (100,200), (150,200),
            // (150,230), (100,230).
            List<Point> boundary = new List<Point>
            {
                new Point(e.Rectangle.X, e.Rectangle.Y),
                new Point(e.Rectangle.X + e.Rectangle.Width, e.Rectangle.Y),
                new Point(e.Rectangle.X + e.Rectangle.Width, e.Rectangle.Y + e.Rectangle.Height),
                new Point(e.Rectangle.X, e.Rectangle.Y + e.Rectangle.Height)
            };
            ApplySelectionToLocations(boundary, e.PressedButton, e.ModifierKeysKeyDown);
        }
        #endregion Mapper Event Handler Methods

        #region Layer Browser Event Handler Methods
        private void layerBrowser_LayerSelectedEvent(object sender, List<ILayerPreviewInfo> layerPreviews)
        {
            // With several previews selected at once, only the last one in the list is loaded.
            if (layerPreviews != null && layerPreviews.Count > 0)
            {
                ILayerPreviewInfo layerPreview = layerPreviews[layerPreviews.Count - 1];
                SelectLayer(layerPreview);

                // The server pipe is told the last grower, farm and field only when its check
                // returns the expected reply; the local Settings are updated either way.
                if (ClientLib.ServerPipe.CheckServerPipe() == "Living!")
                {
                    ClientLib.ServerPipe.SetLastGrower(layerBrowser.SelectedGrower);
                    ClientLib.ServerPipe.SetLastFarm(layerBrowser.SelectedFarm);
                    ClientLib.ServerPipe.SetLastField(layerBrowser.SelectedField);
                }
                
                Settings.LastGrower = layerBrowser.SelectedGrower;
                Settings.LastFarm = layerBrowser.SelectedFarm;
                // The field comes from the chosen preview, while grower and farm come from the
                // browser's current selection.
                Settings.LastField = layerPreview.FieldName;
            }
        }

        private void layerBrowser_LayerUnselectedEvent(object sender, ILayerPreviewInfo layerPreview)
        {
            UnselectLayer(layerPreview);
        }
        #endregion Layer Browser Event Handler Methods

        #region Mapper Event Handler Methods
        private void mapper_OnMouseMoveEvent(object sender, Mapper.MapControl.OnMouseMoveEventArgs e)
        {
            // The event location is in map (UTM) coordinates, which SetLocationView converts for
            // display.
            SetLocationView(e.location_Real);
        }

        private void mapper_OnMouseLeaveEvent(object sender, MouseEventArgs e)
        {
            // The cursor panel sits over the map, so a leave event onto that panel must not hide
            // it.
            if (!stackPanelMapperCursor.IsMouseOver)
                stackPanelMapperCursor.Visibility = Visibility.Hidden;
        }
        #endregion Mapper Event Handler Methods


        #region ControlToolbar Event Handler Methods
        private void mappertoolbar_ToolClickedEvent(object sender, ToolClickEventArgs e)
        {
            // Rotation returns before the selector tools are released, so an active region
            // selection tool stays active while the map turns. AngleAdd adds 90 to the current
            // angle, for example 300 becomes 30 if it wraps at 360.
            if (e.Tool == ToolTypes.RotateNinetyDegCCW)
            {
                mapper.MapRotation = CommonLib.HelperCode.UnitConversions.AngleAdd(mapper.MapRotation, 90);
                return;
            }
            
            // Every other tool first releases the region selector's tools so the selector's input
            // mode and the new map cursor mode are never both active.
            regionSelectorTool.ReleaseAllSelectorTools();

            switch (e.Tool)
            {
                case ToolTypes.Identify:
                    mapper.TypeOfCursor = MappingCursorType.Simple;
                    break;
                case ToolTypes.PrintMap:
                    mapper.TypeOfCursor = MappingCursorType.Identify;
                    break;
                case ToolTypes.Pan:
                    mapper.TypeOfCursor = MappingCursorType.Explore;
                    break;
                case ToolTypes.ZoomMax:
                    mapper.ZoomToFullExtent();
                    break;
                case ToolTypes.ToggleCrosshairs:
                    mapper.ShowCrosshairs = !mapper.ShowCrosshairs;
                    break;
                case ToolTypes.SaveSnapshot:
                    string snapshotname = String.Empty;
                    // The snapshot name is built from the raster layer if one is shown, otherwise
                    // the vector layer, otherwise a fixed name; for example layer "Yield", field
                    // "North", season "Spring" gives "Yield North Spring".
                    if (CurrentDataLayerPreviewInfo != null)
                    {
                        mapper.SaveGeoreferencedSnapShot(CurrentDataLayerPreviewInfo.LayerName + " " + CurrentDataLayerPreviewInfo.FieldName + " " + CurrentDataLayerPreviewInfo.SeasonName);
                    }
                    else if (CurrentVectorLayerPreviewInfo != null)
                    {
                        mapper.SaveGeoreferencedSnapShot(CurrentVectorLayerPreviewInfo.LayerName + " " + CurrentVectorLayerPreviewInfo.FieldName + " " + CurrentVectorLayerPreviewInfo.SeasonName);
                    }
                    else
                    {
                        mapper.SaveGeoreferencedSnapShot("Snapshot");
                    }
                    break;
                case ToolTypes.GenerateKMZ:
                    mapper.ExportKmz();
                    break;
                case ToolTypes.SelectRectangle:
                    mapper.TypeOfCursor = MappingCursorType.Select;
                    break;
                case ToolTypes.SelectFreehand:
                case ToolTypes.SelectByAttribute:
                    break;
            }
        }
        #endregion ControlToolbar Event Handler Methods

        #region Popup Menu Event Handler Methods

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonSmoothGrid_Click(object sender, RoutedEventArgs e)
        {

            // The smoothing dialog is modal and receives the current raster; its two events decide
            // what is drawn when it finishes.
            var smoothWindow = new WindowSmooth(CurrentRasterStore) { Owner = this };
            smoothWindow.SmoothCancelledEvent += window_SmoothCancelledEvent;
            smoothWindow.SmoothCompleteEvent += window_SmoothCompleteEvent;
            smoothWindow.ShowDialog();


        }

        private void window_SmoothCancelledEvent(object sender, EventArgs e)
        {
            // On cancel, the current raster is redrawn and its info and histogram rebuilt.
            AddRasterToMap(CurrentRasterStore);

            ShowRasterInfo(CurrentRasterStore);

            CreateRasterHistogram(CurrentRasterStore);
        }
        
        private void window_SmoothCompleteEvent(object sender, EventArgs e)
        {
            // On completion the smoothed store is drawn, listed and charted; this handler does not
            // assign CurrentRasterStore, so cursor values, comments and printing still read the
            // store that was loaded.
            var smoothWindow = sender as WindowSmooth;

            AddRasterToMap(smoothWindow.LocalRasterStore);

            ShowRasterInfo(smoothWindow.LocalRasterStore);

            CreateRasterHistogram(smoothWindow.LocalRasterStore);
        }
        #endregion Popup Menu Event Handler Methods

        #region Layer Info Tabs Event Handler Methods
        private void tabItemLayerInfo_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the layer info tab is hidden and a vector layer is loaded, the control switches
            // to the third tab, which ShowPlacemarks also selects for point layers.
            if (tabItemLayerInfo.Visibility != Visibility.Visible && CurrentVectorLayerPreviewInfo != null)
            {
                tabControlLayerInfo.SelectedIndex = 2;
            }
        }

        private void tabItemLocations_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (tabItemLayerInfo.Visibility != Visibility.Visible && tabItemLocations.Visibility == Visibility.Visible
            && CurrentVectorLayerPreviewInfo != null)
            {
                tabControlLayerInfo.SelectedIndex = 2;
            }
        }

        private void buttonSaveComments_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String errMsg;

                // The file is rewritten layer by layer: read the document info to get the layer's
                // info block, change its comments, read that layer's data, then replace the layer
                // with both. An empty errMsg means each read succeeded.
                TordaraDocumentInfo tordaraDocumentInfo = TordaraRead.ReadTordaraDocumentInfoSection(CurrentDataLayerPreviewInfo.Filename, out errMsg);
                if (errMsg.Length == 0)
                {
                    TordaraLayerInfo tordaraLayerInfo = tordaraDocumentInfo.DataLayers[CurrentDataLayerPreviewInfo.LayerIndex];
                    tordaraLayerInfo.Comments = LayerComments;
                    TordaraLayerData tordaraLayerData = TordaraRead.ReadTordaraLayerDataSection(CurrentDataLayerPreviewInfo.Filename, CurrentDataLayerPreviewInfo.LayerIndex, tordaraDocumentInfo, out errMsg);
                    if (errMsg.Length == 0)
                    {
                        VelroRa.HelperCode.TordaraAlter.ReplaceLayer(CurrentDataLayerPreviewInfo.Filename, CurrentDataLayerPreviewInfo.LayerIndex, tordaraLayerInfo, tordaraLayerData);
                        // Hiding the button marks the comments as saved; OnLayerCommentsChanged
                        // shows it again on the next edit.
                        buttonSaveComments.Visibility = Visibility.Hidden;
                        return;
                    }
                }

                // Reached when either read reported an error; the last error message is shown.
                MessageBox.Show("Problem saving the comments!" + Environment.NewLine + errMsg);
            }
            catch (Exception e1)
            {
                MessageBox.Show("Problem saving the comments!" + Environment.NewLine + e1.Message);
            }

        }
        #endregion Layer Info Tabs Event Handler Methods
        #region StackPanel Cursor Event Handler Methods
        private void stackPanelMapperCursor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The cursor panel overlays the map, so each mouse event on it is re-raised on the map
            // control to keep panning, zooming and selecting working under the panel.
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
        #endregion StackPanel Cursor Event Handler Methods

        #region Printing Routine

        private void PrintCommandHandler(Object sender, ExecutedRoutedEventArgs e)
        {
            // PrintTemplatesFolder already shows its own message when the folder is missing, so
            // this only returns.
            if (PrintTemplatesFolder.Length == 0) return;
            System.Windows.Documents.FixedDocument fixedDoc = GetFixedDocument();
            WindowReport print = new WindowReport(fixedDoc) { WindowState = WindowState.Maximized };
            print.Show();
        }

        private void PrintCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Printing needs a raster, since the page is built from the raster preview's names and
            // its statistics.
            e.CanExecute = CurrentRasterStore != null;
        }

        #region TordaRa/PCTv selection event handlers
        /// <summary>
        /// Registered on the vector preview property; it reloads placemarks for the new vector
        /// layer.
        /// </summary>
        public static void OnCurrentDataLayerPreviewInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowMain)d).CurrentVectorLayerPreviewInfoChange();
        }  
        #endregion TordaRa/PCTv selection event handlers

        #region Event responses for dependency property changes
        public static void OnCurrentPlacemarksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowMain)d).ShowPlacemarks((List<Placemark>)e.NewValue, (PctvLayerPreviewInfo)((WindowMain)d).CurrentVectorLayerPreviewInfo);
        }

        public static void OnSelectedPlacemarksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowMain)d).SelectedPlacemarksChanged();
        }

        public static void OnSelectedLocationDataTableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowMain)d).SelectedLocationDataTableChanged();
        }

        public static void OnLayerCommentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The Save button is shown only when the edited text differs from the stored comments
            // after trimming; ShowRasterStore sets LayerComments to that same trimmed text, so a
            // freshly loaded layer starts with the button hidden.
            if (((String)e.NewValue) == ((WindowMain)d).CurrentRasterStore.Comments.Trim())
            {
                ((WindowMain)d).buttonSaveComments.Visibility = Visibility.Hidden;
            }
            else
            {
                ((WindowMain)d).buttonSaveComments.Visibility = Visibility.Visible;
            }
        }
        #endregion Event responses for dependency property changes
        #endregion Printing Routine

        #region Custom Dependency Properties
        public GradedColorScale CurrentColorScaler { get; set; }

        public List<String> HeadersOfEditableColumns
        {
            get { return (List<String>)GetValue(HeadersOfEditableColumnsProperty); }
            set { SetValue(HeadersOfEditableColumnsProperty, value); }
        }

        public Boolean AllowGinPreferredExport
        {
            get { return (Boolean)GetValue(AllowGinPreferredExportProperty); }
            set { SetValue(AllowGinPreferredExportProperty, value); }
        }

        public ILayerPreviewInfo CurrentDataLayerPreviewInfo
        {
            get { return (ILayerPreviewInfo)GetValue(CurrentDataLayerPreviewInfoProperty); }
            set { SetValue(CurrentDataLayerPreviewInfoProperty, value); }
        }

        public ILayerPreviewInfo CurrentVectorLayerPreviewInfo
        {
            get { return (ILayerPreviewInfo)GetValue(CurrentVectorLayerPreviewInfoProperty); }
            set { SetValue(CurrentVectorLayerPreviewInfoProperty, value); }
        }

        public ObservableCollection<MapStat> MapInfo
        {
            get { return (ObservableCollection<MapStat>)GetValue(MapInfoProperty); }
            set { SetValue(MapInfoProperty, value); }
        }

        public GlobalProperties Settings
        {
            get { return (GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public String PrintTemplatesFolder
        {
            get
            {
                // The templates folder is looked up beside the directory holding the running
                // assembly, one level up. Each read when the folder is missing shows the message
                // box again.
                String folder = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "VA Resources\\Resources\\PrintTemplates");
                if (Directory.Exists(folder))
                    return folder;

                MessageBox.Show("There is a problem with your print templates. You may need to download the latest VA Resources module...");
                return String.Empty;
            }
        }


        public RasterStore CurrentRasterStore
        {
            get { return (RasterStore)GetValue(CurrentRasterStoreProperty); }
            set { SetValue(CurrentRasterStoreProperty, value); }
        }

        public List<Placemark> CurrentPlacemarks
        {
            get { return (List<Placemark>)GetValue(CurrentPlacemarksProperty); }
            set { SetValue(CurrentPlacemarksProperty, value); }
        }

        public List<Placemark> SelectedPlacemarks
        {
            get { return (List<Placemark>)GetValue(SelectedPlacemarksProperty); }
            set { SetValue(SelectedPlacemarksProperty, value); }
        }

        public DataTable SelectedLocationDataTable
        {
            get { return (DataTable)GetValue(SelectedLocationDataTableProperty); }
            set { SetValue(SelectedLocationDataTableProperty, value); }
        }

        public Boolean ShowCoordsAsUtm
        {
            get { return (Boolean)GetValue(ShowCoordsAsUtmProperty); }
            set { SetValue(ShowCoordsAsUtmProperty, value); }
        }
        
        public Point CursorLocation
        {
            get { return (Point)GetValue(CursorLocationProperty); }
            set { SetValue(CursorLocationProperty, value); }
        }

        public String CursorValue
        {
            get { return (String)GetValue(CursorValueProperty); }
            set { SetValue(CursorValueProperty, value); }
        }

        public String LayerComments
        {
            get { return (String)GetValue(LayerCommentsProperty); }
            set { SetValue(LayerCommentsProperty, value); }
        }

        public ObservableCollection<HistogramBin> HistogramBins
        {
            get { return (ObservableCollection<HistogramBin>)GetValue(HistogramBinsProperty); }
            set { SetValue(HistogramBinsProperty, value); }
        } 
        #endregion Custom Dependency Properties

        #region Public Methods

        /// <summary>
        /// Converts window mouse coordinates to "real world" values.
        /// </summary>
        /// <param name="location">Point describing mouse location within the window.</param>
        public void SetLocationView(Point location)
        {
            // A loaded raster takes precedence over a vector layer for the cursor readout; with
            // neither loaded the panel is hidden.
            if (CurrentRasterStore != null)
            {
                stackPanelMapperCursor.Visibility = Visibility.Visible;
                if (ShowCoordsAsUtm) // UTM
                {
                    CursorLocation = location;
                }
                else // LL
                {
                    // The zone string joins zone number and hemisphere letter, for example 14 and
                    // "N" give "14N"; the raster's own zone is used here, the map's zone in the
                    // vector case.
                    CursorLocation = CommonLib.HelperCode.CoordsConvert.ConvertUtmToLl(location, CurrentRasterStore.UTMZone.ToString() + CurrentRasterStore.UTMNS);
                }

                // The value under the cursor is read from the raster using the map coordinates,
                // not the displayed ones, so it is correct in both display modes.
                CursorValue = RasterMorphs.GetRasterDisplayValue(CurrentRasterStore, location);
            }
            else if (CurrentVectorLayerPreviewInfo != null)
            {
                stackPanelMapperCursor.Visibility = Visibility.Visible;
                if (ShowCoordsAsUtm) // UTM
                {
                    CursorLocation = location;
                }
                else // LL
                {
                    CursorLocation = CommonLib.HelperCode.CoordsConvert.ConvertUtmToLl(location, mapper.UTMZone.ToString() + mapper.UTMNS);
                }
            }
            else
                stackPanelMapperCursor.Visibility = Visibility.Hidden;
        }

        public int UtmZone
        {
            get { return _utmZone; }
            set { _utmZone = value; }
        }
        #endregion Public Methods
        #region Private Methods
        private void SelectLayer(ILayerPreviewInfo layerPreviewInfo)
        {            
            // The file extension decides how a preview is loaded; the comparison is upper-cased so
            // any letter case matches. Other extensions are ignored.
            if (Path.GetExtension(layerPreviewInfo.Filename).ToUpperInvariant() == ".TORDARA")
            {
                // Widening the left info column to a star width shows the statistics panel;
                // UnselectLayer collapses it to zero.
                MapInfoGridColumnLeft.Width = new GridLength(1, GridUnitType.Star);
                
                CurrentDataLayerPreviewInfo = layerPreviewInfo;

                String errMsg;
                CurrentRasterStore = TordaraRead.GetRasterStoreFromTordara((TordaraLayerPreviewInfo)layerPreviewInfo, out errMsg);
                UtmZone = CurrentRasterStore.UTMZone;

                ShowRasterStore(CurrentRasterStore);
            }
            else if (Path.GetExtension(layerPreviewInfo.Filename).ToUpperInvariant() == ".PCTV")
            {
                // Clearing the same preview first forces the change callback to fire twice,
                // clearing and then reloading the placemarks, so reselecting a vector layer
                // reloads it.
                if (CurrentVectorLayerPreviewInfo == layerPreviewInfo)
                {
                    CurrentVectorLayerPreviewInfo = null;
                }

                CurrentVectorLayerPreviewInfo = layerPreviewInfo;
            }
        }

        private void UnselectLayer(ILayerPreviewInfo layerPreviewInfo)
        {
            // Only the preview now shown is unloaded; unselecting any other layer leaves the map
            // as it is.
            if (CurrentDataLayerPreviewInfo == layerPreviewInfo)
            {
                if (Path.GetExtension(layerPreviewInfo.Filename).ToUpperInvariant() == ".TORDARA")
                {
                    CurrentRasterStore = null;
                    CurrentDataLayerPreviewInfo = null;
                    // The stored zone is reset only when no vector layer still needs it.
                    if (CurrentVectorLayerPreviewInfo == null)
                        UtmZone = -1;

                    mapper.DeleteAllRasterLayers();

                    MapInfoGridColumnLeft.Width = new GridLength(0);
                    mapHistoChart.Visibility = Visibility.Hidden;
                }
            }
            else if (CurrentVectorLayerPreviewInfo == layerPreviewInfo)
            {
                if (Path.GetExtension(layerPreviewInfo.Filename).ToUpperInvariant() == ".PCTV")
                {
                    CurrentVectorLayerPreviewInfo = null;
                    if (CurrentRasterStore == null)
                        UtmZone = -1;
                }
            }

            // With no layers left, the map's zone goes back to -1 so the next layer can set its
            // own zone, as ShowPlacemarks does when it finds -1.
            if (CurrentDataLayerPreviewInfo == null && CurrentVectorLayerPreviewInfo == null)
                mapper.UTMZone = -1;

        }

        private void CurrentVectorLayerPreviewInfoChange()
        {
            // The selection is cleared before the placemarks load, so ShowPlacemarks finds no
            // selection, highlights nothing, and zooms to the full extent of the new layer.
            SelectedPlacemarks = null;
            if (CurrentVectorLayerPreviewInfo == null)
            {
                CurrentPlacemarks = null;
            }
            else
            {
                // Assigning CurrentPlacemarks fires its callback, which draws the shapes.
                CurrentPlacemarks = PctvRead.GetPlacemarks(CurrentVectorLayerPreviewInfo.Filename, CurrentVectorLayerPreviewInfo.GrowerName, CurrentVectorLayerPreviewInfo.FarmName, CurrentVectorLayerPreviewInfo.FieldName, CurrentVectorLayerPreviewInfo.SeasonName, CurrentVectorLayerPreviewInfo.LayerName);
                if (CurrentVectorLayerPreviewInfo.LayerName == "JD Cotton Bale Locations")
                {
                    HeadersOfEditableColumns = new List<String> { "Gin Client ID", "Farm", "Field", "Variety" };
                    AllowGinPreferredExport = true;
                }
                else
                    HeadersOfEditableColumns = new List<String>();

            }            
        }


        private void ShowRasterStore(RasterStore rasterStore)
        {
            // The window is disabled with a wait cursor while the raster is drawn and listed on
            // the UI thread; the histogram itself is built later in the background.
            Cursor = Cursors.Wait;
            this.IsEnabled = false;

            AddRasterToMap(rasterStore);

            ShowRasterInfo(rasterStore);

            tabControlLayerInfo.SelectedIndex = 0;
            // Comments are trimmed here to match the comparison in OnLayerCommentsChanged.
            LayerComments = rasterStore.Comments.Trim();

            CreateRasterHistogram(rasterStore);

            mapper.ZoomToFullExtent();

            this.IsEnabled = true;
            Cursor = Cursors.Arrow;
        }


        private void ShowPlacemarks(List<Placemark> placemarks, PctvLayerPreviewInfo layerPreviewInfo)
        {
            // A null list means the vector layer was unloaded: its shapes are removed, and the
            // map's zone is reset only if no raster still uses it.
            if (placemarks == null)
            {
                if (CurrentRasterStore == null)
                    mapper.UTMZone = -1;

                Console.WriteLine("mapper.DeleteInteractiveVectorLayer");

                mapper.DeleteAllInteractiveVectorLayers();

                return;
            }

            // A zone of -1 means no layer has set one yet, so the zone comes from the placemarks'
            // centre point, and the hemisphere from its latitude sign; a centre at latitude -33.9
            // gives "S".
            if (mapper.UTMZone == -1)
            {
                Point location = PctvRead.GetCenterPointFromPlacemarks(placemarks);
                mapper.UTMZone = CoordsConvert.GetUtmZone(location);
                mapper.UTMNS = location.Y < 0 ? "S" : "N";
            }

            // Placemarks are grouped by the full type name of their geometry, for example three
            // polygons and five points give two groups; each group is drawn by its own case below.
            Dictionary<string, List<Placemark>> intersect = new Dictionary<string, List<Placemark>>();

            foreach (Placemark p in placemarks)
            {
                if (intersect.ContainsKey(p.Geometry.GetType().ToString()))
                {
                    intersect[p.Geometry.GetType().ToString()].Add(p);
                }
                else
                {
                    intersect.Add(p.Geometry.GetType().ToString(), new List<Placemark> { p });
                }

            }

            // One counter is shared by reference across both shape builders.
            int i = 0;
            foreach (String geomType in intersect.Keys)
            {
                switch (geomType)
                {
                    case "SharpKml.Dom.Polygon":
                        // All polygons go into one interactive layer named "fields", replacing any
                        // earlier one.
                        List<ShapePolyLineWithHoles> shapePolygons = PctvRead.CreatePolygonShapes(intersect[geomType], layerPreviewInfo.ShowLabels, ref _utmZone, ref i);
                        mapper.SetInteractivePolygons("fields", shapePolygons);
                        break;

                    case "SharpKml.Dom.Point":
                        List<Placemark> points = intersect[geomType];
                        List<ShapeCircle> shapePoints = PctvRead.CreatePoints(points, layerPreviewInfo.SelectedAttribute, layerPreviewInfo.ShowLabels, layerPreviewInfo.ColorScaleAttribute, layerPreviewInfo.UseColorScale, ref _utmZone, ref i);
                        // Highlighting relies on shapePoints matching points index for index. Each
                        // selected point gets a yellow outline two units wide; unselected points
                        // keep what CreatePoints gave them.
                        if (SelectedPlacemarks != null && SelectedPlacemarks.Count > 0)
                        {
                            var itemsSelected = new List<Boolean>(points.Count);
                            foreach (Placemark p in points)
                            {
                                itemsSelected.Add(SelectedPlacemarks.Contains(p));                                
                            }
                            for (int ii = 0; ii < points.Count; ii++)
                            {
                                if (itemsSelected[ii])
                                {
                                    shapePoints[ii].BoundaryBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
                                    shapePoints[ii].BoundaryWidth = 2;
                                }
                            }
                        }
                        // Points go into one interactive layer named "points", and the info tabs
                        // switch to the third tab.
                        mapper.SetInteractiveShapes("points", new List<IShape>(shapePoints));

                        tabControlLayerInfo.SelectedIndex = 2;
                        break;

                    default:
                        // Any other geometry type only shows a message, and its placemarks are not
                        // drawn.
                        MessageBox.Show("The type '" + geomType + "' has not yet been implemented...");
                        break;

                }
            }

            // The view zooms to full extent only when nothing is selected, so redraws after a
            // selection change keep the user's current view.
            if (SelectedPlacemarks == null || SelectedPlacemarks.Count == 0)
                mapper.ZoomToFullExtent();
        }


        public void AddRasterToMap(RasterStore rasterStore)
        {
            // Existing rasters are removed first so only one raster is shown, and the map takes
            // the raster's zone and hemisphere before the image is added.
            mapper.DeleteAllRasterLayers();
            mapper.UTMNS = rasterStore.UTMNS;
            mapper.UTMZone = rasterStore.UTMZone;

            // A thematic image is built when the raster's discrete color tables are valid,
            // otherwise a continuous color ramp is used.
            if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore))
            {
                mapper.AddRasterData(rasterStore.RasterName, rasterStore.Envelope, BitmapHelpers.CreateBitmapUsingThematicColors(rasterStore));
            }
            else
            {
                mapper.AddRasterData(rasterStore.RasterName, rasterStore.Envelope, BitmapHelpers.CreateBitmapUsingContinuousColors(rasterStore));
            }
        }

        #region Information Generation
        private void ShowRasterInfo(RasterStore rasterStore)
        {
            // A null raster clears the statistics list.
            if (rasterStore == null)
            {
                MapInfo = null;
                return;
            }

            ObservableCollection<MapStat> cMapInfo = new ObservableCollection<MapStat>();

            // Each value conversion below writes the matching unit suffix into this variable by
            // reference, so it is read only after a conversion has set it.
            string unit = String.Empty;

            // Area is cell count times cell width times cell height, in square metres, then
            // converted to the chosen area unit. Example: 10,000 cells of 2 m by 2 m give 40,000
            // square metres.
            Double area = rasterStore.ZStatistics.Count * rasterStore.CellWidth * rasterStore.CellHeight;
            Double areaRev = Units.SquareMeters2ChosenAreaUnits(area);

            cMapInfo.Add(new MapStat("Layer name", CurrentDataLayerPreviewInfo.LayerName));
            cMapInfo.Add(new MapStat("Field name", CurrentDataLayerPreviewInfo.FieldName));
            cMapInfo.Add(new MapStat("Season", CurrentDataLayerPreviewInfo.SeasonName));

            // The activity date is listed only when both bounds differ from the DateTime minimum
            // and maximum; when start and end share the same day of the year one date is shown,
            // otherwise a start - end range.
            if (rasterStore.ActivityPeriodStart > DateTime.MinValue && rasterStore.ActivityPeriodEnd < DateTime.MaxValue)
            {
                DateTime d = rasterStore.ActivityPeriodStart;
                cMapInfo.Add(d.DayOfYear == rasterStore.ActivityPeriodEnd.DayOfYear ?
                new MapStat("Activity date", rasterStore.ActivityPeriodStart.ToShortDateString()) :
                new MapStat("Activity date", rasterStore.ActivityPeriodStart.ToShortDateString() + " - " + rasterStore.ActivityPeriodEnd.ToShortDateString()));
            }



            // Without a data index the raster is treated as continuous and gets summary
            // statistics; with one, each class label gets the area of its cells.
            if (rasterStore.DataIndex == null || rasterStore.DataIndex.Count == 0)
            {

                cMapInfo.Add(new MapStat("Min", Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(rasterStore.ZStatistics.Minimum, rasterStore.DataUnits, ref unit), 2) + unit));
                cMapInfo.Add(new MapStat("Mean", Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(rasterStore.ZStatistics.Mean, rasterStore.DataUnits, ref unit), 2) + unit));
                // Mode starts as a placeholder; CreateRasterHistogram replaces it in place once
                // the bins are ready.
                cMapInfo.Add(new MapStat("Mode", "Calculating..."));
                cMapInfo.Add(new MapStat("Max", Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(rasterStore.ZStatistics.Maximum, rasterStore.DataUnits, ref unit), 2) + unit));
                cMapInfo.Add(new MapStat("SD", Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(rasterStore.ZStatistics.StandardDeviation, rasterStore.DataUnits, ref unit), 2) + unit));
                // CV is stored as a fraction and shown as a percent with two decimals, for example
                // 0.1234 becomes "12.34%".
                cMapInfo.Add(new MapStat("CV", (100*rasterStore.ZStatistics.CoefficientOfVariance).ToString("F2") + "%"));
                // Total is the mean value times the converted area; a mean of 5 over 4 area units
                // gives 20 with the value's unit.
                cMapInfo.Add(new MapStat("Total", Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(rasterStore.ZStatistics.Mean, rasterStore.DataUnits, ref unit) * areaRev, 2) + unit));
            }
            else
            {
                // Cells are counted per distinct non-null value, and a class label is listed only
                // when its value occurs in the grid.
                var counts = GridHelpers.GetDistinctNonNullGridValuesWithCount(rasterStore.GetGrid(), rasterStore.NullValue);
                foreach (KeyValuePair<String, Double> kvp in rasterStore.DataIndex)
                {
                    if (counts.ContainsKey(kvp.Value))
                    {
                        var thisArea = counts[kvp.Value] * rasterStore.CellWidth * rasterStore.CellHeight;
                        cMapInfo.Add(new MapStat(kvp.Key, Math.Round(Units.SquareMeters2ChosenAreaUnits(thisArea), 2) + " " + Units.CurrentAreaUnitAbbreviation()));
                    }
                }
            }
            cMapInfo.Add(new MapStat("Total Area", Math.Round(areaRev, 2) + " " + Units.CurrentAreaUnitAbbreviation()));

            MapInfo = cMapInfo;

        }

        /// <summary>
        /// Builds the same rows as ShowRasterInfo, but each row also carries a second value for the
        /// cells the region selector has selected, taken from its statistics and value counts.
        /// </summary>
        private void ShowRasterInfoExtended(RasterStore rasterStore, ctrlRegionSelector regionSelector)
        {
            var resultStats = regionSelector.SelectionStats;
            var unit = String.Empty;
            ObservableCollection<MapStat> cMapInfo = new ObservableCollection<MapStat>();

            var area = rasterStore.ZStatistics.Count * rasterStore.CellWidth * rasterStore.CellHeight;
            var areaRev = Units.SquareMeters2ChosenAreaUnits(area);

            // The selected area uses the selection's cell count with the raster's cell size, the
            // same way the whole-raster area is computed.
            var resultsArea = resultStats.Count * rasterStore.CellWidth * rasterStore.CellHeight;
            var resultsAreaRev = Units.SquareMeters2ChosenAreaUnits(resultsArea);

            cMapInfo.Add(new MapStat("Layer name", CurrentDataLayerPreviewInfo.LayerName));
            cMapInfo.Add(new MapStat("Field name", CurrentDataLayerPreviewInfo.FieldName));
            cMapInfo.Add(new MapStat("Season", CurrentDataLayerPreviewInfo.SeasonName));

            if (rasterStore.ActivityPeriodStart > DateTime.MinValue && rasterStore.ActivityPeriodEnd < DateTime.MaxValue)
            {
                DateTime d = rasterStore.ActivityPeriodStart;
                cMapInfo.Add(d.DayOfYear == rasterStore.ActivityPeriodEnd.DayOfYear
                ? new MapStat("Activity date", rasterStore.ActivityPeriodStart.ToShortDateString())
                : new MapStat("Activity date", rasterStore.ActivityPeriodStart.ToShortDateString() + " - " + rasterStore.ActivityPeriodEnd.ToShortDateString()));
            }

            if (rasterStore.DataIndex == null || rasterStore.DataIndex.Count == 0)
            {

                cMapInfo.Add(new MapStat("Min",
                            Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(rasterStore.ZStatistics.Minimum, rasterStore.DataUnits, ref unit), 2) + unit,
                            Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(resultStats.Minimum, rasterStore.DataUnits, ref unit), 2) + unit));
                cMapInfo.Add(new MapStat("Mean",
                            Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(rasterStore.ZStatistics.Mean, rasterStore.DataUnits, ref unit), 2) + unit,
                            Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(resultStats.Mean, rasterStore.DataUnits, ref unit), 2) + unit));
                cMapInfo.Add(new MapStat("Mode", "Calculating...", "Calculating..."));
                cMapInfo.Add(new MapStat("Max",
                            Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(rasterStore.ZStatistics.Maximum, rasterStore.DataUnits, ref unit), 2) + unit,
                            Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(resultStats.Maximum, rasterStore.DataUnits, ref unit), 2) + unit));
                cMapInfo.Add(new MapStat("SD",
                            Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(rasterStore.ZStatistics.StandardDeviation, rasterStore.DataUnits, ref unit), 2) + unit,
                            Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(resultStats.StandardDeviation, rasterStore.DataUnits, ref unit), 2) + unit));
                // The whole-raster CV is formatted with two fixed decimals, the selected CV is
                // rounded to two places, so a value such as 12.5 shows as "12.50%" and "12.5%".
                cMapInfo.Add(new MapStat("CV", (100 * rasterStore.ZStatistics.CoefficientOfVariance).ToString("F2") + "%", Math.Round(100 * resultStats.CoefficientOfVariance, 2) + "%"));
                cMapInfo.Add(new MapStat("Total",
                            Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(rasterStore.ZStatistics.Mean, rasterStore.DataUnits, ref unit) * areaRev, 2) + unit,
                            Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(resultStats.Mean, rasterStore.DataUnits, ref unit) * resultsAreaRev, 2) + unit));
            }
            else
            {
                var counts = GridHelpers.GetDistinctNonNullGridValuesWithCount(rasterStore.GetGrid(), rasterStore.NullValue);
                var resultsCounts = regionSelector.SelectedValueCounts;
                foreach (KeyValuePair<String, Double> kvp in rasterStore.DataIndex)
                {
                    if (counts.ContainsKey(kvp.Value))
                    {
                        var thisArea = counts[kvp.Value] * rasterStore.CellWidth * rasterStore.CellHeight;

                        // A class with no selected cells gets a row with only its whole-raster
                        // area.
                        if (resultsCounts.ContainsKey(kvp.Value))
                        {
                            var resultsArea0 = resultsCounts[kvp.Value] * rasterStore.CellWidth * rasterStore.CellHeight;
                            cMapInfo.Add(new MapStat(kvp.Key, Math.Round(Units.SquareMeters2ChosenAreaUnits(thisArea), 2) + " " + Units.CurrentAreaUnitAbbreviation(), Math.Round(Units.SquareMeters2ChosenAreaUnits(resultsArea0), 2) + " " + Units.CurrentAreaUnitAbbreviation()));
                        }
                        else
                        {
                            cMapInfo.Add(new MapStat(kvp.Key, Math.Round(Units.SquareMeters2ChosenAreaUnits(thisArea), 2) + " " + Units.CurrentAreaUnitAbbreviation()));
                        }
                            
                    }
                }
            }
            cMapInfo.Add(new MapStat("Total Area", Math.Round(areaRev, 2) + " " + Units.CurrentAreaUnitAbbreviation(), Math.Round(resultsAreaRev, 2) + " " + Units.CurrentAreaUnitAbbreviation()));

            MapInfo = cMapInfo;

        }


        private void CreateRasterHistogram(RasterStore rasterStore)
        {
            // The chart stays hidden until bins are ready, and is never shown for the excluded
            // data type or a raster with no cells.
            mapHistoChart.Visibility = Visibility.Hidden;

            if (rasterStore.RasterDataType != RasterDataTypes.RapidAppliedSpatialJoinSeries && rasterStore.ZStatistics.Count > 0)
            {
                Stopwatch stoppy = new Stopwatch();
                stoppy.Start();

                // Bins are computed on a worker thread; the completion handler runs back on the UI
                // thread, where it may touch controls and MapInfo.
                BackgroundWorker bw = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                };

                bw.RunWorkerCompleted += (sender, e) =>
                {
                    // The completed bins feed the chart, which SelectionChanged later copies to
                    // build the selected-cells histogram.
                    mapHistoChart.DataLegendBins = (ObservableCollection<HistogramBin>)e.Result;
                    mapHistoChart.Visibility = Visibility.Visible;
                    mapper.ZoomToFullExtent();
                    stoppy.Stop();
                    Console.WriteLine("CreateRasterHistogram: " + stoppy.Elapsed.TotalSeconds);
                    // The "Mode" placeholder row is replaced at the same index so row order in the
                    // list is kept.
                    MapStat mapStat = MapInfo.Where<MapStat>(m => m.Attribute == "Mode").FirstOrDefault<MapStat>();
                    if (mapStat != null)
                    {
                        Int32 index = MapInfo.IndexOf(mapStat);
                        MapInfo.Remove(mapStat);
                        MapStat mStat = new MapStat("Mode", MakeHistogramBins.GetModeFromHistogramBins(mapHistoChart.DataLegendBins, rasterStore));
                        MapInfo.Insert(index, mStat);
                    }
                };
                bw.ProgressChanged += (sender, e) =>
                {
                };
                bw.DoWork += (sender, e) =>
                {
                    // The worker captures the rasterStore parameter, not CurrentRasterStore, so a
                    // smoothed store passed in is the one binned.
                    ObservableCollection<HistogramBin> histogramBins = MakeHistogramBins.MakeBins(rasterStore);
                    e.Result = histogramBins;
                };

                bw.RunWorkerAsync();

            }
        }
        #endregion Information Generation

        public void SelectionChanged()
        {
            // Null selection statistics mean nothing is selected: plain statistics, a fully opaque
            // main chart and a hidden selected-cells chart.
            if (regionSelectorTool.SelectionStats == null)
            {
                ShowRasterInfo(CurrentRasterStore);
                mapHistoChart.Opacity = 1.0;
                mapHistoChartSelected.Visibility = Visibility.Hidden;
            }
            else
            {
                ShowRasterInfoExtended(CurrentRasterStore, regionSelectorTool);
                if (CurrentRasterStore.RasterDataType != RasterDataTypes.RapidAppliedSpatialJoinSeries)
                {
                    if (regionSelectorTool.ListOfSelectedValues.Count > 0)
                    {
                        // The selected histogram is built by copying the full histogram's bins and
                        // filling them with the selected values, each weighted by one cell's area,
                        // so both share the same bin edges.
                        ExtendedHistogramBins = MakeHistogramBins.CopyAndFillExistingDataLegendBins(mapHistoChart.DataLegendBins, regionSelectorTool.ListOfSelectedValues, CurrentRasterStore.CellHeight * CurrentRasterStore.CellWidth);

                        MapStat mapStat = MapInfo.Where<MapStat>(m => m.Attribute == "Mode").FirstOrDefault<MapStat>();
                        if (mapStat != null)
                        {
                            Int32 index = MapInfo.IndexOf(mapStat);
                            MapInfo.Remove(mapStat);
                            // The Mode row gets two values: the full histogram's mode and the
                            // selected histogram's mode.
                            MapStat mStat = new MapStat("Mode", MakeHistogramBins.GetModeFromHistogramBins(mapHistoChart.DataLegendBins, CurrentRasterStore), MakeHistogramBins.GetModeFromHistogramBins(ExtendedHistogramBins, CurrentRasterStore));
                            MapInfo.Insert(index, mStat);
                        }
                    }
                    else
                    {
                        ExtendedHistogramBins = null;
                    }
                    // The main chart is dimmed to half opacity with the selected chart drawn over
                    // it, and both share one y range so their bar heights compare directly.
                    mapHistoChart.Opacity = 0.5;
                    mapHistoChartSelected.DataLegendBins = ExtendedHistogramBins;
                    mapHistoChartSelected.MaxYRange = mapHistoChart.MaxYRange;
                    mapHistoChartSelected.Visibility = Visibility.Visible;
                }
            }
        }


        private void SelectAllLocations()
        {
            if (CurrentVectorLayerPreviewInfo != null)
            {
                var placemarkList = new List<Placemark>();
                // Only Point geometries can be selected; polygons are never added.
                foreach (Placemark p in CurrentPlacemarks)
                {
                    if (p.Geometry.GetType() == typeof(SharpKml.Dom.Point))
                    {
                        placemarkList.Add(p);
                    }
                }
                SelectedPlacemarks = placemarkList;
                ShowPlacemarks(CurrentPlacemarks, (PctvLayerPreviewInfo)CurrentVectorLayerPreviewInfo);
            }

        }

        private void SelectNoLocations()
        {
            if (CurrentVectorLayerPreviewInfo != null)
            {
                // Setting null clears the points table through the property callback; the redraw
                // removes the highlights.
                SelectedPlacemarks = null;
                ShowPlacemarks(CurrentPlacemarks, (PctvLayerPreviewInfo)CurrentVectorLayerPreviewInfo);
            }
        }

        private void SelectInvertLocations()
        {
            // With no selection, inverting selects every point.
            if (SelectedPlacemarks == null)
            {
                SelectAllLocations();
            }
            else
                if (CurrentVectorLayerPreviewInfo != null)
            {
                var placemarkList = new List<Placemark>();
                // The new selection holds every point not now selected; for example five points
                // with two selected give the other three.
                foreach (Placemark p in CurrentPlacemarks)
                {
                    if (p.Geometry.GetType() == typeof(SharpKml.Dom.Point) && !SelectedPlacemarks.Contains(p))
                    {
                        placemarkList.Add(p);
                    }
                }
                SelectedPlacemarks = placemarkList;
                ShowPlacemarks(CurrentPlacemarks, (PctvLayerPreviewInfo)CurrentVectorLayerPreviewInfo);
            }

        }

        private void ApplySelectionToLocations(List<Point> boundary, MouseButton pressedButton, ModifierKeys keyDown)
        {
            if (CurrentVectorLayerPreviewInfo != null)
            {

                // The selection starts as a copy of the current one, so the old list is never
                // edited, and assigning the new list fires the change callback.
                var locationsList = SelectedPlacemarks == null ? new List<Placemark>() : new List<Placemark>(SelectedPlacemarks);
                foreach (Placemark p in CurrentPlacemarks)
                {
                    if (p.Geometry.GetType() == typeof(SharpKml.Dom.Point))
                    {
                        SharpKml.Base.Vector vector = ((SharpKml.Dom.Point)p.Geometry).Coordinate;
                        // Placemark coordinates are longitude and latitude, so each point is
                        // converted to UTM in the map's zone to compare with the boundary, which
                        // is in map coordinates.
                        Point pt = CoordsConvert.ConvertLlToUtm(new Point(vector.Longitude, vector.Latitude), mapper.UTMZone);
                        if (PolygonMath.PointInPolygon(boundary, pt))
                        {
                            // Inside the boundary, no modifier, Shift, or any other combination
                            // adds the point, while Control alone removes it.
                            if (keyDown == ModifierKeys.None || keyDown == ModifierKeys.Shift)
                            {
                                if (!locationsList.Contains(p))
                                {
                                    locationsList.Add(p);
                                }
                            }
                            else if (keyDown == ModifierKeys.Control)
                            {
                                if (locationsList.Contains(p))
                                {
                                    locationsList.Remove(p);
                                }
                            }
                            else if (!locationsList.Contains(p))
                            {
                                locationsList.Add(p);
                            }

                        }
                        else if (keyDown != ModifierKeys.Control && keyDown != ModifierKeys.Shift)
                        {
                            if (locationsList.Contains(p))
                            {
                                locationsList.Remove(p);
                            }

                        }

                    }
                }

                SelectedPlacemarks = locationsList;

                ShowPlacemarks(CurrentPlacemarks, (PctvLayerPreviewInfo)CurrentVectorLayerPreviewInfo);
            }
        }

        private void SelectAllLocationsInPointsTable()
        {
            if (CurrentVectorLayerPreviewInfo != null)
            {
            }
        }


        private void SelectedPlacemarksChanged()
        {
            if (SelectedPlacemarks == null || SelectedPlacemarks.Count == 0)
            {
                SelectedLocationDataTable = null;
            }
            else
            {
                // Columns come from the selected placemarks' attribute names, with blank or
                // whitespace names dropped.
                List<String> headers = PctvRead.GetAttributeNamesFromPlacemarks(SelectedPlacemarks).Where(a => !String.IsNullOrWhiteSpace(a)).ToList();

                DataTable dt = new DataTable();
                foreach (String s in headers)
                {
                    DataColumn dc = new DataColumn(s);
                    dt.Columns.Add(dc);
                }
                foreach (Placemark p in SelectedPlacemarks)
                {
                    DataRow dr = dt.NewRow();
                    foreach (SharpKml.Dom.Data d in p.ExtendedData.Data)
                    {
                        // Data items whose name has no column, such as those with blank names, are
                        // skipped.
                        if (dt.Columns.Contains(d.Name))
                        {
                            dr[d.Name] = d.Value;
                        }
                    }
                    // One row per placemark in list order; the grid's delete handler depends on
                    // that order.
                    dt.Rows.Add(dr);
                }
                // Columns are created as text, then converted to the best-fitting type for sorting
                // and display.
                dt = dt.InferBestTypeColumns();

                SelectedLocationDataTable = dt;
            }
        }

        private void SelectedLocationDataTableChanged()
        {
            if (SelectedLocationDataTable == null || SelectedLocationDataTable.Rows.Count == 0)
            {
                // An empty or missing table gives the grid a new empty table, not null.
                pointsGrid.PointsDataTable = new DataTable();
            }
            else
            {
                pointsGrid.PointsDataTable = SelectedLocationDataTable;
            }
        }
        #endregion Private Methods

        private FixedDocument GetFixedDocument()
        {
            FixedDocument fixedDocument = new FixedDocument();

            // Page size depends on the page type; the same sizes are repeated in GetFixedPage and
            // must be kept in step. For any other page type the paginator keeps its default size.
            switch (Settings.PageType)
            {
                case PageTypes.passport:
                    fixedDocument.DocumentPaginator.PageSize = new Size(793.6992, 1122.5184);
                    break;
                case PageTypes.portrait:
                    fixedDocument.DocumentPaginator.PageSize = new Size(816, 1056);
                    break;
            }

            PageContent pageContent = new PageContent();
            fixedDocument.Pages.Add(pageContent);

            // The page holds a snapshot of the map as shown now, the full histogram's bins and the
            // current statistics list.
            BitmapSource bitmap = mapper.SnapShot;

            ((IAddChild)pageContent).AddChild(GetFixedPage(1, CurrentDataLayerPreviewInfo, new ctrlContent(bitmap, mapHistoChart.DataLegendBins, MapInfo, false)));

            return fixedDocument;
        }

        /// <summary>
        /// Loads a page template from XAML and binds it to a PageData holding page size, 50-unit
        /// margins, the layer's grower, farm, field and name, the custom logo and footer paths, and
        /// the body content.
        /// </summary>
        private FixedPage GetFixedPage(Int32 pageNumber, ILayerPreviewInfo layerPreview, ctrlContent pageContent)
        {
            PageData pageData = new PageData();

            switch (Settings.PageType)
            {
                case PageTypes.passport:
                    pageData.PageHeight = 1122.5184;
                    pageData.PageWidth = 793.6992;
                    break;
                case PageTypes.portrait:
                    pageData.PageHeight = 1056;
                    pageData.PageWidth = 816;
                    break;
            }
            pageData.PageMarginLeft = 50;
            pageData.PageMarginRight = 50;
            pageData.PageMarginTop = 50;
            pageData.PageMarginBottom = 50;

            pageData.Grower = layerPreview.GrowerName;
            pageData.Farm = layerPreview.FarmName;
            pageData.Field = layerPreview.FieldName;
            pageData.PageTitle = layerPreview.LayerName;
            pageData.PageNumber = pageNumber;
            pageData.CustomLogoPath = Settings.CustomLogoPath;
            pageData.CustomFooterPath = Settings.CustomFooterPath;

            pageData.BodyContent = pageContent;


            // The template file is the selected template's name plus ".xaml" in the templates
            // folder.
            String fileName = Path.Combine(PrintTemplatesFolder, Settings.SelectedPageTemplate + ".xaml");
            String directoryName = System.IO.Path.GetDirectoryName(fileName);

            //Load Page from XAML file
            FixedPage fixedPage;
            using (FileStream stream = File.OpenRead(fileName))
            {
                ParserContext context = new ParserContext();
                // The base URI is the template's own folder with a trailing backslash, so relative
                // paths inside the template resolve against that folder.
                context.BaseUri = new Uri(directoryName + "\\");
                fixedPage = (FixedPage)XamlReader.Load(stream, context);
            }
            // The template's bindings read from PageData through this data context.
            fixedPage.DataContext = pageData;
            return fixedPage;
        }

    }
}
