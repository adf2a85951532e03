/*
 * The window lets the user pick layers in a layer browser and loads each one's raster on a
 * background worker. Loaded layers are kept as an ordered list along with their statistics, and
 * every change to that list rebuilds two summary tables: one for measurement layers and one for
 * layers that carry a data index. Printing reads a XAML page template (loaded when the window
 * loads) to build a fixed document. Layer pages are created on the UI thread through progress
 * reports, summary pages are appended in 40-row slices, and the result opens in a report window.
 * Loading goes through a queue and an in-progress flag, so only one loading worker runs at a time;
 * a selection made meanwhile replaces the queue and is picked up when that worker completes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ClientLib;
using CommonLib.HelperCode.IO;
using MapLib;
using CommonLib.HelperCode;
using CommonWindows;
using ControlCommon;
using ControlTordaraLayerBrowser;
using System.ComponentModel;
using TordaraDdsMifConversions;
using Module_LayerReporter;
using Xceed.Wpf.Toolkit;
using VelroRa.HelperCode;
using VelroRa;
using System.Windows.Controls;
using System.Data;

namespace Module_LayerReporter
{
  /// <summary>
  /// Interaction logic for WindowMain.xaml
  /// </summary>
  public partial class WindowMain : Window
  {
    #region Routed events
    #region Routed commands
    /// <summary>
    /// Moves the selected layer one slot toward the top of the list. MovePageUpCommandHandler and
    /// MovePageUpCommandCanExecute below do the work.
    /// </summary>
    public static RoutedUICommand MovePageUpCommand =
      new RoutedUICommand("MovePageUpCommand", "MovePageUpCommand", typeof(WindowMain));

    /// <summary>
    /// Moves the selected layer one slot toward the bottom of the list. This order is also the
    /// order of the printed layer pages.
    /// </summary>
    public static RoutedUICommand MovePageDownCommand =
      new RoutedUICommand("MovePageDownCommand", "MovePageDownCommand", typeof(WindowMain));
    #endregion
    #endregion

    #region Properties
    /// <summary>
    /// The loaded layers, in display and print order. Assigning a new collection runs
    /// OnSelectedLayersPropertyChanged, which rebuilds the summaries and subscribes to the new
    /// collection's changes.
    /// </summary>
    public static readonly DependencyProperty SelectedLayersProperty = DependencyProperty.Register(
      "SelectedLayers",
      typeof(ObservableCollection<LayerHolder>),
      typeof(WindowMain),
      new FrameworkPropertyMetadata((ObservableCollection<LayerHolder>)null, OnSelectedLayersPropertyChanged));
    public ObservableCollection<LayerHolder> SelectedLayers
    {
      get { return (ObservableCollection<LayerHolder>)GetValue(SelectedLayersProperty); }
      set { SetValue(SelectedLayersProperty, value); }
    }

    /// <summary>
    /// Layer infos waiting to be loaded. Each selection event replaces this list, and AddLayers
    /// drains it into a private copy before it starts a worker.
    /// </summary>
    public List<ILayerPreviewInfo> AddLayerQueue { get; set; }

    public static void OnSelectedLayersPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((WindowMain)d).SelectedLayersPropertyChanged();
    }
    /// <summary>
    /// Runs only when a different collection is assigned. It rebuilds the summaries once for the
    /// new contents, then keeps them current through CollectionChanged.
    /// </summary>
    private void SelectedLayersPropertyChanged()
    {
      // Removing the handler before adding it keeps it attached at most once to the current
      // collection, so each change triggers a single rebuild.
      SelectedLayers.CollectionChanged -= SelectedLayers_CollectionChanged;
      CreateSummaryDataTable(SelectedLayers.ToList());
      SelectedLayers.CollectionChanged += SelectedLayers_CollectionChanged;
    }
    /// <summary>
    /// Server settings, with command-line values written over them in the constructor. The Last*
    /// values seed the browser defaults and the summary page header; SelectedPageTemplate and
    /// PageType drive printing.
    /// </summary>
    public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
      "Settings",
      typeof(GlobalProperties),
      typeof(WindowMain),
      new UIPropertyMetadata((PropertyChangedCallback)null));
    public GlobalProperties Settings
    {
      get { return (GlobalProperties)GetValue(SettingsProperty); }
      set { SetValue(SettingsProperty, value); }
    }

    /// <summary>
    /// Resolves the templates folder as a sibling of the folder that holds the executing assembly.
    /// For an assembly in &lt;root&gt;\Module\x.dll, this gives &lt;root&gt;\VA
    /// Resources\Resources\PrintTemplates. An empty string signals that the folder is missing, and
    /// a message box is shown on every read in that case.
    /// </summary>
    public string PrintTemplatesFolder
    {
      get
      {
        //The Resources module houses the Print Templates folder
        string path = Path.Combine(Directory.GetParent(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).FullName, "VA Resources\\Resources\\PrintTemplates");
        if (Directory.Exists(path))
          return path;

        System.Windows.MessageBox.Show("There is a problem with your print templates. You may need to download the latest VA Resources module...");
        return string.Empty;
      }
    }

    public static readonly DependencyProperty CurrentRasterStoreProperty = DependencyProperty.Register(
      "CurrentRasterStore",
      typeof(RasterStore),
      typeof(WindowMain),
      new FrameworkPropertyMetadata((RasterStore)null, OnRasterStoreChanged));
    /// <summary>
    /// Its change callback only writes a line to the console. No code in this window reads or sets
    /// this property.
    /// </summary>
    public RasterStore CurrentRasterStore
    {
      get { return (RasterStore)GetValue(CurrentRasterStoreProperty); }
      set { SetValue(CurrentRasterStoreProperty, value); }
    }

    public static void OnRasterStoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      Console.WriteLine("OnRasterStoreChanged");
    }

    /// <summary>
    /// Defaults to true, which gives one page per layer. It also decides whether summary page
    /// numbers start after the layer pages.
    /// </summary>
    public static readonly DependencyProperty PrintLayersProperty = DependencyProperty.Register(
      "PrintLayers",
      typeof(bool),
      typeof(WindowMain),
      new UIPropertyMetadata(true));
    public bool PrintLayers
    {
      get { return (bool)GetValue(PrintLayersProperty); }
      set { SetValue(PrintLayersProperty, value); }
    }

    /// <summary>
    /// Defaults to false. It is read when the print worker completes, not when printing starts, and
    /// when true it appends summary table pages after the layer pages.
    /// </summary>
    public static readonly DependencyProperty PrintSummaryProperty = DependencyProperty.Register(
      "PrintSummary",
      typeof(bool),
      typeof(WindowMain),
      new UIPropertyMetadata(false));
    public bool PrintSummary
    {
      get { return (bool)GetValue(PrintSummaryProperty); }
      set { SetValue(PrintSummaryProperty, value); }
    }

    /// <summary>
    /// Passed to each layer page's ctrlContent when print pages are built.
    /// </summary>
    public static readonly DependencyProperty CollapseCommentBoxesProperty = DependencyProperty.Register(
      "CollapseCommentBoxes",
      typeof(bool),
      typeof(WindowMain),
      new UIPropertyMetadata(false));
    public bool CollapseCommentBoxes
    {
      get { return (bool)GetValue(CollapseCommentBoxesProperty); }
      set { SetValue(CollapseCommentBoxesProperty, value); }
    }

    /// <summary>
    /// Built by CreateSummaryDataTable; it is null when no loaded layer lacks a data index.
    /// Printing skips it when null.
    /// </summary>
    public static readonly DependencyProperty DataTableMeasurementsSummaryProperty = DependencyProperty.Register(
      "DataTableMeasurementsSummary",
      typeof(DataTable),
      typeof(WindowMain),
      new UIPropertyMetadata((PropertyChangedCallback)null));
    public DataTable DataTableMeasurementsSummary
    {
      get { return (DataTable)GetValue(DataTableMeasurementsSummaryProperty); }
      set { SetValue(DataTableMeasurementsSummaryProperty, value); }
    }

    /// <summary>
    /// Built by CreateSummaryDataTable for layers that have a data index; it is null when there are
    /// none.
    /// </summary>
    public static readonly DependencyProperty DataTableInformationSummaryProperty = DependencyProperty.Register(
      "DataTableInformationSummary",
      typeof(DataTable),
      typeof(WindowMain),
      new UIPropertyMetadata((PropertyChangedCallback)null));
    public DataTable DataTableInformationSummary
    {
      get { return (DataTable)GetValue(DataTableInformationSummaryProperty); }
      set { SetValue(DataTableInformationSummaryProperty, value); }
    }

    /// <summary>
    /// In WPF, the default value given in metadata is one instance shared by every window that uses
    /// it. The workers change its members instead of assigning a new object, so this property's
    /// change callback does not run for progress updates.
    /// </summary>
    public static readonly DependencyProperty BusyIndicationStatusProperty = DependencyProperty.Register(
      "BusyIndicationStatus",
      typeof(BusyStatus),
      typeof(WindowMain),
      new FrameworkPropertyMetadata(new BusyStatus(), OnBusyIndicationStatusPropertyChanged));
    public BusyStatus BusyIndicationStatus
    {
      get { return (BusyStatus)GetValue(BusyIndicationStatusProperty); }
      set { SetValue(BusyIndicationStatusProperty, value); }
    }

    public static void OnBusyIndicationStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }
    #endregion

    #region Constructor
    /// <summary>
    /// InitializeComponent must run first because it creates layerBrowser, whose events are hooked
    /// below.
    /// </summary>
    public WindowMain()
    {
      InitializeComponent();
      //load printTemplate
      this.Loaded += WindowMain_Loaded;
      Closing += WindowMain_Closing;

      //Hook into the selected layers events
      layerBrowser.LayerSelectedEvent += layerBrowser_LayerSelectedEvent;
      layerBrowser.LayerUnselectedEvent += layerBrowser_LayerUnselectedEvent;
      // This assignment runs SelectedLayersPropertyChanged. For the empty list it sets both
      // summary tables to null and subscribes to later changes.
      SelectedLayers = new ObservableCollection<LayerHolder>();

      //Get and populate Settings
      Settings = ServerSettings.GetServerSettings();
      //required Settings, but others could easily be parsed as well if needed
      Settings.VADataPath = ComandLineArgs.ValueOfArg("datapath") == null ? string.Empty : ComandLineArgs.ValueOfArg("datapath");
      // As with the data path, a missing argument becomes an empty string rather than null. This
      // lets WindowMain_Loaded test Length and leave the browser's own defaults in place.
      Settings.LastGrower = ComandLineArgs.ValueOfArg("lastgrower") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastgrower");
      Settings.LastFarm = ComandLineArgs.ValueOfArg("lastfarm") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastfarm");
      Settings.LastField = ComandLineArgs.ValueOfArg("lastfield") == null ? string.Empty : ComandLineArgs.ValueOfArg("lastfield");
    }

    /// <summary>
    /// Each last selection is applied as a browser default only when it is non-empty. The print
    /// template is read once here and reused for every page that is printed later.
    /// </summary>
    private void WindowMain_Loaded(object sender, RoutedEventArgs e)
    {
      if (Settings.LastGrower.Length != 0)
      {
        layerBrowser.DefaultGrower = Settings.LastGrower;
      }
      if (Settings.LastFarm.Length != 0)
      {
        layerBrowser.DefaultFarm = Settings.LastFarm;
      }
      if (Settings.LastField.Length != 0)
      {
        layerBrowser.DefaultField = Settings.LastField;
      }
      layerBrowser.RootFolder = Settings.VADataPath;

      //Load print template
      string printTemplatesFolder = PrintTemplatesFolder;
      if (printTemplatesFolder.Length > 0)
      {
        // The template name comes from settings; for example, a SelectedPageTemplate of "Portrait"
        // reads Portrait.xaml from the templates folder.
        string fileName = Path.Combine(printTemplatesFolder, Settings.SelectedPageTemplate + ".xaml");
        _printTemplateFile = FileIoHelpers.ReadFile(fileName);
        // The trailing backslash makes the folder the base URI, so relative references inside the
        // template resolve inside that folder. Without it, Uri resolution would replace the
        // folder's last segment.
        _printTemplateFileParserContext = new ParserContext { BaseUri = new Uri(Path.GetDirectoryName(fileName) + "\\") };
      }

      // Bindings under RootGrid resolve against this window's properties, such as SelectedLayers
      // and the summary tables.
      RootGrid.DataContext = this;
    }

    /// <summary>
    /// Stays empty when the templates folder is missing; PrintCommandHandler then does nothing.
    /// </summary>
    private string _printTemplateFile = string.Empty;
    private ParserContext _printTemplateFileParserContext;

    /// <summary>
    /// Closing this window ends the whole application.
    /// </summary>
    private void WindowMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// True while a loading worker runs. Every completion path resets it, so a failed or cancelled
    /// load does not block later selections.
    /// </summary>
    private bool _addLayersInProgress = false;
    /// <summary>
    /// Empty selections are ignored. The queue is replaced rather than appended to, so if a load is
    /// already running, only the latest selection waits for it.
    /// </summary>
    private void layerBrowser_LayerSelectedEvent(object sender, List<ILayerPreviewInfo> mifLayers)
    {
      if (mifLayers.Count > 0)
      {
        // Since adding layers is an async process, need to queue this up so there aren't multiple ongoing requests to "AddLayers"
        AddLayerQueue = new List<ILayerPreviewInfo>(mifLayers);
        AddLayers();

        //update Recent selections
        if (ServerPipe.CheckServerPipe() == "Living!")
        {
          ServerPipe.SetLastGrower(layerBrowser.SelectedGrower);
          ServerPipe.SetLastFarm(layerBrowser.SelectedFarm);
          ServerPipe.SetLastField(layerBrowser.SelectedField);
        }

        Settings.LastGrower = layerBrowser.SelectedGrower;
        Settings.LastFarm = layerBrowser.SelectedFarm;
        Settings.LastField = layerBrowser.SelectedField;

      }
    }
    /// <summary>
    /// The match uses reference equality on the preview info, because == on an interface type
    /// compares references. A layer that is still loading is not in the list yet, so nothing is
    /// removed for it.
    /// </summary>
    private void layerBrowser_LayerUnselectedEvent(object sender, ILayerPreviewInfo layerPreviewInfo)
    {
      var layerToRemove = SelectedLayers.Where(l => l.LayerPreviewInfo == layerPreviewInfo).FirstOrDefault();
      if (layerToRemove != null)
      {
        SelectedLayers.Remove(layerToRemove);
      }
    }
    /// <summary>
    /// Every add, remove or move rebuilds both tables from the whole list. A move is a Remove
    /// followed by an Insert, so it rebuilds twice.
    /// </summary>
    private void SelectedLayers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      CreateSummaryDataTable(SelectedLayers.ToList());
    }

    #region Event Handlers
    private void menuExit_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      this.Close();
    }

    private void MovePageUpCommandHandler(object sender, ExecutedRoutedEventArgs e)
    {
      // A negative increment moves the item toward index 0.
      MoveSelectedLayer(-1);
    }
    private void MovePageUpCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = LayerCanMoveUp();
    }
    private void MovePageDownCommandHandler(object sender, ExecutedRoutedEventArgs e)
    {
      MoveSelectedLayer(1);
    }
    private void MovePageDownCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = LayerCanMoveDown();
    }

    private void PrintCommandHandler(object sender, ExecutedRoutedEventArgs e)
    {
      // Without a loaded template, no pages can be built.
      if (_printTemplateFile.Length == 0) return;
      ShowAllLayersAsPrintDocument(SelectedLayers.ToList());
    }
    private void PrintCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Printing needs at least one layer and at least one of the two print options switched on.
      e.CanExecute = SelectedLayers != null && SelectedLayers.Count > 0 && (PrintLayers || PrintSummary);
    }
    #endregion
    #endregion

    #region Helper functions
    /// <summary>
    /// Builds the ordered name/value statistics for a layer. The names must match the column names
    /// in CreateSummaryDataTable, because each stat is written into the column of the same name. A
    /// "Mode" placeholder is added here and replaced later in AddLayers.
    /// </summary>
    private ObservableCollection<MapStat> GetMapStats(ILayerPreviewInfo layerPreviewInfo, RasterStore rasterStore)
    {
      ObservableCollection<MapStat> result = new ObservableCollection<MapStat>();
      
      //Area
      double acresSquareMeters = rasterStore.ZStatistics.Count * rasterStore.CellWidth * rasterStore.CellHeight;
      double areaChosen = Units.SquareMeters2ChosenAreaUnits(acresSquareMeters);

      result.Add(new MapStat("Layer name", layerPreviewInfo.LayerName));
      result.Add(new MapStat("Field name", layerPreviewInfo.FieldName));
      result.Add(new MapStat("Season", layerPreviewInfo.SeasonName));

      //Date range
      if (rasterStore.ActivityPeriodStart > DateTime.MinValue && rasterStore.ActivityPeriodEnd < DateTime.MaxValue)
      {
        // A matching day of year gives a single date; otherwise the stat shows "start - end".
        if (rasterStore.ActivityPeriodStart.DayOfYear == rasterStore.ActivityPeriodEnd.DayOfYear)
        {
          result.Add(new MapStat("Activity date", rasterStore.ActivityPeriodStart.ToShortDateString()));
        }
        else
        {
          result.Add(new MapStat("Activity date", rasterStore.ActivityPeriodStart.ToShortDateString() + " - " + rasterStore.ActivityPeriodEnd.ToShortDateString()));
        }
      }
      
      // With no data index, the layer is summarised as a measurement. Values are rounded to 2
      // places, CV is shown as a percentage (0.1234 becomes "12.34%"), and Total is mean times
      // area (mean 5.5 over 20 area units gives 110).
      if (rasterStore.DataIndex == null || rasterStore.DataIndex.Count == 0)
      {
        result.Add(new MapStat("Min", Math.Round(rasterStore.ZStatistics.Minimum, 2).ToString()));
        result.Add(new MapStat("Mean", Math.Round(rasterStore.ZStatistics.Mean, 2).ToString()));
        result.Add(new MapStat("Mode", "Calculating..."));
        result.Add(new MapStat("Max", Math.Round(rasterStore.ZStatistics.Maximum, 2).ToString()));
        result.Add(new MapStat("SD", Math.Round(rasterStore.ZStatistics.StandardDeviation, 2).ToString()));
        result.Add(new MapStat("CV", (100.0*rasterStore.ZStatistics.CoefficientOfVariance).ToString("F2") + "%"));
        result.Add(new MapStat("Total", Math.Round(rasterStore.ZStatistics.Mean * areaChosen, 2).ToString()));
      }
      else
      {
        //There is a DataIndex association so summarize by it
        //Get unique non-nulls and cell counts
        var gridValueCounts = GridHelpers.GetDistinctNonNullGridValuesWithCount(rasterStore.GetGrid(), rasterStore.NullValue);

        // DataIndex maps a label to a grid value. A label whose value never occurs in the grid
        // gets no stat, so its column stays empty in the information table.
        foreach (var di in rasterStore.DataIndex)
        {
          if (gridValueCounts.ContainsKey(di.Value))
          {
            // For example, 300 cells of 10 m by 10 m give 30000 m². That figure is converted and
            // suffixed with the current unit abbreviation, after which the shared "Total Area"
            // stat is added for both kinds of layer.
            var totalSquareMeters = gridValueCounts[di.Value] * rasterStore.CellWidth * rasterStore.CellHeight;
            result.Add(new MapStat(di.Key, Math.Round(Units.SquareMeters2ChosenAreaUnits(totalSquareMeters), 2).ToString()
              + " " + Units.CurrentAreaUnitAbbreviation()));
          }
        }
      }
      
      //Total area
      result.Add(new MapStat("Total Area", Math.Round(areaChosen, 2).ToString() + " " + Units.CurrentAreaUnitAbbreviation()));
      return result;
    }
    /// <summary>
    /// Page sizes are in WPF units of 1/96 inch: 210 mm is 8.2677 in, and 8.2677 × 96 gives
    /// 793.6992, while 8.5 in × 96 gives 816. Landscape swaps width and height. Other page types
    /// keep PageData's defaults, and every margin is 50 units.
    /// </summary>
    private PageData GetPageData(int pageNumber, ILayerPreviewInfo layerPreviewInfo, Control pageContent, bool isLandscape = false)
    {
      var pageData = new PageData();

      switch (Settings.PageType)
      {
        case PageTypes.A4:
          if (isLandscape)
          {
            pageData.PageHeight = 793.6992; //297x210 mm
            pageData.PageWidth = 1122.5184;
          }
          else
          {
            pageData.PageHeight = 1122.5184; //210x297 mm
            pageData.PageWidth = 793.6992;
          }
          break;
        case PageTypes.A11:
          if (isLandscape)
          {
            pageData.PageHeight = 816.0; //11x8.5 in
            pageData.PageWidth = 1056.0;
          }
          else
          {
            pageData.PageHeight = 1056.0; //8.5x11 in
            pageData.PageWidth = 816.0;
          }
          break;
        default:
          break;
      }
      pageData.PageMarginLeft = 50;
      pageData.PageMarginRight = 50;
      pageData.PageMarginTop = 50;
      pageData.PageMarginBottom = 50;
      pageData.Grower = layerPreviewInfo.GrowerName;
      pageData.Farm = layerPreviewInfo.FarmName;
      pageData.Field = layerPreviewInfo.FieldName;
      pageData.PageTitle = layerPreviewInfo.LayerName;
      pageData.PageNumber = pageNumber;
      pageData.CustomLogoPath = Settings.CustomLogoPath;
      pageData.BodyContent = pageContent;
      return pageData;
    }
    /// <summary>
    /// The template text is parsed again for every page because a FixedPage can belong to only one
    /// PageContent, so pages cannot share one parsed tree. Setting DataContext lets the template's
    /// bindings read the PageData fields.
    /// </summary>
    private FixedPage GetFixedPage(PageData pageData)
    {
      MemoryStream stream = new MemoryStream(System.Text.Encoding.Default.GetBytes(_printTemplateFile));
      FixedPage printTemplate = (FixedPage)XamlReader.Load(stream, _printTemplateFileParserContext);
      printTemplate.DataContext = pageData;
      return printTemplate;
    }
    /// <summary>
    /// Copies the bitmap as 4 bytes per pixel (a 100×50 bitmap needs 20000 bytes) into a Pbgra32
    /// image. It returns an encoder holding that single frame, and the caller must call Save to
    /// write it out.
    /// </summary>
    private PngBitmapEncoder PngEncoder(WriteableBitmap wb)
    {
      // Create a empty png and write pixels to it.
      byte[] pixels = new byte[wb.PixelWidth * wb.PixelHeight * 4];
      wb.CopyPixels(pixels, wb.PixelWidth * 4, 0);
      // Setup the encoder.
      PngBitmapEncoder encoder = new PngBitmapEncoder();
      var bmp = BitmapSource.Create(
          wb.PixelWidth,
          wb.PixelHeight,
          wb.DpiX,
          wb.DpiY,
          PixelFormats.Pbgra32,
          wb.Palette,
          pixels,
          wb.BackBufferStride);
      encoder.Frames.Add(BitmapFrame.Create(bmp));
      return encoder;
    }
    private bool LayerCanMoveUp()
    {
      // Needs at least two layers and a selection below the top; SelectedIndex is 0 for the first
      // item.
      return SelectedLayers != null && SelectedLayers.Count > 1 && listBoxSelectedLayers.SelectedIndex > 0;
    }
    private bool LayerCanMoveDown()
    {
      // SelectedIndex is -1 when nothing is selected. For three layers, index 2 can move up but
      // not down.
      return SelectedLayers != null && SelectedLayers.Count > 1 && listBoxSelectedLayers.SelectedIndex > -1 && listBoxSelectedLayers.SelectedIndex < SelectedLayers.Count - 1;
    }
    /// <summary>
    /// Removing first shifts the later items, so the insert index lands correctly. Moving B down in
    /// [A,B,C] removes it to give [A,C], then inserts at 2 to give [A,C,B].
    /// </summary>
    private void MoveSelectedLayer(int increment)
    {
      if (increment > 0 && !LayerCanMoveDown()) { return; }
      if (increment < 0 && !LayerCanMoveUp()) { return; }

      var layerTemp = listBoxSelectedLayers.SelectedItem as LayerHolder;
      int currentLayerLocation = listBoxSelectedLayers.SelectedIndex;
      SelectedLayers.Remove(layerTemp);
      SelectedLayers.Insert(currentLayerLocation + increment, layerTemp);
      // Removing the item clears the ListBox selection, so it is reselected here. This also lets
      // the can-execute checks see it again.
      listBoxSelectedLayers.SelectedItem = layerTemp;
    }
    /// <summary>
    /// The worker thread only sets the page size and reports each layer. The pages themselves are
    /// built in ProgressChanged, which BackgroundWorker raises on the thread that called
    /// RunWorkerAsync, here the UI thread, as WPF elements require. Summary pages and the report
    /// window follow on completion.
    /// </summary>
    private void ShowAllLayersAsPrintDocument(List<LayerHolder> layers)
    {
      //Save the Settings.PageType, because the design page changes Settings.PageType but you wouldn't want to know that user had changed the Print settings
      PageTypes pageType = Settings.PageType;

      var document = new FixedDocument();
      FixedPage curPage = null;
      BusyIndicationStatus.ShowBusyIndicator = true;
      BusyIndicationStatus.BusyIndicatorText = "Creating document...";
      BusyIndicationStatus.IsCancelled = false;

      // Dependency property values can only be read on the window's thread, so this is captured
      // before the worker starts.
      bool isExecuteLayersPrinting = PrintLayers;

      var worker = new BackgroundWorker();
      worker.WorkerReportsProgress = true;
      worker.WorkerSupportsCancellation = true;

      worker.DoWork += (object sender, DoWorkEventArgs e) =>
                          {
                              switch (pageType)
                              {
                                  case PageTypes.A4:
                                      document.DocumentPaginator.PageSize = new System.Windows.Size(793.6992, 1122.5184); //210 x 297 mm = 8.26777 x 11.69291 in.
                                      break;
                                  case PageTypes.A11:
                                      document.DocumentPaginator.PageSize = new System.Windows.Size(816, 1056); //11x8.5 in
                                      break;
                                  default:
                                      break;
                              }

                              if (isExecuteLayersPrinting)
                              {
                                  int nLayers = layers.Count;
                                  int layerIndex = 0;
                                  foreach (var l in layers)
                                  {
                                      layerIndex++;
                                      // The percent is the share of layers reported so far: 3
                                      // layers give 33, 67 and 100. The tuple carries the 1-based
                                      // page number and the layer.
                                      worker.ReportProgress(Convert.ToInt32(100.0 * layerIndex / nLayers), new Tuple<int, LayerHolder>(layerIndex, l));
                                  }
                              }

                              e.Result = document;
                          };

            worker.ProgressChanged += (object sender, ProgressChangedEventArgs e) =>
                                          {
                                              var progressPercentage = e.ProgressPercentage;
                                              BusyIndicationStatus.BusyIndicatorProgressValue = progressPercentage;
                                              BusyIndicationStatus.BusyIndicatorText = "Preparing pages...";

                                              var pageNumberAndLayerHolder = (Tuple<int, LayerHolder>)e.UserState;
                                              var l = pageNumberAndLayerHolder.Item2;
                                              var page = new PageContent();
                                              document.Pages.Add(page);

                                              // Each layer page body is built from that layer's
                                              // bitmap, histogram bins and stats, which were
                                              // computed when the layer was added.
                                              var ctrlDisplayCanvas = new ctrlContent(l.TheWriteableBitmap, l.TheHistogramBins, l.TheMapStats, CollapseCommentBoxes);
                                              var pageData = GetPageData(pageNumberAndLayerHolder.Item1, l.LayerPreviewInfo, ctrlDisplayCanvas);
                                              curPage = GetFixedPage(pageData);
                                              ((IAddChild)page).AddChild(curPage);

                                              if (BusyIndicationStatus.IsCancelled)
                                              {
                                                  worker.CancelAsync();
                                              }
                                          };

            worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
              BusyIndicationStatus.ShowBusyIndicator = false;
                    if (e.Cancelled)
                    {
                        return;
                    }

                    Exception err = e.Error;
                    if (err != null)
                    {
                        System.Windows.MessageBox.Show(err.Message);
                        return;
                    }

                    // The summary header uses the last grower and farm from Settings, with fixed
                    // text in place of field and season.
                    if (PrintSummary)
                    {
                        var summaryPreviewInfo = new TordaraLayerPreviewInfo { FarmName = Settings.LastFarm, GrowerName = Settings.LastGrower, FieldName = "All shown", SeasonName = "All available" };
                        int pageNumber = 0;

                        List<Control> summaryTables = new List<Control>();
                        //Append the Information layers summary table to listOfTables
                        //Append the Measurement layers summary table to listOfTables
                        //*******************************************
                        int maxNRows = 40;
                        if (DataTableMeasurementsSummary != null)
                        {
                            if (DataTableMeasurementsSummary.Rows.Count > maxNRows)
                            {
                                //Split it up
                                int n = Convert.ToInt32(Math.Ceiling((double)DataTableMeasurementsSummary.Rows.Count / (double)maxNRows));
                              //If nrows = 81, then n = 3; if nrows = 120, then n = 3

                                for (int i = 0; i < n; i++)
                                {
                                    summaryTables.Add(GetMeasurementUserControl(DataTableMeasurementsSummary, i * maxNRows, maxNRows));
                                }
                            }
                            else
                            {
                                summaryTables.Add(GetMeasurementUserControl(DataTableMeasurementsSummary, 0, maxNRows));
                            }
                        }
                        if (DataTableInformationSummary != null && DataTableInformationSummary != null)
                        {
                            if (DataTableInformationSummary.Rows.Count > maxNRows)
                            {
                                //Split it up
                                int n = Convert.ToInt32(Math.Ceiling((double)DataTableInformationSummary.Rows.Count / (double)maxNRows));

                                for (int i = 0; i < n; i++)
                                {
                                    summaryTables.Add(GetInformationUserControl(DataTableInformationSummary, i * maxNRows, maxNRows));
                                }

                            }
                            else
                            {
                                summaryTables.Add(GetInformationUserControl(DataTableInformationSummary, 0, maxNRows));
                            }
                        }

                        foreach (var summaryTable in summaryTables)
                        {
                            pageNumber++;

                            // Summary pages continue numbering after the layer pages when those
                            // are printed: 4 layers and 2 summary slices give pages 5 and 6.
                            int fullPageNumber = PrintLayers ? layers.Count + pageNumber : pageNumber;
                            var pageData = GetPageData(fullPageNumber, summaryPreviewInfo, summaryTable);
                            curPage = GetFixedPage(pageData);

                            var page = new PageContent();
                            document.Pages.Add(page);
                            ((IAddChild)page).AddChild(curPage);
                        }
                    }

                    // The finished document opens in a separate report window, which is maximized
                    // once its handle exists.
                    var wr = new CommonWindows.WindowReport(document);
                    wr.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    wr.SourceInitialized += (object s, EventArgs a) => { wr.WindowState = System.Windows.WindowState.Maximized; };
                    wr.Show();
            };

            worker.RunWorkerAsync();
        }
    /// <summary>
    /// Clone copies only the columns; the slice of rows is then copied in, so skip 40 and take 40
    /// gives rows 41 to 80. The Viewbox scales the heading and grid together to fit the page body.
    /// </summary>
    private UserControl GetMeasurementUserControl(DataTable dataTableSource, int skipRowCount, int takeRowCount)
    {
      //Create table
      var summaryTable = dataTableSource.Clone();
      dataTableSource.AsEnumerable().Skip(skipRowCount).Take(takeRowCount).CopyToDataTable(summaryTable, LoadOption.OverwriteChanges);

      //Create DataGrid
      var stackPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Top };

      var dataGrid = new DataGrid();
      dataGrid.RowHeaderWidth = 0;
      dataGrid.CanUserAddRows = false;
      dataGrid.GridLinesVisibility = DataGridGridLinesVisibility.All;

      Binding itemBinding = new Binding();
      itemBinding.Source = summaryTable;
      dataGrid.SetBinding(DataGrid.ItemsSourceProperty, itemBinding);

      var textBlock = new TextBlock { Text = "Measurement layers", Margin = new Thickness(0, 10, 0, 10) };

      stackPanel.Children.Add(textBlock);
      stackPanel.Children.Add(dataGrid);
      var uc = new UserControl();
      uc.Content = new Viewbox { Child = stackPanel, VerticalAlignment = VerticalAlignment.Top };
      return uc;
    }
    /// <summary>
    /// Uses the same slicing and layout as GetMeasurementUserControl; only the heading text
    /// differs.
    /// </summary>
    private UserControl GetInformationUserControl(DataTable dataTableSource, int skipRowCount, int takeRowCount)
    {
      //Create table
      var summaryTable = dataTableSource.Clone();
      dataTableSource.AsEnumerable().Skip(skipRowCount).Take(takeRowCount).CopyToDataTable(summaryTable, LoadOption.OverwriteChanges);

      //Create DataGrid
      var stackPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Top };

      var dataGrid = new DataGrid();
      dataGrid.RowHeaderWidth = 0;
      dataGrid.CanUserAddRows = false;
      dataGrid.GridLinesVisibility = DataGridGridLinesVisibility.All;

      Binding itemBinding = new Binding();
      itemBinding.Source = summaryTable;
      dataGrid.SetBinding(DataGrid.ItemsSourceProperty, itemBinding);

      var textBlock = new TextBlock { Text = "Information layers", Margin = new Thickness(0, 10, 0, 10) };

      stackPanel.Children.Add(textBlock);
      stackPanel.Children.Add(dataGrid);
      var uc = new UserControl();
      uc.Content = new Viewbox { Child = stackPanel, VerticalAlignment = VerticalAlignment.Top };
      return uc;
    }
    /// <summary>
    /// Each call runs one loading worker over a snapshot of the queue. Its completion calls this
    /// method again, and that chain stops when the queue is empty.
    /// </summary>
    private void AddLayers()
    {
      if (AddLayerQueue.Count == 0)
      {
        _addLayersInProgress = false;
        return;
      }

      // If a worker is already running, the queue is left in place for that worker's completion
      // call to pick up.
      if (_addLayersInProgress)
      {
        return;
      }

      _addLayersInProgress = true;

      // Copying the queue and then clearing it means the next call sees only selections made
      // during this run.
      var layers = AddLayerQueue.ToList();
      AddLayerQueue.Clear();

        // The worker checks for duplicates against this snapshot instead of touching the
        // observable collection from its own thread.
        var listOfCurrentLayers = SelectedLayers.ToList();

        #region Worker and events
        BusyIndicationStatus.ShowBusyIndicator = true;
        BusyIndicationStatus.BusyIndicatorText = "Adding layers...";
        BusyIndicationStatus.IsCancelled = false;

        var worker = new BackgroundWorker();
        worker.WorkerReportsProgress = true;
        worker.WorkerSupportsCancellation = true;

        worker.DoWork += (sender, e) =>
        {
          int numLayers = layers.Count;
          int layerIndex = 0;
          foreach (var lpi in layers)
        {
            // The extension check ignores case, so "map.Tordara" matches. Only loaded entries
            // advance layerIndex, while the percent divides by the whole batch.
            if (Path.GetExtension(lpi.Filename).ToUpperInvariant() == ".TORDARA")
            {
              layerIndex++;

            bool layerIsOnList = false;
            foreach (var layer in listOfCurrentLayers)
            {
              // Reference equality again, matching how LayerUnselectedEvent finds layers.
              if (layer.LayerPreviewInfo == lpi)
              {
                layerIsOnList = true;
              }
            }
            if (!layerIsOnList)
            {
              string errorText = null;
              // A non-empty error text marks a failed read; that layer is skipped and the rest of
              // the batch continues.
              var rs = DualReadWrite.GetRasterStore(lpi, out errorText);
              if (errorText.Length > 0)
              {
                System.Windows.MessageBox.Show("There was a problem reading " + lpi.LayerName + "(" + lpi.Filename + ")" 
                  + System.Environment.NewLine + System.Environment.NewLine + errorText);
              }
              else
              {
                // For example, file "a.tordara" with layer index 2 gives "a.tordara_2".
                rs.RasterName = lpi.Filename + "_" + lpi.LayerIndex.ToString();
                var mapStats = GetMapStats(lpi, rs);
                // Only non-float rasters with counted cells get a real mode, computed from the
                // histogram bins. It is inserted at the placeholder's old position so the stat
                // order stays the same. Data-index layers have no "Mode" stat, so nothing changes
                // for them.
                if (rs.RasterDataType != RasterDataTypes.Float && rs.ZStatistics.Count != 0)
                {
                  //Do the mode on the histogram bins
                  //Remove mode from the mapstas
                  var currentModeMapStat = mapStats.Where(m => m.Attribute == "Mode").FirstOrDefault();
                  if (currentModeMapStat != null)
                  {
                    int currentModeMapStatIndex = mapStats.IndexOf(currentModeMapStat);
                    mapStats.Remove(currentModeMapStat);
                    //Make the new ModeMapStat and add it back in at the currentModeMapStatIndex
                    var theHistogramBins = MakeHistogramBins.MakeBins(rs);
                    var newModeMapStat = new MapStat("Mode", MakeHistogramBins.GetModeFromHistogramBins(theHistogramBins, rs));
                    mapStats.Insert(currentModeMapStatIndex, newModeMapStat);
                  }
                }
                
                //The UserState is a LayerHolder
                worker.ReportProgress(Convert.ToInt32(100.0 * layerIndex / numLayers),
                  new LayerHolder(lpi, rs, BitmapHelpers.CreateBitmap(rs),
                  MakeHistogramBins.MakeBins(rs), mapStats));
              }
            }
          }
          else if (Path.GetExtension(lpi.Filename).ToUpperInvariant() == ".PCTV")
          {
            // Returning ends the whole DoWork pass, so later entries in this batch are not loaded.
            System.Windows.MessageBox.Show("Pctv location layers are not yet implemented for this module :-(");
            return;
          }

        }
            e.Result = null;
          };

        // Layers are appended one at a time in batch order. Each append rebuilds the summary
        // tables through CollectionChanged.
        worker.ProgressChanged += (sender, e) =>
        {
          var progressPercentage = e.ProgressPercentage;
          BusyIndicationStatus.BusyIndicatorProgressValue = progressPercentage;
          BusyIndicationStatus.BusyIndicatorText = "Processing selections...";

          var layerToAdd = e.UserState as LayerHolder;
          SelectedLayers.Add(layerToAdd);

          if (BusyIndicationStatus.IsCancelled)
          {
            worker.CancelAsync();
          }
        };
        // Every path clears the flag. Only a normal finish then calls AddLayers again to load
        // selections queued during this run.
        worker.RunWorkerCompleted += (sender, e) =>
           {
             BusyIndicationStatus.ShowBusyIndicator = false;
             if (e.Cancelled)
           {
               _addLayersInProgress = false;
               return;
           }

             Exception err = e.Error;
             if (err != null)
           {
               _addLayersInProgress = false;
               System.Windows.MessageBox.Show(err.Message);
               return;
           }

             _addLayersInProgress = false;
             AddLayers();
           };
        worker.RunWorkerAsync();
        #endregion
    }

    /// <summary>
    /// Splits layers by whether their raster has a data index, then builds one table per group from
    /// each layer's stats. Rows follow list order. With more than one row, a summary row is
    /// appended; with zero layers in a group, its table is set to null.
    /// </summary>
    private void CreateSummaryDataTable(List<LayerHolder> layers)
    {
      var listOfMapStatLayers = new List<LayerHolder>();
      var listOfDataIndexLayers = new List<LayerHolder>();

      foreach (var l in layers)
      {
        if (l.TheRasterStore.DataIndex != null && l.TheRasterStore.DataIndex.Count > 0)
        {
          listOfDataIndexLayers.Add(l);
        }
        else
        {
          listOfMapStatLayers.Add(l);
        }
      }
      //DataTable of measurement layers Min, Avg, Mod, Max
      #region measurement layers
      if (listOfMapStatLayers == null || listOfMapStatLayers.Count == 0)
        DataTableMeasurementsSummary = null;
      else
      {
        DataTable table = new DataTable();
        table.Columns.Add(new DataColumn("Layer name", typeof(string)));
        table.Columns.Add(new DataColumn("Field name", typeof(string)));
        table.Columns.Add(new DataColumn("Season", typeof(string)));
        table.Columns.Add(new DataColumn("Activity date", typeof(string)));
        table.Columns.Add(new DataColumn("Min", typeof(double)));
        table.Columns.Add(new DataColumn("Mean", typeof(double)));
        table.Columns.Add(new DataColumn("Mode", typeof(string)));
        table.Columns.Add(new DataColumn("Max", typeof(double)));
        table.Columns.Add(new DataColumn("SD", typeof(double)));
        table.Columns.Add(new DataColumn("CV", typeof(string)));
        table.Columns.Add(new DataColumn("Total", typeof(double)));
        table.Columns.Add(new DataColumn("Total Area", typeof(string)));

        foreach (var layer in listOfMapStatLayers)
        {
          DataRow rowi = table.NewRow();
          foreach (var ms in layer.TheMapStats)
          {
            // The stat name picks the column, so GetMapStats must produce only these column names
            // for measurement layers. Stats for double columns are parsed from their rounded
            // string form.
            DataColumn curDataColumn = table.Columns[ms.Attribute];
            if (curDataColumn.DataType == typeof(double))
              rowi[ms.Attribute] = Convert.ToDouble(ms.Value);
            else
              rowi[ms.Attribute] = ms.Value;
          }
          table.Rows.Add(rowi);
        }

        // Summary row: the smallest Min, the plain average of the Means, the largest Max and the
        // sum of Totals. For Total Area, the number before the first space of each string is
        // summed and the unit abbreviation appended.
        if (table.Rows.Count > 1)
        {
          //Add total row
          DataRow rowMax = table.NewRow();
          rowMax["Min"] = table.AsEnumerable().Min(datarow => datarow.Field<double>("Min"));
          rowMax["Mean"] = table.AsEnumerable().Average(datarow => datarow.Field<double>("Mean"));
          rowMax["Max"] = table.AsEnumerable().Max(datarow => datarow.Field<double>("Max"));
          rowMax["Total"] = table.AsEnumerable().Sum(datarow => datarow.Field<double>("Total"));
          rowMax["Total Area"] = table.AsEnumerable().Sum(datarow => Convert.ToDouble(datarow.Field<string>("Total Area").Split(' ')[0])) + Units.CurrentAreaUnitAbbreviation();
          table.Rows.Add(rowMax);
        }

        DataTableMeasurementsSummary = table;
      }
      #endregion

      //DataTable of classified layers SummaryAttribute, value, totalArea
      #region classified layers
      if (listOfDataIndexLayers == null || listOfDataIndexLayers.Count == 0)
        DataTableInformationSummary = null;
      else
      {
        //First make all the columns
        var allUniqueSummaryAttributes = new List<string>();

        // Collects every label across all data-index layers in first-seen order. Each label
        // becomes a column between "Activity date" and "Total Area".
        foreach (var l in listOfDataIndexLayers)
        {
          Dictionary<string, double> currentGridDataIndex = l.TheRasterStore.DataIndex;
          foreach (var da in currentGridDataIndex.Keys)
          {
            if (!allUniqueSummaryAttributes.Contains(da))
            {
              allUniqueSummaryAttributes.Add(da);
            }
          }
        }

        DataTable table = new DataTable();
        table.Columns.Add(new DataColumn("Layer name", typeof(string)));
        table.Columns.Add(new DataColumn("Field name", typeof(string)));
        table.Columns.Add(new DataColumn("Season", typeof(string)));
        table.Columns.Add(new DataColumn("Activity date", typeof(string)));
        foreach (string s in allUniqueSummaryAttributes)
        {
          table.Columns.Add(new DataColumn(s, typeof(string)));
        }
        table.Columns.Add(new DataColumn("Total Area", typeof(string)));

        // A layer fills only the label columns it has stats for; the others stay empty.
        foreach (var layer in listOfDataIndexLayers)
        {
          DataRow rowi = table.NewRow();
          foreach (var ms in layer.TheMapStats)
          {
            rowi[ms.Attribute] = ms.Value;
          }
          table.Rows.Add(rowi);
        }

        // Columns from index 4 onward (the labels and Total Area) are summed. Empty cells count as
        // 0, and each cell contributes the number before its first space, so "3.5 ha" and "1.5 ha"
        // sum to "5 ha" when the abbreviation is ha.
        if (table.Rows.Count > 1)
        {
          //Add total row
          double[] totals = new double[table.Columns.Count - 4];
          for (int i = 4; i < table.Columns.Count;i++)
          {
            foreach (DataRow row in table.Rows)
            {
              var cellStr = row[i].ToString();
              double val = string.IsNullOrEmpty(cellStr) ? 0 : Convert.ToDouble(cellStr.Split(' ')[0]);
              totals[i - 4] += val;
            }
          }
          DataRow rowMax = table.NewRow();
          // The first four text columns are left empty in the summary row.
          for (int i = 4; i < table.Columns.Count; i++)
          {
            rowMax[i] = totals[i - 4].ToString() + " " + Units.CurrentAreaUnitAbbreviation();
          }
          table.Rows.Add(rowMax);
        }

        DataTableInformationSummary = table;
      }
      #endregion
    }
    #endregion
  }
}
