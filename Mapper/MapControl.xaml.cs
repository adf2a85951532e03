/*
 * Keeps a set of map layers and the rectangle of map coordinates currently shown, and keeps that
 * rectangle matched to the control's pixel size. Four observable collections hold raster, drawing,
 * interactive vector and vector layers, and each collection's changes are passed on through one
 * event. The first SizeChanged only records the pixel size and raises OnFirstResizeEvent. Later
 * resizes rescale the view around its centre, reset the lazily built CoordConverter and redraw.
 * When no view is set yet, the bounding-box helpers join the layer envelopes and pad the result to
 * the control's aspect ratio. Shift and Control switch the inspect cursors between their plus and
 * minus variants.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using MapLib;
using Mapper.Layers;
using Mapper.HelperCode;

namespace Mapper
{
	/// <summary>
	/// Interaction logic for MapControl.xaml
	/// </summary>
	public partial class MapControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged

	{
        #region PrivateVariables

        /// <summary>
        /// Stays true until the first SizeChanged. That event only stores the pixel size, and every
        /// later one rescales the view through UpdateMapWindowCoords.
        /// </summary>
        private bool firstResize = true;
        /// <summary>
        /// Keyed by string. GetNextLayerKey looks here for a free key, and the list is passed by
        /// ref to MapWindowBitmap when the view bitmap is built.
        /// </summary>
        private System.Collections.SortedList slMapLayers = new System.Collections.SortedList();
        private PanValues panValues = new PanValues();
        private bool _hideCrosshairsOnMouseLeave = true;
        private bool _showTemporaryDrawPath = true;
        private bool _allowMultiDrawPaths = true;
        private string _abLinesDefaultLayerName = "ABLinesLayer";
        /// <summary>
        /// Its interval is set to 500 ms in the constructor, and its Tick goes to
        /// _mouseWheelScrollTimer_Tick.
        /// </summary>
        private DispatcherTimer _mouseWheelScrollTimer = new DispatcherTimer();
        /// <summary>
        /// Rect.Empty means no view has been chosen yet. UpdateMapWindowCoords then fits the view
        /// to the bounding box of all layers.
        /// </summary>
        private Rect _viewCoordinatesReal = Rect.Empty;
        Point ZoomBoxPinPoint = new Point(-1.0, -1.0);
        Point InspectBoxPinPoint = new Point(-1.0, -1.0);
        Point _areaCircleCenter = new Point(-1.0, -1.0);
        Point InspectHeadingPinPoint = new Point(-1.0, -1.0);
        private int _uTMZone = -1;
        private string _uTMNS = "N";
        private SolidColorBrush _mapBorderBrush = new SolidColorBrush(Colors.White);
        private string _annotationText = String.Empty;
        private string _annotationText2 = String.Empty;
        private string _annotationText3 = String.Empty;
        private string _rasterToSnapTo = String.Empty;
        /// <summary>
        /// The constructor subscribes to CollectionChanged on each of these four collections. Every
        /// add, remove or move is passed on, with the collection as sender, to handlers of
        /// OnLayerCollectionChangedEvent.
        /// </summary>
        private ObservableCollection<LayerRaster> _listOfRasterLayers = new ObservableCollection<LayerRaster>();
        private ObservableCollection<LayerImageVector> _listOfDrawingLayers = new ObservableCollection<LayerImageVector>();
        private ObservableCollection<InteractiveVectorLayer> _listOfInteractiveVectorLayers = new ObservableCollection<InteractiveVectorLayer>();
        private ObservableCollection<VectorLayer> _listOfVectorLayers = new ObservableCollection<VectorLayer>();

        /// <summary>
        /// Created when the field is set up so that ToggleLayerWindow can read IsVisible before the
        /// window has ever been shown. It is replaced each time the window is opened.
        /// </summary>
        private WindowLayers _windowLayers = new WindowLayers();        
        /// <summary>
        /// Backing delegates for the custom event accessors below, so the class can test them for
        /// null and invoke them directly.
        /// </summary>
        private DraggablePointsLayer.PointDraggedEventHandler _draggablePointDragged;
        private DraggablePointsLayer.PointDraggedEventHandler _draggablePointDoubleClick;
        private InteractiveVectorLayer.ShapeMouseUpEventHandler _shapeMouseUp;
        private NotifyCollectionChangedEventHandler _layerCollectionChanged;
        #endregion
        #region Events

        /// <summary>
        /// Explicit add and remove accessors store handlers in the private delegate fields instead
        /// of a field-like event.
        /// </summary>
        public event DraggablePointsLayer.PointDraggedEventHandler DraggablePointDraggedEvent
        {
            add { _draggablePointDragged += value; }
            remove { _draggablePointDragged -= value; }
        }

        public event DraggablePointsLayer.PointDraggedEventHandler DraggablePointDoubleClickEvent
        {
            add { _draggablePointDoubleClick += value; }
            remove { _draggablePointDoubleClick -= value; }
        }

        public event InteractiveVectorLayer.ShapeMouseUpEventHandler ShapeMouseUp
        {
            add { _shapeMouseUp += value; }
            remove { _shapeMouseUp -= value; }
        }

        /// <summary>
        /// Raised by the four collection forwarders below. The sender is the ObservableCollection
        /// that changed, not this control.
        /// </summary>
        public event NotifyCollectionChangedEventHandler OnLayerCollectionChangedEvent
        {
            add { _layerCollectionChanged += value; }
            remove { _layerCollectionChanged -= value; }
        }

        #endregion
        #region Construction Destruction

        /// <summary>
        /// Wires mouse, keyboard, size, visibility and load handlers and the four collection
        /// forwarders. InitializeComponent runs first so that named XAML elements such as gridView
        /// exist before any handler can fire.
        /// </summary>
        public MapControl()
        {
            InitializeComponent();                        // extant method - need for binding        
            this.MouseDoubleClick += new MouseButtonEventHandler(MapControl_MouseDoubleClick);
            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(MapControl_MouseDown);
            this.MouseUp += new MouseButtonEventHandler(MapControl_MouseUp);
            this.MouseEnter += new MouseEventHandler(MapControl_MouseEnter);
            this.MouseLeave += new MouseEventHandler(MapControl_MouseLeave);
            this.MouseMove += new MouseEventHandler(MapControl_MouseMove);
            this.MouseWheel += new MouseWheelEventHandler(MapControl_MouseWheel);
            // Days, hours, minutes, seconds, milliseconds: the timer ticks every 500 ms.
            _mouseWheelScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _mouseWheelScrollTimer.Tick += new EventHandler(_mouseWheelScrollTimer_Tick);                      
            this.SizeChanged += new SizeChangedEventHandler(MapControl_SizeChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(MapControl_IsVisibleChanged);
            this.Loaded += new RoutedEventHandler(MapControl_Loaded);

            // Each collection forwards its changes through _layerCollectionChanged, so subscribers
            // see edits to any of the four lists.
            ListOfRasterLayers.CollectionChanged += new NotifyCollectionChangedEventHandler(ListOfRasterLayers_CollectionChanged);
            ListOfDrawingLayers.CollectionChanged += new NotifyCollectionChangedEventHandler(ListOfDrawingLayers_CollectionChanged);
            ListOfInteractiveVectorLayers.CollectionChanged += new NotifyCollectionChangedEventHandler(ListOfInteractiveVectorLayers_CollectionChanged);
            ListOfVectorLayers.CollectionChanged += new NotifyCollectionChangedEventHandler(ListOfVectorLayers_CollectionChanged);

            // Keyboard events reach this control only when it, or one of its children, has
            // keyboard focus.
            this.KeyDown +=new KeyEventHandler(MapControl_KeyDown);
            this.KeyUp +=new KeyEventHandler(MapControl_KeyUp);
        }

        /// <summary>
        /// Releasing any key returns a plus or minus inspect cursor to its base variant, for
        /// example InspectCirclePlus to InspectCircle. The switch reads the typeOfCursor field but
        /// assigns through the TypeOfCursor property. Cursor types not listed here are left alone.
        /// </summary>
        void MapControl_KeyUp(object sender, KeyEventArgs e)
        {
            switch (this.typeOfCursor)
            {
                case MappingCursorType.InspectBoxPlus:
                case MappingCursorType.InspectBoxMinus:
                    this.TypeOfCursor = MappingCursorType.InspectBox;
                    break;
                case MappingCursorType.InspectCirclePlus:
                case MappingCursorType.InspectCircleMinus:
                    this.TypeOfCursor = MappingCursorType.InspectCircle;
                    break;
                case MappingCursorType.InspectAreaPlus:
                case MappingCursorType.InspectAreaMinus:
                    this.TypeOfCursor = MappingCursorType.InspectArea;
                    break;
                case MappingCursorType.InspectAreaFreehandPlus:
                case MappingCursorType.InspectAreaFreehandMinus:
                    this.TypeOfCursor = MappingCursorType.InspectAreaFreehand;
                    break;
                case MappingCursorType.InspectAreaMagicWandPlus:
                case MappingCursorType.InspectAreaMagicWandMinus:
                    this.TypeOfCursor = MappingCursorType.InspectAreaMagicWand;
                    break;
            }
        }
        /// <summary>
        /// Modifiers is compared with ==, so only Shift alone or Control alone changes the cursor.
        /// With Shift and Control held together, nothing changes. Base, plus and minus are grouped,
        /// so Control alone turns InspectBoxPlus straight into InspectBoxMinus. Only the inspect
        /// box, circle, area, freehand and magic-wand families react.
        /// </summary>
        void MapControl_KeyDown(object sender, KeyEventArgs e)
        {
            switch (this.typeOfCursor)
            {
                case MappingCursorType.InspectBox:
                case MappingCursorType.InspectBoxPlus:
                case MappingCursorType.InspectBoxMinus:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) { this.TypeOfCursor = MappingCursorType.InspectBoxPlus; }
                    else if (Keyboard.Modifiers == ModifierKeys.Control) { this.TypeOfCursor = MappingCursorType.InspectBoxMinus; }
                    break;
                case MappingCursorType.InspectCircle:
                case MappingCursorType.InspectCirclePlus:
                case MappingCursorType.InspectCircleMinus:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) { this.TypeOfCursor = MappingCursorType.InspectCirclePlus; }
                    else if (Keyboard.Modifiers == ModifierKeys.Control) { this.TypeOfCursor = MappingCursorType.InspectCircleMinus; }
                    break;
                case MappingCursorType.InspectArea:
                case MappingCursorType.InspectAreaPlus:
                case MappingCursorType.InspectAreaMinus:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) { this.TypeOfCursor = MappingCursorType.InspectAreaPlus; }
                    else if (Keyboard.Modifiers == ModifierKeys.Control) { this.TypeOfCursor = MappingCursorType.InspectAreaMinus; }
                    break;
                case MappingCursorType.InspectAreaFreehand:
                case MappingCursorType.InspectAreaFreehandPlus:
                case MappingCursorType.InspectAreaFreehandMinus:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) { this.TypeOfCursor = MappingCursorType.InspectAreaFreehandPlus; }
                    else if (Keyboard.Modifiers == ModifierKeys.Control) { this.TypeOfCursor = MappingCursorType.InspectAreaFreehandMinus; }
                    break;
                case MappingCursorType.InspectAreaMagicWand:
                case MappingCursorType.InspectAreaMagicWandPlus:
                case MappingCursorType.InspectAreaMagicWandMinus:
                    if (Keyboard.Modifiers == ModifierKeys.Shift) { this.TypeOfCursor = MappingCursorType.InspectAreaMagicWandPlus; }
                    else if (Keyboard.Modifiers == ModifierKeys.Control) { this.TypeOfCursor = MappingCursorType.InspectAreaMagicWandMinus; }
                    break;
            }
        }
        /// <summary>
        /// Runs whenever IsVisible flips while the control's own Visibility is Visible, including
        /// when an ancestor changes visibility. UpdateLayout runs first so ActualWidth and
        /// ActualHeight are current before RedrawAllLayers.
        /// </summary>
        void MapControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.UpdateLayout();
                this.RedrawAllLayers();
            }
        }

        /// <summary>
        /// This and the three forwarders below pass each collection's event on unchanged if anyone
        /// is subscribed.
        /// </summary>
        void ListOfDrawingLayers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        { if (_layerCollectionChanged != null) { _layerCollectionChanged(sender, e); } }

        void ListOfInteractiveVectorLayers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        { if (_layerCollectionChanged != null) { _layerCollectionChanged(sender, e); } }

        void ListOfVectorLayers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        { if (_layerCollectionChanged != null) { _layerCollectionChanged(sender, e); } }

        void ListOfRasterLayers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {  if (_layerCollectionChanged != null) { _layerCollectionChanged(sender, e); } }

        void MapControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows or hides the window that orders the raster layers.
        /// </summary>
        public void ToggleLayerWindow()
        {
            if (_windowLayers.IsVisible)
            {
                _windowLayers.Close();
                return;
            }
            // A fresh window is made on every open, because a closed WPF Window cannot be shown
            // again.
            _windowLayers = new WindowLayers();
            // The window gets the live collection both as a property and as the list box
            // ItemsSource. Reordering in the window therefore changes the same collection this
            // control raises change events for.
            _windowLayers.ListOfRasterLayers = ListOfRasterLayers;
            _windowLayers.listBoxLayers.ItemsSource = ListOfRasterLayers;
            _windowLayers.Show();
        }

        #endregion
        #region FileAccess

        /// <summary>
        /// Looks for a world file beside the image with the same base name and the extension
        /// ".jgw", for example "site.jpg" gives "site.jgw". If the world file is missing, the user
        /// is told with a message box.
        /// </summary>
        string SetBackgroundImageFile(string sFileName)
        {
            string sStatus = string.Empty;
            string sWorldFile = System.IO.Path.ChangeExtension(sFileName, ".jgw");
            if (!System.IO.File.Exists(sWorldFile))
            {
                System.Windows.MessageBox.Show("No geographic coordinates were found for this image.\n\r(The world file was missing)");
                return sStatus;
               
            }

            return sStatus;
        }

        #endregion
        #region MapLayerManager

        /// <summary>
        /// Appends a zero-padded four-digit counter from 0 to 1000 to the prefix and returns the
        /// first key not in the list. For example, "Raster" gives "Raster0000", or "Raster0001" if
        /// that key is taken. If all 1001 keys are taken, the loop ends and the last candidate,
        /// "Raster1000", is returned even though it already exists. The parameter hides the field
        /// of the same name.
        /// </summary>
        private string GetNextLayerKey(string sPrefix, SortedList slMapLayers)
        {
            string sNewKey = string.Empty;
            for (short i = 0; i <= 1000; i++)
            {
                sNewKey = sPrefix + string.Format("{0:0000}", i); ;
                if (!slMapLayers.ContainsKey(sNewKey))
                    return sNewKey;
            }
            return sNewKey;
        }

        #endregion
        #region DrawMapWindow

	    /// <summary>
	    /// Builds a new bitmap only when the view's width times height is positive. Otherwise it
	    /// returns the ViewerBitmap already stored. The layers are drawn at the control's actual
	    /// size for the current view rectangle, with showGrid passed on.
	    /// </summary>
	    private WriteableBitmap MapWindowBitmapConstructor()
	    {
            if (ViewCoordinatesReal.Width * ViewCoordinatesReal.Height > 0)
            {
                MapWindowBitmap viewerBitmapTMP = new MapWindowBitmap(ref slMapLayers, new Size(ActualWidth, ActualHeight), ViewCoordinatesReal, showGrid);
                WriteableBitmap viewerBitmapReturn = viewerBitmapTMP.ReturnBitmap;
                viewerBitmapTMP = null;
                ViewerBitmap = viewerBitmapReturn;
            }
            return ViewerBitmap;
	    }

		#endregion
		#region Conversion
        
        void RefreshView()
        {
        }
        #endregion
        /// <summary>
        /// The arguments are built even when nobody is subscribed. The event is raised with this
        /// control as sender.
        /// </summary>
        public void FirePathSelectedEvent(string pathName, bool selected)
        {
            OnPathSelectedEventArgs args = new OnPathSelectedEventArgs();
            args.PathName = pathName;
            args.Selected = selected;
                if (OnPathSelectedEvent != null)
                {
                    OnPathSelectedEvent(this, args);
                }
        }
		#region GeoHelper
               
        /// <summary>
        /// Built lazily. When no converter is cached, UpdateMapWindowCoords runs first, so the view
        /// is fitted to the layers or rescaled to the current size before the converter is made.
        /// The converter maps the pixel rectangle at (0,0) of size sizeOfMapWindowInPixels onto
        /// ViewCoordinatesReal. If the view is still empty, the getter returns null, and callers
        /// must allow for that.
        /// </summary>
        public CoordConverter CoordinateConverter
        {
            get
            {
                if (_coordinateConverter == null)
                {
                    UpdateMapWindowCoords();  // update bounding box
                    if (!ViewCoordinatesReal.IsEmpty ) 
                        _coordinateConverter = new CoordConverter(
                                new Rect(new Point(0, 0), sizeOfMapWindowInPixels),
                                ViewCoordinatesReal);
                }
                return _coordinateConverter;
            }
        }
        /// <summary>
        /// Dropping the cached converter makes the next CoordinateConverter read rebuild it from
        /// the current view and pixel size.
        /// </summary>
        private void CoordinateConverterReset()
        {
            _coordinateConverter = null;
        }

        /// <summary>
        /// The setter acts only when the value changes. A non-empty value resets the converter
        /// before RedrawAllLayers, so a converter read during the redraw is rebuilt against the new
        /// rectangle. Setting Rect.Empty skips the reset and the redraw, but
        /// OnViewChangedChangedEvent is still raised with the new rectangle.
        /// </summary>
        public Rect ViewCoordinatesReal
        {
            get
            {
                return _viewCoordinatesReal;
            }

            set
            {
                if (value != _viewCoordinatesReal)
                {
                    _viewCoordinatesReal = value;
                    if (_viewCoordinatesReal != Rect.Empty)
                    {
                        CoordinateConverterReset();
                        RedrawAllLayers();
                    }
                    if (OnViewChangedChangedEvent != null) 
                    {
                        OnViewChangedChangedEvent(this, ViewCoordinatesReal);
                    }
                }
            }
        }

        /// <summary>
        /// Map units per screen pixel of the view.
        /// </summary>
        public Size PixelSize
        {
            // Divides by gridView's actual size, not by sizeOfMapWindowInPixels. For example, a
            // view 1000 units wide on a 500 px grid gives 2 units per pixel. A gridView of zero
            // size gives infinity or NaN, because double division does not throw.
            get
            {
                return new Size(ViewCoordinatesReal.Width / gridView.ActualWidth, ViewCoordinatesReal.Height / gridView.ActualHeight);
            }
        }

        /// <summary>
        /// Moves a point to the centre of the cell it falls in on a raster layer.
        /// </summary>
        public Point SnapPointToRaster(Point point, string rasterName)
        {
            // Floor of the offset from the envelope's corner, divided by the cell size, gives the
            // cell index, and adding 0.5 moves to the cell centre. For example, with Envelope.X =
            // 100, cell size 10 and X = 127, the index is floor(2.7) = 2, so X becomes 125. The
            // same cell size is used on both axes. Points outside the envelope get negative or
            // too-large indices and still snap to a cell centre.
            LayerRaster raster = GetLayerRaster(rasterName);
            double pixelSize = raster.PixelSize;
            double col = Math.Floor((point.X - raster.Envelope.X) / pixelSize);
            double row = Math.Floor((point.Y - raster.Envelope.Y) / pixelSize);
            return new Point(raster.Envelope.X + (col + 0.5) * pixelSize, raster.Envelope.Y + (row + 0.5) * pixelSize);
        }

        /// <summary>
        /// The cell centres on a raster layer stepping from one point to another (the start left out, the end put in).
        /// </summary>
        public List<Point> SnapPathBetweenPoints(Point fromPoint, Point toPoint, string rasterName)
        {
            List<Point> path = new List<Point>();
            double pixelSize = GetLayerRaster(rasterName).PixelSize;
            Point start = SnapPointToRaster(fromPoint, rasterName);
            Point end = SnapPointToRaster(toPoint, rasterName);
            // The step count is the cell distance along the longer axis. For example, centres
            // (5,5) to (35,15) with cell size 10 give 3 steps, which snap to (15,5), (25,15) and
            // (35,15). If both ends snap to the same cell, there are 0 steps and the list is
            // empty.
            int steps = (int)Math.Round(Math.Max(Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y)) / pixelSize);
            for (int i = 1; i <= steps; i++)
            {
                Point step = SnapPointToRaster(new Point(start.X + (end.X - start.X) * i / steps, start.Y + (end.Y - start.Y) * i / steps), rasterName);
                // An interpolated point that snaps into the same cell as the last point kept, or
                // as the start cell when nothing has been kept yet, is skipped. The path therefore
                // holds no repeated cell.
                if (step != (path.Count > 0 ? path[path.Count - 1] : start))
                {
                    path.Add(step);
                }
            }
            return path;
        }

        /// <summary>
        /// Widens the short side around its centre so the rectangle matches the window's aspect
        /// ratio. The whole requested area stays visible. For example, an 800x400 window has ratio
        /// 2, so a 100x100 rectangle at X = 0 becomes 200 wide at X = -50. The ratios are compared
        /// with exact double equality. The result is applied through the ViewCoordinatesReal
        /// setter, which redraws.
        /// </summary>
        public void ScaleAndSetViewCoordinatesReal(Rect viewCoordinatesReal)
        {
            double windowRatio = sizeOfMapWindowInPixels.Width / sizeOfMapWindowInPixels.Height;
            double coordinateRatio = viewCoordinatesReal.Width / viewCoordinatesReal.Height;
            if (windowRatio== coordinateRatio)
            {
                ViewCoordinatesReal = viewCoordinatesReal;
            }
            else
            {
                if (windowRatio > coordinateRatio)
                {
                    double o = viewCoordinatesReal.Height * windowRatio;
                    ViewCoordinatesReal = new Rect(viewCoordinatesReal.X + viewCoordinatesReal.Width / 2.0 - o / 2.0, viewCoordinatesReal.Y, o, viewCoordinatesReal.Height);
                }
                else
                {
                    // The window is taller than the rectangle, so the height grows to width /
                    // windowRatio, and Y moves back by half the growth to keep the centre.
                    double p = viewCoordinatesReal.Width / windowRatio;
                    ViewCoordinatesReal = new Rect(viewCoordinatesReal.X, viewCoordinatesReal.Y + viewCoordinatesReal.Height / 2.0 - p / 2.0, viewCoordinatesReal.Width, p);
                }
            }
        }

        private void MapControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (firstResize)
            {
                // The size is stored before OnFirstResizeEvent is raised. A handler that calls
                // ScaleAndSetViewCoordinatesReal therefore already sees the real window ratio. The
                // event is raised with null arguments.
                sizeOfMapWindowInPixels = new Size(ActualWidth, this.ActualHeight);

                if (OnFirstResizeEvent != null) 
                { 
                        OnFirstResizeEvent(this, null); 
                };

                firstResize = false;
            }
            else
            {
                UpdateMapWindowCoords();
            }
        }

        /// <summary>
        /// Keeps the map units per pixel fixed across a resize by scaling the view by the ratio of
        /// new to old pixel size around its centre. For example, a view 1000 units wide on 400 px,
        /// resized to 600 px, becomes 1500 units wide, with X moved left by 250. The old size is
        /// read before sizeOfMapWindowInPixels is overwritten, and the converter is reset
        /// afterwards so it picks up the new size.
        /// </summary>
        private void UpdateMapWindowCoords()
        {
            bool sizeChanged = false;
            Rect crCoordsRect;

            // With no view yet, the view is fitted to all layers. If no layer has an extent, the
            // result is Rect.Empty again and nothing is drawn.
            if (ViewCoordinatesReal.IsEmpty)
            {
                ViewCoordinatesReal = BoundingCoordsOfAllLayers();
                sizeChanged = true;
            }
            else
            {
                crCoordsRect = new Rect();
                crCoordsRect.Width = (double)ActualWidth / (double)sizeOfMapWindowInPixels.Width * ViewCoordinatesReal.Width;
                crCoordsRect.Height = (double)ActualHeight / (double)sizeOfMapWindowInPixels.Height * ViewCoordinatesReal.Height;
                crCoordsRect.X = ViewCoordinatesReal.X + ViewCoordinatesReal.Width / 2d - crCoordsRect.Width / 2d;
                crCoordsRect.Y = ViewCoordinatesReal.Y + ViewCoordinatesReal.Height / 2d - crCoordsRect.Height / 2d;
                if (ViewCoordinatesReal != crCoordsRect)
                {
                    ViewCoordinatesReal = crCoordsRect;
                    sizeChanged = true;
                }
            }
            sizeOfMapWindowInPixels = new Size(ActualWidth, this.ActualHeight);
            CoordinateConverterReset();
            if (ViewCoordinatesReal.IsEmpty == false)
            {
                if (sizeChanged)
                {
                    RedrawAllLayers();
                }   //really just need to recalc pix col and rows
            }
        }

        #region BoundingCoordinates

        /// <summary>
        /// Copies the named layer's envelope, or leaves Rect.Empty when the list is empty, and
        /// passes it with the control's actual size to
        /// MapLib.GeoRectangle.MinimumSetDimensionBoundingCoordinates.
        /// </summary>
        private Rect BoundingCoordsOfInteractiveVectorLayer(string name)
        {
            Rect layerEnvelope = Rect.Empty;
            if (ListOfInteractiveVectorLayers.Count > 0)
            {
                InteractiveVectorLayer lim = this.GetInteractiveVectorLayer(name);
                layerEnvelope = new Rect(lim.Envelope.Location, lim.Envelope.Size);
            }
           return MapLib.GeoRectangle.MinimumSetDimensionBoundingCoordinates(
                                                     new Size(ActualWidth, ActualHeight),
                                                     layerEnvelope
                                                     );
        }


        /// <summary>
        /// Takes the smallest Left and Y and the largest Right and Y + Height over every non-empty
        /// envelope. For example, (0,0,10,10) and (5,-5,10,10) give (0,-5,15,15). It returns
        /// Rect.Empty when the list is empty or every envelope is empty, and the result is not
        /// padded to the aspect ratio.
        /// </summary>
        private Rect BoundingCoordsOfAllInteractiveVectorLayers()
        {
            Rect boundingCoordsOfAllInteractiveVectorLayers = Rect.Empty;
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            if (ListOfInteractiveVectorLayers.Count > 0)
            {
                List<InteractiveVectorLayer> ilos = GetAllInteractiveVectorLayers();
                bool isEmpty = true;
                for (int i = 0; i < ilos.Count; i++)
                {
                    if (ilos[i].Envelope.IsEmpty == false)
                    {
                        isEmpty = false;
                        if (ilos[i].Envelope.Left < minX)
                        {
                            minX = ilos[i].Envelope.Left;
                        }
                        if (ilos[i].Envelope.Right > maxX)
                        {
                            maxX = ilos[i].Envelope.Right;
                        }
                        if (ilos[i].Envelope.Y < minY)
                        {
                            minY = ilos[i].Envelope.Y;
                        }
                        if (ilos[i].Envelope.Y + ilos[i].Envelope.Height > maxY)
                        {
                            maxY = ilos[i].Envelope.Y + ilos[i].Envelope.Height;
                        }
                    }
                }

                if (isEmpty)
                {
                    return boundingCoordsOfAllInteractiveVectorLayers;
                }
                boundingCoordsOfAllInteractiveVectorLayers = new Rect();
                boundingCoordsOfAllInteractiveVectorLayers.X = minX;
                boundingCoordsOfAllInteractiveVectorLayers.Y = minY;
                boundingCoordsOfAllInteractiveVectorLayers.Width = maxX - minX;
                boundingCoordsOfAllInteractiveVectorLayers.Height = maxY - minY;
            }
            return boundingCoordsOfAllInteractiveVectorLayers;
        }

        /// <summary>
        /// Same pattern as the interactive-layer version, for the named vector layer.
        /// </summary>
        private Rect BoundingCoordsOfVectorLayer(string name)
        {
            Rect layerEnvelope = Rect.Empty;
            if (ListOfVectorLayers.Count > 0)
            {
                VectorLayer ml = this.GetVectorLayer(name);
                layerEnvelope = new Rect(ml.Envelope.Location, ml.Envelope.Size);
            }
            return MapLib.GeoRectangle.MinimumSetDimensionBoundingCoordinates(
                                                      new Size(ActualWidth, ActualHeight),
                                                      layerEnvelope
                                                      );
        }

        /// <summary>
        /// Same min/max union as for interactive layers, over the vector layers. It gives
        /// Rect.Empty when there is nothing to join.
        /// </summary>
        private Rect BoundingCoordsOfAllVectorLayers()
        {
            Rect boundingCoordsOfAllVectorLayers = Rect.Empty;
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            if (ListOfVectorLayers.Count > 0)
            {
                List<VectorLayer> mls = GetAllVectorLayers();
                bool isEmpty = true;
                for (int i = 0; i < mls.Count; i++)
                {
                    if (mls[i].Envelope.IsEmpty == false)
                    {
                        isEmpty = false;
                        if (mls[i].Envelope.Left < minX)
                        {
                            minX = mls[i].Envelope.Left;
                        }
                        if (mls[i].Envelope.Right > maxX)
                        {
                            maxX = mls[i].Envelope.Right;
                        }
                        if (mls[i].Envelope.Y < minY)
                        {
                            minY = mls[i].Envelope.Y;
                        }
                        if (mls[i].Envelope.Y + mls[i].Envelope.Height > maxY)
                        {
                            maxY = mls[i].Envelope.Y + mls[i].Envelope.Height;
                        }
                    }
                }

                if (isEmpty)
                {
                    return boundingCoordsOfAllVectorLayers;
                }
                boundingCoordsOfAllVectorLayers = new Rect();
                boundingCoordsOfAllVectorLayers.X = minX;
                boundingCoordsOfAllVectorLayers.Y = minY;
                boundingCoordsOfAllVectorLayers.Width = maxX - minX;
                boundingCoordsOfAllVectorLayers.Height = maxY - minY;
            }
            return boundingCoordsOfAllVectorLayers;
        }

        /// <summary>
        /// Same pattern, for the named drawing layer.
        /// </summary>
        private Rect BoundingCoordsOfDrawingLayer(string name)
        {
            Rect layerEnvelope = Rect.Empty;
            if (ListOfDrawingLayers.Count > 0)
            {
                LayerImageVector llo = this.GetLayerImageVector(name);
                layerEnvelope = new Rect(llo.Envelope.Location, llo.Envelope.Size);
            }
            return MapLib.GeoRectangle.MinimumSetDimensionBoundingCoordinates(
                                                      new Size(ActualWidth, ActualHeight),
                                                      layerEnvelope
                                                      );
        }

        /// <summary>
        /// Same min/max union, over the drawing layers. Layers with an empty envelope are ignored.
        /// </summary>
        private Rect BoundingCoordsOfAllDrawingLayers()
        {
            Rect boundingCoordsOfAllVectorLayers = Rect.Empty;
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            if (ListOfDrawingLayers.Count > 0)
            {
                List<LayerImageVector> llos = GetAllLayerImageVector();
                bool isEmpty = true;
                for (int i = 0; i < llos.Count; i++)
                {
                    if (llos[i].Envelope.IsEmpty == false)
                    {
                        isEmpty = false;
                        if (llos[i].Envelope.Left < minX)
                        {
                            minX = llos[i].Envelope.Left;
                        }
                        if (llos[i].Envelope.Right > maxX)
                        {
                            maxX = llos[i].Envelope.Right;
                        }
                        if (llos[i].Envelope.Y < minY)
                        {
                            minY = llos[i].Envelope.Y;
                        }
                        if (llos[i].Envelope.Y + llos[i].Envelope.Height > maxY)
                        {
                            maxY = llos[i].Envelope.Y + llos[i].Envelope.Height;
                        }
                    }
                }
                if (isEmpty)
                {
                    return boundingCoordsOfAllVectorLayers;
                }
                boundingCoordsOfAllVectorLayers = new Rect();
                boundingCoordsOfAllVectorLayers.X = minX;
                boundingCoordsOfAllVectorLayers.Y = minY;
                boundingCoordsOfAllVectorLayers.Width = maxX - minX;
                boundingCoordsOfAllVectorLayers.Height = maxY - minY;
            }
            return boundingCoordsOfAllVectorLayers;
        }

        private Rect BoundingCoordsOfRasterLayer(string name)
        {
            Rect layerEnvelope = Rect.Empty;
            if (ListOfRasterLayers.Count > 0)
            {
                LayerRaster l = this.GetLayerRaster(name);
                layerEnvelope = new Rect(l.Envelope.Location, l.Envelope.Size);
            }
           return MapLib.GeoRectangle.MinimumSetDimensionBoundingCoordinates(
                                                     new Size(ActualWidth, ActualHeight),
                                                     layerEnvelope
                                                     );
        }

        /// <summary>
        /// The first non-empty envelope seeds the result. Until then, empty envelopes fall through
        /// to the Union call. After seeding, every envelope is passed to MapLib.GeoRectangle.Union,
        /// empty or not. The result is not padded to the aspect ratio.
        /// </summary>
        private Rect BoundingCoordsOfAllRasterLayers()
        {
            Rect boundingCoordsOfAllRasterLayers = Rect.Empty;
            
            if (ListOfRasterLayers.Count > 0)
            {
                List<LayerRaster> raster = GetAllLayerRaster();
                for (int i = 0; i < raster.Count; i++)
                {
                    if (boundingCoordsOfAllRasterLayers.IsEmpty)
                    {
                        if (raster[i].Envelope.IsEmpty == false)
                        {
                            boundingCoordsOfAllRasterLayers = new Rect(raster[i].Envelope.Location, raster[i].Envelope.Size);
                            continue;
                        }
                    }
                    boundingCoordsOfAllRasterLayers = MapLib.GeoRectangle.Union(boundingCoordsOfAllRasterLayers,
                                                                                raster[i].Envelope);
                }
            }
            return boundingCoordsOfAllRasterLayers;
        }

        /// <summary>
        /// Returns Rect.Empty at once when all four lists are empty. Otherwise it joins the
        /// drawing, raster, interactive vector and vector extents in that order, skipping empty
        /// ones. It returns Rect.Empty if none had an extent, and otherwise pads the union to the
        /// control's actual aspect ratio.
        /// </summary>
        private Rect BoundingCoordsOfAllLayers()
        {
            if ((ListOfDrawingLayers.Count == 0) &&
                (ListOfRasterLayers.Count == 0) &&
                (ListOfInteractiveVectorLayers.Count == 0) &&
                 (ListOfVectorLayers.Count == 0)
                ) return Rect.Empty;

            Rect dg;
            Rect ig;
            Rect mg ;
            Rect rg;

            dg = this.BoundingCoordsOfAllDrawingLayers ();
            ig = this.BoundingCoordsOfAllInteractiveVectorLayers();
            mg = this.BoundingCoordsOfAllVectorLayers();
            rg = this.BoundingCoordsOfAllRasterLayers();
            

            Rect rectRG = Rect.Empty;
            if (!dg.IsEmpty )
            {
                rectRG = dg ;
            } 
            if (!rg.IsEmpty)
            {
                    rectRG = (rectRG.IsEmpty) ? rg : MapLib.GeoRectangle.Union(rg, rectRG);
                
            }

            if (!ig.IsEmpty)
            {
                    rectRG = (rectRG.IsEmpty) ? ig : MapLib.GeoRectangle.Union(ig, rectRG);
                   
            }

            if (!mg.IsEmpty)
            {
                rectRG = (rectRG.IsEmpty) ? mg : MapLib.GeoRectangle.Union(mg, rectRG);
            }

                if (rectRG == Rect.Empty) { return Rect.Empty; }
            return MapLib.GeoRectangle.MinimumSetDimensionBoundingCoordinates(
                                                      new Size(ActualWidth, ActualHeight),
                                                      rectRG
                                                      );
        }

        /// <summary>
        /// Grows the shorter side of the rectangle so its ratio matches size, keeping the centre.
        /// For example, size 200x100 with a 100x100 rectangle at (0,0) gives width 200 and X = -50.
        /// Size 100x200 gives height 200 and Y = 0 + (100 - 200) / 2 = -50. Rect is a value type,
        /// so only the local copy is changed and returned.
        /// </summary>
        private Rect MinimumSetDimensionBoundingCoordinates(Size size, Rect coordsReal)
        {
            if ((size.Width / size.Height) > (coordsReal.Width / coordsReal.Height))
            {
                double d = coordsReal.Width;
                coordsReal.Width = coordsReal.Height * size.Width / size.Height;
                coordsReal.X = (coordsReal.X - ((coordsReal.Width - d) / 2));
            }
            else
            {
                double d = coordsReal.Height;
                coordsReal.Height = coordsReal.Width * size.Height / size.Width;
                coordsReal.Y = (coordsReal.Y + ((d - coordsReal.Height) / 2));
            }
            return coordsReal;
        }
        #endregion
        #endregion
    }
}
