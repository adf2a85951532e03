/*
 * A WPF canvas layer that draws a list of DraggablePoint items as shapes at pixel positions
 * converted from real-world coordinates, with optional name labels, and lets the user drag them.
 * Setting ViewCoordinatesReal, or resizing the layer, rebuilds a CoordConverter, and every
 * pixel/real conversion goes through it. A full redraw clears all children and recreates them from
 * DraggablePoints, while UpdatePointPosition only moves shapes and labels that already exist.
 * Shapes and labels are matched to their point through Tag, which holds the point name. The mouse
 * handlers share _dragging and NameOfDragPoint: a press captures the mouse, moves reposition the
 * shape, and release or capture loss ends the drag, each raising an event with real coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


using Mapper.HelperCode;
using CoordConverter = Mapper.HelperCode.CoordConverter;

namespace Mapper.Layers
{
    /// <summary>
    /// Child elements are rebuilt on every full redraw, so any state held on them is lost when the
    /// view, size or point list changes.
    /// </summary>
    public class DraggablePointsLayer : Canvas
    {
        #region Public events

        /// <summary>
        /// The string is the point name taken from the shape's Tag. The Point is in real
        /// coordinates for down, move and mouse-up, and default (0,0) for double-click and capture
        /// loss.
        /// </summary>
        public delegate void PointDraggedEventHandler(object sender, KeyValuePair<string, Point> point);
        public event PointDraggedEventHandler PointDraggedEvent;
        public event PointDraggedEventHandler PointMouseDownEvent;
        public event PointDraggedEventHandler PointMouseUpEvent;
        public event PointDraggedEventHandler PointMouseDoubleClickEvent;

        #endregion

        private readonly Path _path = new Path();
        private readonly Path _pathBack = new Path();
        private readonly StreamGeometry _geometry = new StreamGeometry();

        private bool _pointsAreDraggable = true;
        private bool _movePointWhenDragged = true;
        /// <summary>
        /// The default of 1 leaves the layer fully opaque while dragging unless a caller lowers it.
        /// </summary>
        private double _layerOpacityDuringDrag = 1;
        /// <summary>
        /// Stays null until ViewCoordinatesReal is set, or a resize happens with a non-empty view
        /// rectangle, and redraws do nothing until then.
        /// </summary>
        private CoordConverter _coordConverter;

        private string _layerName = string.Empty;
        /// <summary>
        /// While this is Rect.Empty, resizing does not build a converter.
        /// </summary>
        private Rect _viewCoordinatesReal = Rect.Empty;
        private List<DraggablePoint> _draggablePoints;
        private List<Point> _boundaryCoordinatesReal = new List<Point>(); 

        /// <summary>
        /// Set by a single-click press and cleared by mouse-up or capture loss, and MouseMove only
        /// repositions while it is true.
        /// </summary>
        private bool _dragging;
        private Point _draggingPinPoint = new Point();

        public DraggablePointsLayer(string name)
        {
            LayerName = name;
            SizeChanged += Layer_SizeChanged;
        }

        /// <summary>
        /// The pixel rectangle always starts at (0,0) and takes the new size, so after a resize the
        /// same real view is stretched over the new canvas area.
        /// </summary>
        private void Layer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When the map is resized, remove and redraw the pushpins
            if (!_viewCoordinatesReal.IsEmpty)
                _coordConverter = new CoordConverter(new Rect(0, 0, e.NewSize.Width, e.NewSize.Height), ViewCoordinatesReal);
            // Runs even when the converter was not rebuilt; the redraw returns early if there is
            // no converter yet.
            UpdatePointsByFullRedraw();
        }

        #region "Properties"

        public string LayerName
        {
            get { return _layerName; }
            set { _layerName = value; }
        }

        /// <summary>
        /// Changing this does not redraw by itself; the Update overloads and UpdatePointPosition
        /// follow it with a redraw or reposition.
        /// </summary>
        public Rect ViewCoordinatesReal
        {
            get { return _viewCoordinatesReal; }
            set
            {
                if (_viewCoordinatesReal != value)
                {
                    _viewCoordinatesReal = value;
                    // ActualWidth and ActualHeight are 0 before the first layout pass, and the
                    // SizeChanged handler rebuilds the converter once the real size is known.
                    _coordConverter = new CoordConverter(new Rect(0, 0, ActualWidth, ActualHeight), ViewCoordinatesReal);
                }
            }
        }

        /// <summary>
        /// The corners are built lazily from the view rectangle only when the list is empty, then
        /// kept. For example, a view of (10, 20, 100, 50) gives (10,20), (10,70), (110,70),
        /// (110,20).
        /// </summary>
        public List<Point> BoundaryCoordinatesReal
        {
            get
            {
                if (_boundaryCoordinatesReal.Count == 0)
                    _boundaryCoordinatesReal = new List<Point>
                                                   {
                                                       new Point(ViewCoordinatesReal.X, ViewCoordinatesReal.Y),
                                                       new Point(ViewCoordinatesReal.X,
                                                                 ViewCoordinatesReal.Y + ViewCoordinatesReal.Height),
                                                       new Point(ViewCoordinatesReal.X + ViewCoordinatesReal.Width,
                                                                 ViewCoordinatesReal.Y + ViewCoordinatesReal.Height),
                                                       new Point(ViewCoordinatesReal.X + ViewCoordinatesReal.Width,
                                                                 ViewCoordinatesReal.Y)
                                                   };
                return _boundaryCoordinatesReal;
            }
            set
            {
                if (_boundaryCoordinatesReal != value)
                    _boundaryCoordinatesReal = value;
            }
        }

        /// <summary>
        /// Every assignment triggers a full redraw, even when the same list instance is assigned
        /// again.
        /// </summary>
        public List<DraggablePoint> DraggablePoints
        {
            get { return _draggablePoints; }
            set
            {
                _draggablePoints = value;
                UpdatePointsByFullRedraw();
            }
        }

        public bool PointsAreDraggable
        {
            get { return _pointsAreDraggable; }
            set { _pointsAreDraggable = value; }
        }

        public bool MovePointWhenDragged
        {
            get { return _movePointWhenDragged; }
            set { _movePointWhenDragged = value; }
        }

        public double LayerOpacityDuringDrag
        {
            get { return _layerOpacityDuringDrag; }
            set { _layerOpacityDuringDrag = value; }
        }
        #endregion

        public void Update(Rect viewCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            UpdatePointsByFullRedraw();
        }

        /// <summary>
        /// The view must be set first, because the DraggablePoints setter redraws right away with
        /// whatever converter exists at that moment.
        /// </summary>
        public void Update(Rect viewCoordinatesReal,
                           List<DraggablePoint> draggablePoints)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            DraggablePoints = draggablePoints;
        }

        // Redraws pushpins that have already been created (e.g. center of sectors, 
        // when a point hasn't moved outside a boundary, so creating the list again is not necessary)
        public void UpdatePointPosition(Rect viewCoordinatesReal, List<DraggablePoint> draggablePoints)
        {
            // Set first so the positions computed below use a converter built for the new view.
            ViewCoordinatesReal = viewCoordinatesReal;
            // With no list yet, the given list is adopted and a full redraw creates the shapes.
            if (DraggablePoints == null)
            {
                DraggablePoints = draggablePoints;
            }
            else
            {
                // This is the same list instance, so the replacements below change
                // _draggablePoints in place. Incoming points whose names are not already present
                // are neither added nor drawn.
                List<DraggablePoint> newDraggablePoints = _draggablePoints;
                foreach (var dr in draggablePoints)
                {
                    int index = GetIndexOfDraggablePoint(dr.PointName);
                    if (index >= 0)
                        newDraggablePoints[index] = dr;

                }
                _draggablePoints = newDraggablePoints;

                // Only position and label text change here; fill, border, size and handlers stay
                // as set by the last full redraw.
                foreach (var draggablePoint in draggablePoints)
                {
                    Point pixel = _coordConverter.RealToPixel_Point(draggablePoint.CenterUtm);

                    // Picks the first shape whose Tag matches, so point names need to be unique
                    // for the right shape to move. Filtering to Shape keeps the label TextBlocks,
                    // which carry the same Tag, out of this lookup.
                    Shape shape = Children.OfType<Shape>().Where(i => i.Tag.ToString() == draggablePoint.PointName).FirstOrDefault();
                    if (shape == null)
                        continue;
                    Canvas.SetLeft(shape, pixel.X - shape.Width / 2);
                    Canvas.SetTop(shape, pixel.Y - shape.Height / 2);

                    if (draggablePoint.DisplayName)
                    {
                        TextBlock textBlock = Children.OfType<TextBlock>().Where(i => i.Tag.ToString() == draggablePoint.PointName).FirstOrDefault();
                        textBlock.Text = draggablePoint.PointName;
                        // Same label offset as the full redraw: right by two thirds of the width
                        // and up by the full height. A point at pixel (100,100) that is 12×12 puts
                        // the label's top-left at (108, 88).
                        Canvas.SetLeft(textBlock, pixel.X + draggablePoint.PixelWidth / 1.5);
                        Canvas.SetTop(textBlock, pixel.Y - draggablePoint.PixelHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the position of the first point with this name, or -1 if there
        /// is none.
        /// </summary>
        private int GetIndexOfDraggablePoint(string name)
        {
            var position = DraggablePoints.Select((item, index) => new { Item = item, Index = index })
                       .Where(i => i.Item.PointName == name).FirstOrDefault();
            return position == null ? -1 : position.Index;
        }

        private void UpdatePointsByFullRedraw()
        {
            // Returns without clearing, so the children from the last successful redraw stay on
            // screen.
            if (_coordConverter == null)
                return;

            if (DraggablePoints == null)
                return;

            // Clear out the old displayed pins.
            Children.Clear();

            // Gives each shape a Name of "pt0", "pt1", … by its index in the list. The counter
            // also advances for points whose type matches no case.
            int i = 0;
            foreach (var draggablePoint in DraggablePoints)
            {
                Point pixel = _coordConverter.RealToPixel_Point(draggablePoint.CenterUtm);

                #region Choose how to draw the points

                // Handlers are attached only if PointsAreDraggable is true during this redraw, so
                // changing that property takes effect on the next full redraw.
                switch (draggablePoint.DraggablePointType)
                {
                    #region Circle

                    case DraggablePointTypes.Circle:
                        var ellipse = new Ellipse
                        {
                            Fill = new SolidColorBrush(draggablePoint.FillColor),
                            StrokeThickness = draggablePoint.BorderThickness,
                            Stroke = new SolidColorBrush(draggablePoint.BorderColor),
                            Width = draggablePoint.PixelWidth,
                            Height = draggablePoint.PixelHeight,
                            Tag = draggablePoint.PointName,
                            Name = "pt" + i.ToString(),
                            ToolTip = draggablePoint.PointToolTip,
                        };

                        if (PointsAreDraggable)
                        {
                            ellipse.Cursor = draggablePoint.DragCursor;
                            ellipse.MouseDown += dragPoint_MouseDown;
                            ellipse.MouseUp += dragPoint_MouseUp;
                            ellipse.MouseMove += dragPoint_MouseMove;
                            ellipse.LostMouseCapture += dragPoint_LostMouseCapture;
                        }

                        Children.Add(ellipse);

                        // Centres the shape on the converted point. At pixel (200,150), a 10×10
                        // ellipse gets left 195 and top 145.
                        Canvas.SetLeft(ellipse, pixel.X - ellipse.Width / 2);
                        Canvas.SetTop(ellipse, pixel.Y - ellipse.Height / 2);
                        break;

                    #endregion

                    #region Rectangle

                    case DraggablePointTypes.Square:
                        var square = new Rectangle
                        {
                            Fill = new SolidColorBrush(draggablePoint.FillColor),
                            StrokeThickness = draggablePoint.BorderThickness,
                            Stroke = new SolidColorBrush(draggablePoint.BorderColor),
                            Width = draggablePoint.PixelWidth,
                            Height = draggablePoint.PixelHeight,
                            Tag = draggablePoint.PointName,
                            Name = "pt" + i.ToString(),
                            ToolTip = draggablePoint.PointToolTip,
                        };

                        if (PointsAreDraggable)
                        {
                            square.Cursor = draggablePoint.DragCursor;
                            square.MouseDown += dragPoint_MouseDown;
                            square.MouseUp += dragPoint_MouseUp;
                            square.MouseMove += dragPoint_MouseMove;
                            square.LostMouseCapture += dragPoint_LostMouseCapture;
                        }

                        Children.Add(square);

                        Canvas.SetLeft(square, pixel.X - square.Width / 2);
                        Canvas.SetTop(square, pixel.Y - square.Height / 2);
                        break;

                    #endregion

                    #region Triangle

                    case DraggablePointTypes.Triangle:
                        var triangle = new Polygon
                        {
                            Fill = new SolidColorBrush(draggablePoint.FillColor),
                            StrokeThickness = draggablePoint.BorderThickness,
                            Stroke = new SolidColorBrush(draggablePoint.BorderColor),
                            Width = draggablePoint.PixelWidth,
                            Height = draggablePoint.PixelHeight,
                            Tag = draggablePoint.PointName,
                            Name = "pt" + i.ToString(),
                            ToolTip = draggablePoint.PointToolTip,
                        };

                        // The vertices are in a unit square, and Stretch.Fill scales them to Width
                        // × Height: the apex is at the top middle and the base runs along the
                        // bottom edge.
                        var hexTrianglePoints = new PointCollection();
                        hexTrianglePoints.Add(new Point(0, 1));
                        hexTrianglePoints.Add(new Point(0.5, 0));
                        hexTrianglePoints.Add(new Point(1, 1));
                        triangle.Points = hexTrianglePoints;
                        triangle.Stretch = Stretch.Fill;

                        if (PointsAreDraggable)
                        {
                            triangle.Cursor = draggablePoint.DragCursor;
                            triangle.MouseDown += dragPoint_MouseDown;
                            triangle.MouseUp += dragPoint_MouseUp;
                            triangle.MouseMove += dragPoint_MouseMove;
                            triangle.LostMouseCapture += dragPoint_LostMouseCapture;
                        }

                        Children.Add(triangle);

                        Canvas.SetLeft(triangle, pixel.X - triangle.Width / 2);
                        Canvas.SetTop(triangle, pixel.Y - triangle.Height / 2);
                        break;

                    #endregion

                    #region Plus

                    case DraggablePointTypes.Cross:
                    // Unlike the other built-in shapes, size, tag, name and tooltip are set after
                    // the outline below is assigned.
                    var plusShape = new Polygon
                    {
                        Fill = new SolidColorBrush(draggablePoint.FillColor),
                        StrokeThickness = draggablePoint.BorderThickness,
                        Stroke = new SolidColorBrush(draggablePoint.BorderColor),
                    };
                    // The bar width is a fraction of the shape's size, so a 20-pixel-wide cross
                    // has vertical and horizontal bars 1 pixel thick.
                    const double barThickness = 0.05;
                    PointCollection hexPlusPoints = new PointCollection();
                    // The twelve vertices trace the plus outline clockwise from the left end of
                    // the horizontal bar's top edge.
                    hexPlusPoints.Add(new Point(0, 0.5 - barThickness / 2));
                    hexPlusPoints.Add(new Point(0.5 - barThickness / 2, 0.5 - barThickness / 2));
                    hexPlusPoints.Add(new Point(0.5 - barThickness / 2, 0));
                    hexPlusPoints.Add(new Point(0.5 + barThickness / 2, 0));
                    hexPlusPoints.Add(new Point(0.5 + barThickness / 2, 0.5 - barThickness / 2));
                    hexPlusPoints.Add(new Point(1, 0.5 - barThickness / 2));
                    hexPlusPoints.Add(new Point(1, 0.5 + barThickness / 2));
                    hexPlusPoints.Add(new Point(0.5 + barThickness / 2, 0.5 + barThickness / 2));
                    hexPlusPoints.Add(new Point(0.5 + barThickness / 2, 1));
                    hexPlusPoints.Add(new Point(0.5 - barThickness / 2, 1));
                    hexPlusPoints.Add(new Point(0.5 - barThickness / 2, 0.5 + barThickness / 2));
                    hexPlusPoints.Add(new Point(0, 0.5 + barThickness / 2));
                        plusShape.Points = hexPlusPoints;
                        plusShape.Stretch = Stretch.Fill;

                        plusShape.Width = draggablePoint.PixelWidth;
                        plusShape.Height = draggablePoint.PixelHeight;
                        plusShape.Tag = draggablePoint.PointName;
                        plusShape.Name = "pt" + i.ToString();
                        plusShape.ToolTip = draggablePoint.PointToolTip;

                        if (PointsAreDraggable)
                        {
                            plusShape.Cursor = draggablePoint.DragCursor;
                            plusShape.MouseDown += dragPoint_MouseDown;
                            plusShape.MouseUp += dragPoint_MouseUp;
                            plusShape.MouseMove += dragPoint_MouseMove;
                            plusShape.LostMouseCapture += dragPoint_LostMouseCapture;
                        }

                        Children.Add(plusShape);

                        Canvas.SetLeft(plusShape, pixel.X - plusShape.Width / 2);
                        Canvas.SetTop(plusShape, pixel.Y - plusShape.Height / 2);
                        break;

                    #endregion

                    #region Custom

                    case DraggablePointTypes.Custom:
                        // Uses the shape instance the point supplies rather than building a new
                        // one. Children.Clear above removes it from this canvas, so adding it
                        // again on a later redraw does not hit WPF's single-parent rule.
                        var customShape = draggablePoint.CustomPointShape;
                        customShape.Width = draggablePoint.PixelWidth;
                        customShape.Height = draggablePoint.PixelHeight;
                        customShape.Tag = draggablePoint.PointName;
                        customShape.Name = "pt" + i.ToString();
                        customShape.ToolTip = draggablePoint.PointToolTip;

                        if (PointsAreDraggable)
                        {
                            customShape.Cursor = draggablePoint.DragCursor;
                            customShape.MouseDown += dragPoint_MouseDown;
                            customShape.MouseUp += dragPoint_MouseUp;
                            customShape.MouseMove += dragPoint_MouseMove;
                            customShape.LostMouseCapture += dragPoint_LostMouseCapture;
                        }

                        Children.Add(customShape);

                        Canvas.SetLeft(customShape, pixel.X - customShape.Width / 2);
                        Canvas.SetTop(customShape, pixel.Y - customShape.Height / 2);
                        break;

                        #endregion

                }

                #endregion

                // The label's Tag equals the point name, which is how UpdatePointPosition and
                // MouseMove find the label belonging to a shape.
                if (draggablePoint.DisplayName)
                {
                    var textblock = new TextBlock
                    {
                        Text = draggablePoint.PointName,
                        Tag = draggablePoint.PointName,
                        FontSize = draggablePoint.FontSize

                    };
                    Children.Add(textblock);

                    Canvas.SetLeft(textblock, pixel.X + draggablePoint.PixelWidth / 1.5);
                    Canvas.SetTop(textblock, pixel.Y - draggablePoint.PixelHeight);
                }

                i = i + 1;
            }
            // Requests a re-render after all children have been replaced.
            InvalidateVisual();
        }

        /// <summary>
        /// Set from the pressed shape's Tag on every mouse-down, and included in all events raised
        /// until the next press.
        /// </summary>
        public string NameOfDragPoint { get; set; }

        private void mouseButtonEventHandler(object sender, MouseButtonEventArgs e)
        {
        }

        #region Draggable Points

        /// <summary>
        /// Every shape created in the full redraw gets this handler, and sender is cast to Shape
        /// because only Shapes are wired here.
        /// </summary>
        private void dragPoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var shape = (Shape)sender;

            NameOfDragPoint = shape.Tag.ToString();
            #region Handle Double Click
            // A double-click only raises the double-click event with a default Point; it neither
            // starts a drag nor captures the mouse.
            if (e.ClickCount > 1)
            {
                if (PointMouseDoubleClickEvent != null)
                    PointMouseDoubleClickEvent(this, new KeyValuePair<string, Point>(NameOfDragPoint, new Point()));
            }
            #endregion

            else
            {
                _dragging = true;
                // Records the press position in canvas pixels.
                _draggingPinPoint = e.GetPosition(this);

                var pixel = e.GetPosition(this);

                if (PointMouseDownEvent != null)
                    PointMouseDownEvent(this, new KeyValuePair<string, Point>(NameOfDragPoint, _coordConverter.PixelToReal_Point(pixel)));

                // Capture keeps MouseMove and MouseUp going to this shape even when the cursor
                // moves faster than the shape follows it.
                shape.CaptureMouse();
            }
            // Marked handled in both branches, so the press does not bubble up to elements under
            // the layer.
            e.Handled = true;
        }

        private void dragPoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases that arrive without a drag in progress, such as the second click of a
            // double-click, are ignored.
            if (_dragging)
            {
                // Cleared before ReleaseMouseCapture below, so the LostMouseCapture that release
                // raises finds no drag and does not report a second mouse-up.
                _dragging = false;

                if (PointMouseUpEvent != null)
                {
                    var pixel = e.GetPosition(this);
                    PointMouseUpEvent(this, new KeyValuePair<string, Point>(NameOfDragPoint, _coordConverter.PixelToReal_Point(pixel)));
                }

                // Puts back the full opacity that MouseMove may have lowered to
                // LayerOpacityDuringDrag.
                Opacity = 1.0;
                ((Shape)sender).ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Ends a drag whose capture was lost without a mouse-up. No position is available here, so
        /// the mouse-up event gets a default Point.
        /// </summary>
        void dragPoint_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_dragging)
            {
                _dragging = false;

                if (PointMouseUpEvent != null)
                    PointMouseUpEvent(this, new KeyValuePair<string, Point>(NameOfDragPoint, new Point()));

                Opacity = 1.0;
                ((Shape)sender).ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Only the on-screen element moves; CenterUtm on the point is not changed here, so a later
        /// full redraw puts the shape back at CenterUtm unless a PointDraggedEvent handler updates
        /// it.
        /// </summary>
        private void dragPoint_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging)
            {
                var shape = (Shape)sender;

                // Set on every move while dragging, and restored to 1.0 when the drag ends.
                Opacity = LayerOpacityDuringDrag;

                #region Set New Position

                var point = e.GetPosition(this);

                // Centres the shape on the cursor, using the same half-size offsets as the redraw.
                Canvas.SetLeft(shape, point.X - shape.Width / 2);
                Canvas.SetTop(shape, point.Y - shape.Height / 2);

                // Finds the label by matching Tag, and a point drawn without DisplayName has no
                // label, so null is skipped.
                var textblock = Children.OfType<TextBlock>().Where(i => i.Tag.ToString() == shape.Tag.ToString()).FirstOrDefault();
                if (textblock != null)
                {
                    // Uses the shape's rendered size for the same two-thirds-right, full-height-up
                    // label offset as the redraw.
                    Canvas.SetLeft(textblock, point.X + shape.ActualWidth / 1.5);
                    Canvas.SetTop(textblock, point.Y - shape.ActualHeight);
                }
                #endregion

                // Reports the cursor position converted to real coordinates on every move, so
                // listeners get a continuous stream during a drag.
                if (PointDraggedEvent != null)
                    PointDraggedEvent(this, new KeyValuePair<string, Point>(NameOfDragPoint, _coordConverter.PixelToReal_Point(point)));
            }
        }

        public EventHandler dragPointEllipse_LayoutUpdated { get; set; }

        #endregion
    }
}
