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
using System.ComponentModel;
using System.Linq;
using Shapes;
using Shapes2DHelper;

namespace Mapper
{
	/// <summary>
	/// Interaction logic for MapControl.xaml
	/// </summary>
	public partial class MapControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged

	{
        #region PrivateVariables

        private bool firstResize = true;
        private System.Collections.SortedList slMapLayers = new System.Collections.SortedList();
        private PanValues panValues = new PanValues();
        private bool _hideCrosshairsOnMouseLeave = true;
        private bool _showTemporaryDrawPath = true;
        private bool _allowMultiDrawPaths = true;
        private string _abLinesDefaultLayerName = "ABLinesLayer";
        private DispatcherTimer _mouseWheelScrollTimer = new DispatcherTimer();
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
        private ObservableCollection<LayerRaster> _listOfRasterLayers = new ObservableCollection<LayerRaster>();
        private ObservableCollection<LayerImageVector> _listOfDrawingLayers = new ObservableCollection<LayerImageVector>();
        private ObservableCollection<InteractiveVectorLayer> _listOfInteractiveVectorLayers = new ObservableCollection<InteractiveVectorLayer>();
        private ObservableCollection<VectorLayer> _listOfVectorLayers = new ObservableCollection<VectorLayer>();

        private WindowLayers _windowLayers = new WindowLayers();        
        private DraggablePointsLayer.PointDraggedEventHandler _draggablePointDragged;
        private DraggablePointsLayer.PointDraggedEventHandler _draggablePointDoubleClick;
        private InteractiveVectorLayer.ShapeMouseUpEventHandler _shapeMouseUp;
        private NotifyCollectionChangedEventHandler _layerCollectionChanged;
        #endregion
        #region Events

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

        public event NotifyCollectionChangedEventHandler OnLayerCollectionChangedEvent
        {
            add { _layerCollectionChanged += value; }
            remove { _layerCollectionChanged -= value; }
        }

        #endregion
        #region Construction Destruction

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
            _mouseWheelScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _mouseWheelScrollTimer.Tick += new EventHandler(_mouseWheelScrollTimer_Tick);                      
            this.SizeChanged += new SizeChangedEventHandler(MapControl_SizeChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(MapControl_IsVisibleChanged);
            this.Loaded += new RoutedEventHandler(MapControl_Loaded);

            ListOfRasterLayers.CollectionChanged += new NotifyCollectionChangedEventHandler(ListOfRasterLayers_CollectionChanged);
            ListOfDrawingLayers.CollectionChanged += new NotifyCollectionChangedEventHandler(ListOfDrawingLayers_CollectionChanged);
            ListOfInteractiveVectorLayers.CollectionChanged += new NotifyCollectionChangedEventHandler(ListOfInteractiveVectorLayers_CollectionChanged);
            ListOfVectorLayers.CollectionChanged += new NotifyCollectionChangedEventHandler(ListOfVectorLayers_CollectionChanged);

            this.KeyDown +=new KeyEventHandler(MapControl_KeyDown);
            this.KeyUp +=new KeyEventHandler(MapControl_KeyUp);
        }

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
        void MapControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.UpdateLayout();
                this.RedrawAllLayers();
            }
        }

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
            _windowLayers = new WindowLayers();
            _windowLayers.ListOfRasterLayers = ListOfRasterLayers;
            _windowLayers.listBoxLayers.ItemsSource = ListOfRasterLayers;
            _windowLayers.Show();
        }

        #endregion
        #region FileAccess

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
        private void CoordinateConverterReset()
        {
            _coordinateConverter = null;
        }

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
            int steps = (int)Math.Round(Math.Max(Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y)) / pixelSize);
            for (int i = 1; i <= steps; i++)
            {
                Point step = SnapPointToRaster(new Point(start.X + (end.X - start.X) * i / steps, start.Y + (end.Y - start.Y) * i / steps), rasterName);
                if (step != (path.Count > 0 ? path[path.Count - 1] : start))
                {
                    path.Add(step);
                }
            }
            return path;
        }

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
                    double p = viewCoordinatesReal.Width / windowRatio;
                    ViewCoordinatesReal = new Rect(viewCoordinatesReal.X, viewCoordinatesReal.Y + viewCoordinatesReal.Height / 2.0 - p / 2.0, viewCoordinatesReal.Width, p);
                }
            }
        }

        private void MapControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (firstResize)
            {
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

        private void UpdateMapWindowCoords()
        {
            bool sizeChanged = false;
            Rect crCoordsRect;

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
		#region Draw Events

		private void MapControl_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (CoordinateConverter == null)
			{
				return;
			}
			HelperCode.MappingCursorType tempTypeOfCursor = TypeOfCursor;
			if ((TypeOfCursor == HelperCode.MappingCursorType.None) ||
				(TypeOfCursor == HelperCode.MappingCursorType.Magnifier) ||
					(TypeOfCursor == HelperCode.MappingCursorType.MagnifierMinus) ||
						(TypeOfCursor == HelperCode.MappingCursorType.Pan) ||
							(TypeOfCursor == HelperCode.MappingCursorType.DragObject) ||
								(TypeOfCursor == HelperCode.MappingCursorType.InspectPoint) ||
									(TypeOfCursor == HelperCode.MappingCursorType.InspectPass) ||
										(TypeOfCursor == HelperCode.MappingCursorType.InspectHeading) ||
											(TypeOfCursor == HelperCode.MappingCursorType.InspectBox) ||
												(TypeOfCursor == HelperCode.MappingCursorType.InspectBoxPlus) ||
													(TypeOfCursor == HelperCode.MappingCursorType.InspectBoxMinus) ||
														(TypeOfCursor == HelperCode.MappingCursorType.InspectCircle) ||
															(TypeOfCursor == HelperCode.MappingCursorType.InspectCirclePlus) ||
																(TypeOfCursor == HelperCode.MappingCursorType.InspectCircleMinus) ||
																	(TypeOfCursor == HelperCode.MappingCursorType.InspectArea) ||
																		(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaPlus) ||
																			(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaMinus) ||
																				(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaOutside) ||
																					(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaFreehand) ||
																						(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaFreehandPlus) ||
																							(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaFreehandMinus) ||
																								(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaMagicWand) ||
																									(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaMagicWandPlus) ||
																										(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaMagicWandMinus) ||
																											(TypeOfCursor == HelperCode.MappingCursorType.DrawPath) ||
																												(TypeOfCursor == HelperCode.MappingCursorType.DrawPathFreehand) ||
																													(TypeOfCursor == HelperCode.MappingCursorType.PickPoint) ||
																														(TypeOfCursor == HelperCode.MappingCursorType.PaintBrush) ||
																															(TypeOfCursor == HelperCode.MappingCursorType.PaintBucket) ||
																																(TypeOfCursor == HelperCode.MappingCursorType.EyeDropper) ||
																																	(TypeOfCursor == HelperCode.MappingCursorType.Ruler)
			)
			{
				Point inspectionLocationD = CoordinateConverter.PixelToReal_Point(new Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y));
				if (!(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
				{
					TypeOfCursor = HelperCode.MappingCursorType.Magnifier;
					if (e.Delta >= 120)
					{
						ZoomMapWindowIn(inspectionLocationD, true);
					}
					else if (e.Delta <= -120)
					{
						ZoomMapWindowIn(inspectionLocationD, false);
					}
					TypeOfCursor = tempTypeOfCursor;
				}
				if (OnMouseWheelEvent != null)
				{
					OnMouseWheelEventArgs onMouseWheelEventArgs = new OnMouseWheelEventArgs();
					onMouseWheelEventArgs.location_Pixel = new Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
					onMouseWheelEventArgs.location_Real = inspectionLocationD;
					onMouseWheelEventArgs.Delta = e.Delta;
					OnMouseWheelEvent(this, onMouseWheelEventArgs);
				}
			}
		}

		private void MapControl_MouseEnter(object sender, MouseEventArgs e)
		{
			Focus();
		}

		private void MapControl_MouseLeave(object sender, MouseEventArgs e)
		{
			if (ShowCrosshairs && HideCrosshairsOnMouseLeave)
			{
				DeleteCrosshairsLayer();
			}
			if (OnMouseLeaveEvent != null)
			{
				OnMouseLeaveEvent(this, e);
			}
		}

		#endregion

		private void RaiseSelectedAreaChangedEvent(double area)
		{
			OnSelectedAreaChangedEvent?.Invoke(this, area);
		}

		private void ScrollEdgeAwayFromCoordinate(Point point)
		{
			Rect extended = new Rect(ViewCoordinatesReal.Location, ViewCoordinatesReal.Size);
			if (point.X < extended.X + (extended.Width / 20.0))
			{
				extended.X -= 1.0f / 40.0f * extended.Width;
			}
			else if (point.X > extended.X + (19.0 * extended.Width / 20.0))
			{
				extended.X += 1.0f / 40.0f * extended.Width;
			}

			if (point.Y < extended.Y + (extended.Height / 20.0))
			{
				extended.Y -= 1.0f / 40.0f * extended.Height;
			}
			else if (point.Y > extended.Y + (19.0 * extended.Height / 20.0))
			{
				extended.Y += 1.0f / 40.0f * extended.Height;
			}
			ViewCoordinatesReal = extended;
		}

		#region Special mouse actions.
		private void ZoomBox_MouseDown(Point currPointD, Point currPoint)
		{
			ZoomBoxPinPoint = currPointD;
		}

		private void ZoomBox_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (Math.Abs(currPointD.X - ZoomBoxPinPoint.X) > 10 && Math.Abs(currPointD.Y - ZoomBoxPinPoint.Y) > 10)
				{
					double x = Math.Min(currPointD.X, ZoomBoxPinPoint.X);
					double y = Math.Min(currPointD.Y, ZoomBoxPinPoint.Y);
					double rightPoint = x + Math.Abs(currPointD.X - ZoomBoxPinPoint.X);
					double bottomPoint = y + Math.Abs(ZoomBoxPinPoint.Y - currPointD.Y);

					List<Point> inspectionArea = new List<Point>
					{
						new Point(x, y),
						new Point(rightPoint, y),
						new Point(rightPoint, bottomPoint),
						new Point(x, bottomPoint)
					};


					SetInspectionArea(inspectionArea);
					RaiseSelectedAreaChangedEvent((rightPoint - x) * (bottomPoint - y));
				}
				//  If we've gone outside the map area, scroll away from the edge by some small measure.
				ScrollEdgeAwayFromCoordinate(currPointD);
			}
		}

		private bool ZoomBox_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			bool zoomBoxDone = false;
			if (e.ChangedButton == MouseButton.Left)
			{

				if (Math.Abs(currPointD.X - ZoomBoxPinPoint.X) > 10 && Math.Abs(currPointD.Y - ZoomBoxPinPoint.Y) > 10)
				{
					double x = Math.Min(currPointD.X, ZoomBoxPinPoint.X);
					double y = Math.Min(currPointD.Y, ZoomBoxPinPoint.Y);

					Rect viewCoordsD = new Rect(new Point(x, y), new Size(Math.Abs(currPointD.X - ZoomBoxPinPoint.X), Math.Abs(ZoomBoxPinPoint.Y - currPointD.Y)));
					double ratio = ActualHeight / ActualWidth;
					if (viewCoordsD.Height / viewCoordsD.Width > ratio)
					{
						// Height is bigger than width, so fix width with respect to height.
						double w = viewCoordsD.Width;
						viewCoordsD.Width = viewCoordsD.Height / ratio;
						viewCoordsD.X += w / 2 - viewCoordsD.Width / 2;
					}
					else
					{
						// Width is bigger than height, so fix height with respect to width.
						double h = viewCoordsD.Height;
						viewCoordsD.Height = viewCoordsD.Width * ratio;
						viewCoordsD.Y += h / 2 - viewCoordsD.Height / 2;
					}

					ViewCoordinatesReal = viewCoordsD;
					UpdateMapWindowCoords();
					zoomBoxDone = true;
				}
				DeleteInspectionAreaLayer();
			}
			return zoomBoxDone;
		}

		private void InspectBox_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (InspectBoxPinPoint.X < 0 && InspectBoxPinPoint.Y < 0)
				{
					if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
					{
						InspectBoxPinPoint = SnapPointToRaster(currPointD, _rasterToSnapTo);
						return;
					}
					InspectBoxPinPoint = currPointD;
				}
			}
			else
			{
				DeleteInspectionAreaLayer();
				InspectBoxPinPoint = new Point(-1, -1);
				DeleteSelectionLayer();
			}
		}

		private void InspectBox_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
				}
				if (Math.Abs(currPointD.X - InspectBoxPinPoint.X) > 2 && Math.Abs(currPointD.Y - InspectBoxPinPoint.Y) > 2)
				{
					double x = Math.Min(currPointD.X, InspectBoxPinPoint.X);
					double y = Math.Min(currPointD.Y, InspectBoxPinPoint.Y);
					double rightPoint = x + Math.Abs(currPointD.X - InspectBoxPinPoint.X);
					double bottomPoint = y + Math.Abs(InspectBoxPinPoint.Y - currPointD.Y);

					List<Point> inspectionArea = new List<Point>
					{
						new Point(x, y),
						new Point(rightPoint, y),
						new Point(rightPoint, bottomPoint),
						new Point(x, bottomPoint)
					};

					SetInspectionArea(inspectionArea);
				}
				//  If we've gone outside the map area, scroll away from the edge by some small measure.
				ScrollEdgeAwayFromCoordinate(currPointD);
			}
		}

		private void InspectBox_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				if (Math.Abs(currPointD.X - InspectBoxPinPoint.X) > 2 && Math.Abs(currPointD.Y - InspectBoxPinPoint.Y) > 2)
				{
					if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
					{
						currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
					}
					if (currPointD.X != InspectBoxPinPoint.X && currPointD.Y != InspectBoxPinPoint.Y)
					{
						if (OnInspectEvent != null)
						{
							OnInspectEventArgs onInspectEventArgs = new OnInspectEventArgs();
							onInspectEventArgs.location_Pixel = new Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
							onInspectEventArgs.location_Real = currPointD;
							onInspectEventArgs.InspectionType = "InspectBox";
							onInspectEventArgs.Rectangle_Real = new Rect(new Point(Math.Min(InspectBoxPinPoint.X, currPointD.X), Math.Max(InspectBoxPinPoint.Y, currPointD.Y)), new Size(Math.Abs(currPointD.X - InspectBoxPinPoint.X), Math.Abs(InspectBoxPinPoint.Y - currPointD.Y)));
							if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
								(Keyboard.IsKeyDown(Key.RightCtrl)))
							{
								onInspectEventArgs.ClearPreviousSelections = false;
							}
							OnInspectEvent(this, onInspectEventArgs);
						}

						Rect inspectArea;
						if (RectangleAreaSelectedEvent != null)
						{
							inspectArea = new Rect(InspectBoxPinPoint, currPointD);
							RectangleAreaSelectedEvent(this, new OnRectangleAreaSelectedEventArgs { Rectangle = inspectArea, ModifierKeysKeyDown = Keyboard.Modifiers });
						}
					}
				}
				DeleteInspectionAreaLayer();
				InspectBoxPinPoint = new Point(-1, -1);
				RefreshView();
			}
		}

		private void InspectCircle_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (_areaCircleCenter.X < 0 && _areaCircleCenter.Y < 0)
				{
					if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
					{
						_areaCircleCenter = SnapPointToRaster(currPointD, _rasterToSnapTo);
					}
					else
					{
						_areaCircleCenter = currPointD;
					}
					_areaCircleBoundary = new List<Point>();
				}
			}
			else
			{
				DeleteInspectionAreaLayer();
				DeleteSelectionLayer();
				_areaCircleCenter = new Point(-1, -1);
				_areaCircleBoundary = null;
			}
			if (e.ChangedButton == MouseButton.Left)
			{
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
				}
				_areaFreehandBoundary = new List<Point>
				{
					currPointD
				};
			}
		}

		private void InspectCircle_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (_areaCircleBoundary != null && e.LeftButton == MouseButtonState.Pressed)
			{
				double pixelSize = 2;
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
					pixelSize = GetLayerRaster(_rasterToSnapTo).PixelSize;
				}
				if ((Math.Pow(currPointD.X - _areaCircleCenter.X, 2) + Math.Pow(currPointD.Y - _areaCircleCenter.Y, 2)) > (pixelSize * pixelSize))
				{
					double radiusD = CommonLib.HelperCode.UnitConversions.Distance(currPointD, _areaCircleCenter);
					List<Point> points = new List<Point>();
					for (int i = 0; i < 360; i = i + 10)
					{
						Point point = CommonLib.HelperCode.UnitConversions.GetEndPoint(_areaCircleCenter, i, radiusD);
						if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
						{
							point = SnapPointToRaster(point, _rasterToSnapTo);
						}
						if (i == 0)
						{
							points.Add(point);
						}
						else if (!points.Contains(point))
						{
							if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
							{
								List<Point> path = SnapPathBetweenPoints(points[points.Count - 1], point, _rasterToSnapTo);
								points.AddRange(path);
							}
							else
							{
								points.Add(point);
							}
						}
						if (i == 350)
						{
							if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
							{
								List<Point> path = SnapPathBetweenPoints(points[points.Count - 1], points[0], _rasterToSnapTo);
								points.AddRange(path);
							}
						}
					}

					points.RemoveAt(points.Count - 1);

					_areaCircleBoundary = points;

					SetInspectionArea(_areaCircleBoundary);

					//  If we've gone outside the map area, scroll away from the edge by some small measure.
					ScrollEdgeAwayFromCoordinate(currPointD);

					RefreshView();
				}
			}
		}

		private void InspectCircle_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				if (Math.Abs(currPointD.X - _areaCircleCenter.X) > 0.5 &&
					(Math.Abs(currPointD.Y - _areaCircleCenter.Y) > 0.5))
				{
					if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
					{
						currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
					}
					if (PolygonAreaSelectedEvent != null)
					{
						Console.WriteLine("mapper PolygonAreaSelectedEvent");
						if (PolygonAreaSelectedEvent != null)
						{
							PolygonAreaSelectedEvent(this, new OnPolygonAreaSelectedEventArgs { Boundary = _areaCircleBoundary, ModifierKeysKeyDown = Keyboard.Modifiers });
						}
					}
				}
				else
				{
					Console.WriteLine("Circle too small");
				}
				DeleteInspectionAreaLayer();
				_areaCircleCenter = new Point(-1, -1);
				RefreshView();
			}
		}

		private void InspectHeading_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (InspectHeadingPinPoint.X < 0 && InspectHeadingPinPoint.Y < 0)
			{
				InspectHeadingPinPoint = currPointD;

				AddDrawingLayer("zInspectHeading");
			}
		}

		private void InspectHeading_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if ((Math.Pow(currPointD.X - InspectHeadingPinPoint.X, 2) + Math.Pow(currPointD.Y - InspectHeadingPinPoint.Y, 2)) > 4)
				{
					int tickThickness = 1;

					ShapeLine newLine = new ShapeLine(
						InspectHeadingPinPoint,
						currPointD,
						Colors.Blue,
						tickThickness,
						DashStyles.Dash,
						PenLineCap.Triangle, "InspectHeading");

					SetLine("zInspectHeading", newLine);
					RefreshView();
				}
				//  If we've gone outside the map area, scroll away from the edge by some small measure.
				ScrollEdgeAwayFromCoordinate(currPointD);
			}
		}

		private void InspectHeading_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left && (Math.Pow(currPointD.X - InspectHeadingPinPoint.X, 2) + Math.Pow(currPointD.Y - InspectHeadingPinPoint.Y, 2)) > 4)
			{
				if (currPointD.X != InspectHeadingPinPoint.X && currPointD.Y != InspectHeadingPinPoint.Y)
				{
					int tickThickness = 1;

					ShapeLine newLine = new ShapeLine(
						InspectHeadingPinPoint,
						currPointD,
						Colors.Red,
						tickThickness,
						DashStyles.Dash,
						PenLineCap.Triangle, "InspectHeading");

					SetLine("zInspectHeading", newLine);
					RefreshView();

					OnInspectEventArgs onInspectEventArgs = new OnInspectEventArgs();
					onInspectEventArgs.Heading = Points2Bearing(InspectHeadingPinPoint.X, InspectHeadingPinPoint.Y, currPointD.X, currPointD.Y);
					onInspectEventArgs.InspectionType = "InspectHeading";
					if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
						(Keyboard.IsKeyDown(Key.RightCtrl)))
					{
						onInspectEventArgs.ClearPreviousSelections = false;
					}
					if (OnInspectEvent != null)
					{
						OnInspectEvent(this, onInspectEventArgs);
					}
				}
			}

			DeleteDrawingLayer("zInspectHeading");
			InspectHeadingPinPoint = new Point(-1, -1);
			RefreshView();
		}

		private double Points2Bearing(double startX, double startY, double endX, double endY)
		{
			double bearing;

			//  Figure out which quadrant the end point lies in relative to the start point.
			if (endX > startX)
			{
				double v1 = (endY - startY) / (endX - startX);
				bearing = 90 - Rad2Deg(Math.Atan(v1));
			}
			else if (endX < startX)
			{
				double v1 = (endY - startY) / (endX - startX);
				bearing = 270 - Rad2Deg(Math.Atan(v1));
			}
			else if (endY > startY)
			{
				bearing = 0;
			}
			else if (endY < startY)
			{
				bearing = 180;
			}
			else
			{
				bearing = 0;
			}

			return bearing;
		}

		private double Rad2Deg(double radians)
		{
			return radians * (180 / Math.PI);
		}

		private void InspectArea_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				if (_areaSelectionJustMadeSoDontStartAnotherOnDoubleClick)
				{
					_areaSelectionJustMadeSoDontStartAnotherOnDoubleClick = false;
					return;
				}
				double pixelSize = 2;
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
					pixelSize = GetLayerRaster(_rasterToSnapTo).PixelSize;
				}
				if (_areaBoundary == null || _areaBoundary.Count == 0)
				{
					_areaBoundary = new List<Point>();
					_areaBoundary.Add(currPointD);
				}
				else if ((Math.Pow(currPointD.X - _areaBoundary[_areaBoundary.Count - 1].X, 2) + Math.Pow(currPointD.Y - _areaBoundary[_areaBoundary.Count - 1].Y, 2)) > (pixelSize * pixelSize))
				{
					if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
					{
						List<Point> path = SnapPathBetweenPoints(_areaBoundary[_areaBoundary.Count - 1], currPointD, _rasterToSnapTo);
						_areaBoundary.AddRange(path);
						List<Point> pointsToUse = new List<Point>(_areaBoundary);
						path = SnapPathBetweenPoints(currPointD, pointsToUse[0], _rasterToSnapTo);
						pointsToUse.AddRange(path);
						SetInspectionArea(pointsToUse);
					}
					else
					{
						_areaBoundary.Add(currPointD);
						SetInspectionArea(_areaBoundary);
					}
				}
			}
			else
			{
				DeleteInspectionAreaLayer();
				DeleteSelectionLayer();
				_areaBoundary = null;
			}
		}

		private void InspectArea_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (_areaBoundary != null && _areaBoundary.Count > 0)
			{
				List<Point> areaBoundary = new List<Point>(_areaBoundary);
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
					List<Point> path = SnapPathBetweenPoints(areaBoundary[areaBoundary.Count - 1], currPointD, _rasterToSnapTo);
					areaBoundary.AddRange(path);
					path = SnapPathBetweenPoints(currPointD, areaBoundary[0], _rasterToSnapTo);
					areaBoundary.AddRange(path);
				}
				else
				{
					areaBoundary.Add(currPointD);
				}

				SetInspectionArea(areaBoundary);
				//  If we've gone outside the map area, scroll away from the edge by some small measure.
				ScrollEdgeAwayFromCoordinate(currPointD);
			}
		}

		private void InspectArea_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
		}

		private void InspectArea_DoubleClick(Point currPointD, Point currPoint, MouseButtonEventArgs e, bool inside)
		{
			if (_areaBoundary != null)
			{
				if (_areaBoundary.Count > 2)
				{
					if (e.LeftButton == MouseButtonState.Pressed)
					{
						if (OnInspectEvent != null)
						{
							OnInspectEventArgs onInspectEventArgs = new OnInspectEventArgs();
							onInspectEventArgs.location_Pixel = new Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
							onInspectEventArgs.location_Real = currPointD;
							onInspectEventArgs.InspectionType = "InspectArea";
							onInspectEventArgs.Polygon = new ShapePolyLine(_areaBoundary.ToArray(), Colors.Black, 1, DashStyles.Dash, PenLineCap.Flat, "shapePolyLine");
							onInspectEventArgs.InspectInside = inside;
							if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
								(Keyboard.IsKeyDown(Key.RightCtrl)))
							{
								onInspectEventArgs.ClearPreviousSelections = false;
							}
							OnInspectEvent(this, onInspectEventArgs);
						}

						_areaSelectionJustMadeSoDontStartAnotherOnDoubleClick = true;
						if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
						{
							List<Point> path = SnapPathBetweenPoints(_areaBoundary[_areaBoundary.Count - 1], _areaBoundary[0], _rasterToSnapTo);
							_areaBoundary.AddRange(path);
						}
						if (PolygonAreaSelectedEvent != null)
						{
							PolygonAreaSelectedEvent(this, new OnPolygonAreaSelectedEventArgs { Boundary = _areaBoundary, ModifierKeysKeyDown = Keyboard.Modifiers });
						}
						RefreshView();
					}
				}
				DeleteInspectionAreaLayer();
				_areaBoundary = null;
			}
		}

		private void InspectAreaFreehand_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
				}
				_areaFreehandBoundary = new List<Point>
				{
					currPointD
				};
			}
			else
			{

				DeleteInspectionAreaLayer();
				DeleteSelectionLayer();
				_areaFreehandBoundary = null;
			}
		}

		private void InspectAreaFreehand_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (_areaFreehandBoundary != null)
			{
				if (_areaFreehandBoundary.Count > 0)
				{
					if (e.LeftButton == MouseButtonState.Pressed)
					{
						double pixelSize = 2;
						if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
						{
							currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
							pixelSize = GetLayerRaster(_rasterToSnapTo).PixelSize;
						}
						if ((Math.Pow(currPointD.X - _areaFreehandBoundary[_areaFreehandBoundary.Count - 1].X, 2) + Math.Pow(currPointD.Y - _areaFreehandBoundary[_areaFreehandBoundary.Count - 1].Y, 2)) > (pixelSize * pixelSize))
						{
							// Add this point, draw it, and proceed.
							List<Point> areaBoundary = new List<Point>(_areaFreehandBoundary);

							if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
							{
								List<Point> path = SnapPathBetweenPoints(areaBoundary[areaBoundary.Count - 1], currPointD, _rasterToSnapTo);
								areaBoundary.AddRange(path);
								_areaFreehandBoundary.AddRange(path);
								path = SnapPathBetweenPoints(currPointD, areaBoundary[0], _rasterToSnapTo);
								areaBoundary.AddRange(path);
								SetInspectionArea(areaBoundary);
							}
							else
							{
								_areaFreehandBoundary.Add(currPointD);
								SetInspectionArea(_areaFreehandBoundary);
							}
							//  If we've gone outside the map area, scroll away from the edge by some small measure.
							ScrollEdgeAwayFromCoordinate(currPointD);

							RefreshView();
						}
					}
				}
			}
		}

		private void InspectAreaFreehand_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left && this._areaFreehandBoundary != null)
			{
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					List<Point> path = SnapPathBetweenPoints(_areaFreehandBoundary[_areaFreehandBoundary.Count - 1], _areaFreehandBoundary[0], _rasterToSnapTo);
					_areaFreehandBoundary.AddRange(path);
					if (PolygonAreaSelectedEvent != null)
					{
						PolygonAreaSelectedEvent(this, new OnPolygonAreaSelectedEventArgs { Boundary = _areaFreehandBoundary, ModifierKeysKeyDown = Keyboard.Modifiers });
					}
				}
				else
				{
					// pare down points to only those that are really needed
					List<Point> pointsToUse = LineSimplifier.RemoveColinearPointsFromRing(_areaFreehandBoundary);

					// Then apply Douglas Peucker
					pointsToUse = LineSimplifier.DouglasPeuckerReduction(pointsToUse, tolerance: 1);

					if (pointsToUse.Count >= 3 && PolygonAreaSelectedEvent != null)
					{
						PolygonAreaSelectedEvent(this, new OnPolygonAreaSelectedEventArgs { Boundary = pointsToUse, ModifierKeysKeyDown = Keyboard.Modifiers });
					}
				}
			}
			DeleteInspectionAreaLayer();
			_areaFreehandBoundary = null;
		}
		#endregion
    }
}
