using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Mapper.HelperCode;
using Point = System.Windows.Point;

namespace Mapper
{
    public delegate void OnPathSelectedHandler();

    /// <summary>
    /// Interaction logic for MapControl.xaml
    /// </summary>
    public partial class MapControl : UserControl, INotifyPropertyChanged
    {
        System.Windows.Size sizeOfMapWindowInPixels;

        bool showGrid = false;

        MappingCursorType typeOfCursor;
        bool _showCrosshairs = Header.DefaultShowCrosshairs;
        bool _showInspectionArea = Header.DefaultShowInspectionArea;
        bool _showSelectionLayer = Header.DefaultShowSelectionLayer;
        bool _showDrawPathLayer = Header.DefaultShowDrawPathLayer;
        bool _showMeasurementLayer = Header.DefaultShowMeasurementLayer;
        bool _showABLinesLayer = Header.DefaultShowABLinesLayer;
        bool _showTestStripsLayer = Header.DefaultShowTestStripsLayer;
        bool _showGridLinesLayer = Header.DefaultShowGridLinesLayer;
        bool _showDraggablePointsLayer = Header.DefaultShowDraggablePointsLayer;
        public event OnPathSelectedHandler OnPathSelectedEvent;

        public event OnMouseMoveHandler OnMouseMoveEvent;

        public event OnMouseDownHandler OnMouseDownEvent;
        
        public event OnMouseUpHandler OnMouseUpEvent;

        public event OnMouseWheelHandler OnMouseWheelEvent;

        public event OnMouseLeaveHandler OnMouseLeaveEvent;

        public event OnInspectHandler OnInspectEvent;

        public event OnPointPickedHandler OnPointPickedEvent;

        public event OnPointPickedHandler MagicWandInitialPointSelectedEvent;

        public event OnRectangleAreaSelectedHandler RectangleAreaSelectedEvent;

        public event OnPolygonAreaSelectedHandler PolygonAreaSelectedEvent;

        public event OnDrawPathChangedHandler DrawPathChangedEvent;

        public event OnPointPickedHandler OnEyeDropperEvent;

        public event OnPointPickedHandler OnPaintBrushEvent;
        public event OnPointPickedHandler OnPaintBucketEvent;

        public event OnFirstResizeHandler OnFirstResizeEvent;
        
        public event OnSelectedAreaChangedHandler OnSelectedAreaChangedEvent;

        public event OnViewChangedChangedHandler OnViewChangedChangedEvent;

        public event EventHandler SelectionChangedEvent;

        public event EventHandler MeasurementChangedEvent;

        public event EventHandler GridLinesChangedEvent;

        public event EventHandler ABLinesChangedEvent;

        public event EventHandler TestStripsChangedEvent;

        public event EventHandler DraggablePointsChangedEvent;

        public event PointDraggedEventHandler DraggablePointMouseDownEvent;
        public event PointDraggedEventHandler DraggablePointMouseUpEvent;

        private CoordConverter _coordinateConverter;

        List<Point> _areaCircleBoundary;
        List<Point> _areaBoundary;
        bool _areaSelectionJustMadeSoDontStartAnotherOnDoubleClick;

        List<Point> _areaFreehandBoundary;

        List<Point> _rulerAreaBoundary;
        bool _rulerAreaJustMadeSoDontStartAnotherOnDoubleClick;

        List<Point> _drawPath;
        bool _pathJustMadeSoDontStartAnotherOnDoubleClick;
                
        WriteableBitmap viewerBitmap;

        bool _isSelected;
        bool _settingShapes = false;

        internal Grid RootGrid;
        internal Grid gridView;
        internal Grid gridInspectionAreaLayers;
        internal Grid gridSelectionLayers;
        internal Grid gridTemporaryDrawPathLayers;
        internal Grid gridDrawPathLayers;
        internal Grid gridABLinesLayers;
        internal Grid gridGridLinesLayers;
        internal Grid gridTestStripsLayers;
        internal Grid gridDraggablePointsLayers;
        internal Grid gridMeasurementLayers;
        internal Grid gridCrosshairsLayers;
        internal Canvas canvasScrollWheelPan;
        internal Viewbox scrollWheelPanMarker;
        internal Label annotationLabel;
        internal Label annotationLabel2;
        internal Label annotationLabel3;
        internal System.Windows.Shapes.Path pathNorthArrow;
        internal Border mapBorderBrush;
    }

    namespace HelperCode
    {
        public enum MappingCursorType
        {
            NoCursorSet,
            WPCapture,
            AreaCapture,
            PathCapture,
            OutputCapture
        }
    }
}
