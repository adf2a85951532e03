/*
 * Declares the shared state, public events and event-argument types of the map user control's
 * partial class. Layer-visibility flags start from the matching Header defaults. Point lists hold
 * the boundaries of area, freehand, circle and ruler shapes and the drawn path. The nested
 * delegates and argument classes define what each event hands its subscribers; most
 * pointer-related arguments carry a location in both pixel and real coordinates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Mapper.HelperCode;
using Shapes;
using Point = System.Windows.Point;

namespace Mapper
{
    /// <summary>
    /// Interaction logic for MapControl.xaml
    /// </summary>
    public partial class MapControl : UserControl, INotifyPropertyChanged
    {
        System.Windows.Size sizeOfMapWindowInPixels;

        bool showGrid = false;

        MappingCursorType typeOfCursor;
        /// <summary>
        /// Each layer flag starts from its Header constant rather than from false, so changing a
        /// Header default changes the control's initial visibility for that layer.
        /// </summary>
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

        /// <summary>
        /// The magic-wand start point reuses the point-picked delegate, so its subscribers receive
        /// the same real location, button and modifier keys as a plain point pick.
        /// </summary>
        public event OnPointPickedHandler MagicWandInitialPointSelectedEvent;

        public event OnRectangleAreaSelectedHandler RectangleAreaSelectedEvent;

        public event OnPolygonAreaSelectedHandler PolygonAreaSelectedEvent;

        public event OnDrawPathChangedHandler DrawPathChangedEvent;

        /// <summary>
        /// The eye dropper, paint brush and paint bucket events share this signature, so one
        /// handler method can serve all three tools.
        /// </summary>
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

        /// <summary>
        /// These two events use the draggable-points layer's own delegate type instead of one
        /// declared in this class.
        /// </summary>
        public event Layers.DraggablePointsLayer.PointDraggedEventHandler DraggablePointMouseDownEvent;
        public event Layers.DraggablePointsLayer.PointDraggedEventHandler DraggablePointMouseUpEvent;

        private CoordConverter _coordinateConverter;

        List<Point> _areaCircleBoundary;
        List<Point> _areaBoundary;
        /// <summary>
        /// Each JustMade flag sits beside the boundary or path list with the same prefix.
        /// </summary>
        bool _areaSelectionJustMadeSoDontStartAnotherOnDoubleClick;

        List<Point> _areaFreehandBoundary;

        List<Point> _rulerAreaBoundary;
        bool _rulerAreaJustMadeSoDontStartAnotherOnDoubleClick;

        List<Point> _drawPath;
        bool _pathJustMadeSoDontStartAnotherOnDoubleClick;
                
        WriteableBitmap viewerBitmap;

        bool _isSelected;
        bool _settingShapes = false;

        #region Delegates and EventArgs

        public delegate void OnMouseMoveHandler(object sender, OnMouseMoveEventArgs e);
        /// <summary>
        /// Mouse down and mouse up reuse the move argument type, so all three events carry the same
        /// pixel location, real location and Flag fields.
        /// </summary>
        public delegate void OnMouseDownHandler(object sender, OnMouseMoveEventArgs e);
        public delegate void OnMouseUpHandler(object sender, OnMouseMoveEventArgs e);
        public delegate void OnMouseWheelHandler(object sender, OnMouseWheelEventArgs e);
        public delegate void OnMouseLeaveHandler(object sender, MouseEventArgs e);
        public delegate void OnInspectHandler(object sender, OnInspectEventArgs e);
        public delegate void OnPointPickedHandler(object sender, OnPointPickedEventArgs e);
        public delegate void OnRectangleAreaSelectedHandler(object sender, OnRectangleAreaSelectedEventArgs e);
        public delegate void OnPolygonAreaSelectedHandler(object sender, OnPolygonAreaSelectedEventArgs e);
        public delegate void OnDrawPathChangedHandler(object sender, OnDrawPathChangedEventArgs e);
        public delegate void OnFirstResizeHandler(object sender, EventArgs e);
        /// <summary>
        /// This handler passes the area as a bare double, not inside an EventArgs object, so there
        /// is no argument object that later fields could be added to.
        /// </summary>
        public delegate void OnSelectedAreaChangedHandler(object sender, double area);
        /// <summary>
        /// The view rectangle passed to subscribers is in real coordinates, not pixels.
        /// </summary>
        public delegate void OnViewChangedChangedHandler(object sender, Rect viewCoordinatesReal);

        public class OnMouseMoveEventArgs : EventArgs
        {
            public Point location_Pixel;
            public Point location_Real;
            public bool Flag;
        }

        public class OnMouseWheelEventArgs : EventArgs
        {
            public Point location_Pixel;
            public Point location_Real;
            /// <summary>
            /// Delta is an int, matching the type of the WPF mouse-wheel delta.
            /// </summary>
            public int Delta;
        }

        public class OnInspectEventArgs : EventArgs
        {
            public Point location_Pixel;
            public Point location_Real;
            public string InspectionType;
            public Rect Rectangle_Real;
            /// <summary>
            /// ClearPreviousSelections is the only field here with an initializer: a new instance
            /// reports true unless whoever raises the event sets it to false.
            /// </summary>
            public bool ClearPreviousSelections = true;
            public bool SelectToHere;
            public double Heading;
            /// <summary>
            /// Polygon uses ShapePolyLine from the Shapes namespace rather than a list of points,
            /// unlike the boundary in the polygon-area arguments.
            /// </summary>
            public ShapePolyLine Polygon;
            public bool InspectInside;
            /// <summary>
            /// MouseArgs holds the raw WPF mouse arguments, so a subscriber can read button and
            /// pointer state that the other fields do not copy.
            /// </summary>
            public MouseEventArgs MouseArgs;
        }

        public class OnPointPickedEventArgs : EventArgs
        {
            public Point location_Real;
            /// <summary>
            /// The pressed button and modifier keys let one subscriber tell apart, for example, a
            /// left click from a Ctrl+right click on the same point.
            /// </summary>
            public MouseButton PressedButton;
            public ModifierKeys ModifierKeysKeyDown;
        }

        public class OnRectangleAreaSelectedEventArgs : EventArgs
        {
            public Rect Rectangle;
            public ModifierKeys ModifierKeysKeyDown;
            public MouseButton PressedButton;
        }

        public class OnPolygonAreaSelectedEventArgs : EventArgs
        {
            /// <summary>
            /// Boundary is a flat list of polygon vertices in the order they are stored.
            /// </summary>
            public List<Point> Boundary;
            public ModifierKeys ModifierKeysKeyDown;
            public MouseButton PressedButton;
        }

        public class OnDrawPathChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Path is a list of point lists, so a single change event can carry several separate
            /// polylines at once.
            /// </summary>
            public List<List<Point>> Path;
        }

        #endregion
    }

}
