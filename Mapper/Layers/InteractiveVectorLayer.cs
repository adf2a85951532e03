/*
 * Draws a set of map shapes on a WPF Canvas as Path children. Each shape's real-world coordinates
 * are turned into pixels by a CoordConverter, which is built from the current view rectangle and
 * the canvas size. Shapes are stored by Id, each with a flag that marks it for redraw.
 * UpdateShapesLayout turns flagged entries (or all entries) into geometry, puts each new Path at
 * its predecessor's child index, keeps optional name labels as TextBlocks, and then clears the
 * flags. Nothing is drawn until ViewCoordinatesReal has been set, because the converter is created
 * only there. Each Path carries its shape Id in Tag, which the mouse handlers use to find the
 * shape again, thicken or restore its stroke, and raise ShapeMouseUp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using Shapes;
using System.Windows;
using System.Windows.Input;
using Mapper.HelperCode;

namespace Mapper.Layers
{
    /// <summary>
    /// The canvas children are of two kinds: one Path per shape, tracked in Paths, and label
    /// TextBlocks whose Tag is the shape Id as a string.
    /// </summary>
    public class InteractiveVectorLayer : Canvas
    {
        /// <summary>
        /// Raised only for ShapePolyLineWithHoles and ShapeCircle shapes, when a mouse button is
        /// released over their Path; the args carry the shape and the original mouse event.
        /// </summary>
        public delegate void ShapeMouseUpEventHandler(object sender, ShapeMouseEventArgs e);
        public event ShapeMouseUpEventHandler ShapeMouseUp;

        /// <summary>
        /// Null until ViewCoordinatesReal is first assigned, and UpdateShapesLayout does nothing
        /// while it is null; it is rebuilt whenever the view rectangle or the canvas size changes.
        /// </summary>
        private CoordConverter _coordConverter;
        private Rect _viewCoordinatesReal = Rect.Empty;
        /// <summary>
        /// One label background shared by every label TextBlock.
        /// </summary>
        private SolidColorBrush _labelBackGroundBrush;
        #region Public Properties
        /// <summary>
        /// The rendered Path for each shape Id, created lazily by UpdateShapesLayout; an entry is
        /// dropped once its Id is no longer in Shapes.
        /// </summary>
        public Dictionary<int, Path> Paths { get; set; }
        public string LayerName { get; set; }
        /// <summary>
        /// The real-world rectangle that is mapped onto the whole canvas.
        /// </summary>
        public Rect ViewCoordinatesReal
        {
            get { return _viewCoordinatesReal; }
            set
            {
                if (_viewCoordinatesReal != value)
                {
                    _viewCoordinatesReal = value;
                    // Uses ActualWidth and ActualHeight as they are at the moment of assignment;
                    // later resizes are picked up in SelectionLayer_SizeChanged.
                    _coordConverter = new CoordConverter(new Rect(0, 0, this.ActualWidth, this.ActualHeight), ViewCoordinatesReal);
                }
            }
        }

        /// <summary>
        /// Keyed by shape Id. The bool is a redraw flag: true means the next incremental layout
        /// must rebuild this shape's Path, and it is reset to false once the Path is built.
        /// </summary>
        private Dictionary<int, KeyValuePair<bool, IShape>> _shapes;
        public Dictionary<int, KeyValuePair<bool, IShape>> Shapes
        {
            get { return _shapes; }
            set
            {
                // This is a reference comparison, so assigning a new dictionary always triggers a
                // full redraw, while re-assigning the same instance does nothing; edits made in
                // place do not pass through here.
                if (_shapes != value)
                {
                    _shapes = value;
                    UpdateShapesLayout(true);
                }
            }
        }

        /// <summary>
        /// Every entry starts flagged for redraw. A duplicate Id makes Dictionary.Add throw
        /// ArgumentException before Shapes is replaced, so the old set stays in place.
        /// </summary>
        public void SetShapes(List<IShape> shapes)
        {
            Dictionary<int, KeyValuePair<bool, IShape>> newShapes = new Dictionary<int, KeyValuePair<bool, IShape>>();
            foreach (IShape shape in shapes)
            {
                newShapes.Add(shape.Id, new KeyValuePair<bool, IShape>(true, shape));
            }
            Shapes = newShapes;
        }
        #endregion

        /// <summary>
        /// The union of all shape bounds in real coordinates. For example, bounds X 0..10, Y 0..5
        /// and X 5..20, Y -2..3 give Rect(0, -2, 20, 7).
        /// </summary>
        public Rect Envelope
        {
            get
            {
                if (Shapes != null && Shapes.Count > 0)
                {
                    // Seeded with the opposite extremes so that the first shape's bounds replace
                    // them.
                    double envMinX = double.MaxValue;
                    double envMinY = double.MaxValue;
                    double envMaxX = double.MinValue;
                    double envMaxY = double.MinValue;
                    foreach (IShape shape in Shapes.Values.Select(kvp => kvp.Value))
                    {
                        envMinX = Math.Min(envMinX, shape.MinX);
                        envMinY = Math.Min(envMinY, shape.MinY);
                        envMaxX = Math.Max(envMaxX, shape.MaxX);
                        envMaxY = Math.Max(envMaxY, shape.MaxY);
                    }
                    return new Rect(envMinX, envMinY, envMaxX - envMinX, envMaxY - envMinY);
                }
                // Returned when Shapes is null or empty.
                return Rect.Empty;
            }
        }
       
        public InteractiveVectorLayer(string name)
        {
            this.LayerName = name;

            // Rebuilds the converter and redraws every shape whenever the canvas is resized.
            this.SizeChanged += new SizeChangedEventHandler(SelectionLayer_SizeChanged);
            // White at alpha 100 of 255, so the map under a label stays partly visible. Freezing
            // makes the brush unchangeable, so every label can share the one instance.
            _labelBackGroundBrush = new SolidColorBrush(Color.FromArgb(100, 255, 255, 255));
            _labelBackGroundBrush.Freeze();
        }

        private void SelectionLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The converter is only rebuilt once it exists; before the first view rectangle there
            // is nothing to convert, and UpdateShapesLayout returns early anyway.
            if (_coordConverter != null)
            {
                _coordConverter = new CoordConverter(new Rect(0, 0, this.ActualWidth, this.ActualHeight), ViewCoordinatesReal);
            }
            UpdateShapesLayout(true);
        }

        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Path path = (Path)sender;
            // Tag holds the int Id that GetNewPath stored on the Path.
            int shapeId = (int)(path).Tag;   
            // If no entry has this Id, FirstOrDefault returns a default pair whose inner Value is
            // null, so the null check below skips the event.
            IShape shape = (from s in Shapes where s.Key == shapeId select s).FirstOrDefault().Value.Value;
            if (shape != null)
            {
                // Types are matched by exact full name, so a subclass falls into default.
                // ShapePolyLine, ShapeLine and ShapeBox also land there, and raise no event and
                // get no highlight in any of the three handlers.
                switch (shape.GetType().ToString())
                {
                    case "Shapes.ShapePolyLineWithHoles":
                        ShapePolyLineWithHoles shp = (ShapePolyLineWithHoles)shape;
                        if (ShapeMouseUp != null)
                        {
                            ShapeMouseUp(this, new ShapeMouseEventArgs() { Shape = shp, MouseEventArgs = e });
                        }
                        break;
                    case "Shapes.ShapeCircle":
                        ShapeCircle circle = (ShapeCircle)shape;
                        if (ShapeMouseUp != null)
                        {
                            ShapeMouseUp(this, new ShapeMouseEventArgs() { Shape = circle, MouseEventArgs = e });
                        }
                        break;
                    default:
                        System.Console.WriteLine(shape.GetType().ToString());
                        break;
                }
            }
        }

        private void path_MouseLeave(object sender, MouseEventArgs e)
        {
            Path path = (Path)sender;
            int shapeId = (int)(path).Tag;
            IShape shape = (from s in Shapes where s.Key == shapeId select s).FirstOrDefault().Value.Value;
            if (shape != null)
            {
                switch (shape.GetType().ToString())
                {
                    case "Shapes.ShapePolyLineWithHoles":
                        ShapePolyLineWithHoles shp = (ShapePolyLineWithHoles)shape;
                        // Undoes path_MouseEnter: the stroke width goes back to the shape's
                        // LineWidth and the fill is taken from the shape again.
                        path.Fill = shp.Fill;
                        path.StrokeThickness = shp.LineWidth;
                        break;
                    case "Shapes.ShapeCircle":
                        ShapeCircle circle = (ShapeCircle)shape;
                        // Restores the boundary width, which path_MouseEnter may have set to a
                        // fixed 2.0.
                        path.StrokeThickness = circle.BoundaryWidth ;
                        break;
                    default:
                        System.Console.WriteLine(shape.GetType().ToString());
                        break;
                }
            }
        }

        private void path_MouseEnter(object sender, MouseEventArgs e)
        {
            Path path = (Path)sender;
            int shapeId = (int)(path).Tag;
            IShape shape = (from s in Shapes where s.Key == shapeId select s).FirstOrDefault().Value.Value;
            if (shape != null)
            {
                switch (shape.GetType().ToString())
                {
                    case "Shapes.ShapePolyLineWithHoles":
                        ShapePolyLineWithHoles shp = (ShapePolyLineWithHoles)shape;
                        // Highlight by doubling the stroke, e.g. a LineWidth of 1.5 becomes 3.0
                        // while the pointer is over the shape.
                        path.StrokeThickness = shp.LineWidth * 2.0;
                        break;
                    case "Shapes.ShapeCircle":
                        ShapeCircle circle = (ShapeCircle)shape;
                        // Doubling a zero width would still give 0, so a circle without a boundary
                        // gets a fixed 2.0 to make the highlight visible.
                        if (circle.BoundaryWidth == 0.0)
                        {
                            path.StrokeThickness = 2.0;
                        }
                        else
                        {
                            path.StrokeThickness = circle.BoundaryWidth * 2.0;
                        }
                        break;
                    default:
                        System.Console.WriteLine(shape.GetType().ToString());
                        break;
                }
            }
        }

        #region Update the layout
        /// <summary>
        /// Merges shapes into the current set, replacing any entry with the same Id and flagging
        /// each given shape for redraw, then rebuilds only the flagged entries. Shapes not in the
        /// list keep their existing Paths. If Shapes was null, assigning the empty dictionary first
        /// runs a full layout over nothing.
        /// </summary>
        public void Add(Rect viewCoordinatesReal, List<IShape> shapes)
        {
            // Set first so that the converter reflects this view before any geometry is built.
            ViewCoordinatesReal = viewCoordinatesReal;
            if (Shapes == null)
            {
                Shapes = new Dictionary<int, KeyValuePair<bool, IShape>>();
            }
            foreach (IShape shape in shapes)
            {
                if (!Shapes.ContainsKey(shape.Id))
                {
                    Shapes.Add(shape.Id, new KeyValuePair<bool, IShape>(true, shape));
                }
                else
                {
                    // Overwriting an existing Id also sets its redraw flag again.
                    Shapes[shape.Id] = new KeyValuePair<bool, IShape>(true, shape);
                }
            }
            UpdateShapesLayout(false);
        }

        /// <summary>
        /// Rebuilds every shape for the new view.
        /// </summary>
        public void Update(Rect viewCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            UpdateShapesLayout(allShapesDirty: true);
        }

        /// <summary>
        /// Replaces the whole set. SetShapes assigns a new dictionary, so the Shapes setter runs a
        /// full redraw, and shapes missing from the list lose their Paths and labels.
        /// </summary>
        public void Update(Rect viewCoordinatesReal, List<IShape> shapes)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            SetShapes(shapes);
        }

        /// <summary>
        /// Builds an open, unfilled figure. For points [a, b, c] it starts at a and draws a→b→c; an
        /// empty list adds nothing.
        /// </summary>
        private void AddPolyLine(StreamGeometryContext sgc, List<Point> coordinates)
        {
            if (coordinates.Count <= 0)
                return;
            sgc.BeginFigure(coordinates[0], isFilled: false, isClosed: false);
            if (coordinates.Count > 0)
                sgc.PolyLineTo(AllButFirst(coordinates), isStroked: true, isSmoothJoin: true);
        }

        /// <summary>
        /// Builds a closed figure, so the last point is joined back to the first; filled decides
        /// whether the figure contributes to the geometry's fill area.
        /// </summary>
        private void AddRing(StreamGeometryContext sgc, List<Point> coordinates, bool filled)
        {
            if (coordinates.Count <= 0)
                return;
            sgc.BeginFigure(coordinates[0], isFilled: filled, isClosed: true);
            if (coordinates.Count > 0)
                sgc.PolyLineTo(AllButFirst(coordinates), isStroked: true, isSmoothJoin: true);
        }
        #region Helpers

        /// <summary>
        /// Copies every point from index 1 on, e.g. [a, b, c] gives [b, c]. Callers return on an
        /// empty list first, so the capacity is never negative; a single point yields an empty list
        /// and a figure with no segments.
        /// </summary>
        private List<Point> AllButFirst(List<Point> coordinates)
        {
            List<Point> tempCoordinates = new List<Point>(coordinates.Count - 1);
            for (int i = 1; i < coordinates.Count; i++)
                tempCoordinates.Add(coordinates[i]);
            return tempCoordinates;
        }
        #endregion

        /// <summary>
        /// With allShapesDirty true every entry is rebuilt; with false only entries whose flag is
        /// true are rebuilt.
        /// </summary>
        private void UpdateShapesLayout(bool allShapesDirty = false)
        {
            // Without a converter there is no pixel mapping, so nothing is drawn until
            // ViewCoordinatesReal is set.
            if (_coordConverter == null || Shapes == null)
                return;
            if (Paths != null)
            {
                // Ids are collected first and removed after the loop, instead of changing Paths
                // while its Keys are being enumerated.
                List<int> removeKeys = new List<int>();

                foreach (int key in Paths.Keys)
                {
                    if (!Shapes.ContainsKey(key))
                    {
                        // A Path whose Id has left Shapes is taken off the canvas along with its
                        // label.
                        this.Children.Remove(Paths[key]);
                        RemoveTextBlock(key.ToString());
                        removeKeys.Add(key);
                    }
                }
                if (removeKeys.Count > 0)
                {
                    foreach (int key in removeKeys)
                    {
                        Paths.Remove(key);
                    }
                }
            }
            if (Paths == null)
            {
                // The shape count is only a capacity hint.
                Paths = new Dictionary<int, Path>(Shapes.Count);
            }

            int i = 0;
            {
                // Holds the Ids built in this pass; their flags are cleared after the loop, so
                // Shapes is not written while its Values are being enumerated.
                List<int> clean = new List<int>();
                foreach (var shapeEntry in Shapes.Values)
                {
                    if (allShapesDirty || shapeEntry.Key)
                    {
                        IShape shape = shapeEntry.Value;
                        switch (shape.GetType().ToString())
                        {
                            case "Shapes.ShapePolyLineWithHoles":
                                #region IMPLEMENTATION FOR POLYGONS
                                {

                                    ShapePolyLineWithHoles pw = (ShapePolyLineWithHoles)shape;
                                    // The label sits at the first vertex of the outer ring, in
                                    // pixels.
                                    if (pw.DisplayLabel)
                                    {
                                        UpdateTextBlock(shape.Id.ToString(), shape.ShapeName, _coordConverter.RealToPixel_Point(pw.PolyParts[0][0]));
                                    }
                                    else
                                    {
                                        int id = shape.Id;
                                        RemoveTextBlock(id.ToString());
                                    }
                                    // PolyParts[0] is used as the outer ring; every later part is
                                    // treated as a hole.
                                    StreamGeometry sgOut = new StreamGeometry();
                                    using (StreamGeometryContext sgc = sgOut.Open())
                                    {
                                        List<Point> coordinatesNew = pw.PolyParts[0].Select(p => _coordConverter.RealToPixel_Point(p)).ToList();
                                        AddRing(sgc, coordinatesNew, true);
                                    }

                                    StreamGeometry sgIn = new StreamGeometry();
                                    // With a single part, sgIn stays empty and the exclusion below
                                    // leaves the outer ring unchanged.
                                    if (pw.PolyParts.Count > 1)
                                    {
                                        using (StreamGeometryContext sgc = sgIn.Open())
                                        {
                                            for (int pCount = 1; pCount < pw.PolyParts.Count; pCount++)
                                            {
                                                List<Point> coordinatesNew = pw.PolyParts[pCount].Select(p => _coordConverter.RealToPixel_Point(p)).ToList();
                                                AddRing(sgc, coordinatesNew, true);
                                            }
                                        }
                                    }

                                    // Exclude subtracts the combined hole area from the outer
                                    // ring, so holes show through; the stroke is black and the
                                    // fill comes from the shape.
                                    CombinedGeometry cg = new CombinedGeometry(GeometryCombineMode.Exclude, sgOut, sgIn);
                                    Path p1 = GetNewPath(pw, Colors.Black, pw.Fill, pw.LineWidth, cg, pw.Id);

                                    // An existing Path is replaced at the same child index. Later
                                    // children draw on top, so this keeps the redrawn shape at its
                                    // place in the drawing order.
                                    if (Paths.ContainsKey(shape.Id))
                                    {
                                        #region PATH
                                        {
                                            Path oldPath = Paths[shape.Id];
                                            int location = Children.IndexOf(oldPath);
                                            this.Children.RemoveAt(location);
                                            this.Children.Insert(location, p1);
                                            // The dictionary now points to the new Path; the old
                                            // one is no longer in Children.
                                            Paths[shape.Id] = p1;
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        Paths.Add(shape.Id, p1);
                                        this.Children.Add(p1);
                                    }
                                }
                                #endregion
                                break;
                            case "Shapes.ShapePolyLine":
                                #region IMPLEMENTATION FOR POLYLINES
                                {
                                    ShapePolyLine pw = (ShapePolyLine)shape;
                                    if (pw.DisplayLabel)
                                    {
                                        // The label goes at the first point of the line.
                                        UpdateTextBlock(shape.Id.ToString(), shape.ShapeName, _coordConverter.RealToPixel_Point(pw.Points[0]));
                                    }
                                    else
                                    {
                                        int id = shape.Id;
                                        RemoveTextBlock(id.ToString());
                                    }

                                    StreamGeometry sgOut = new StreamGeometry();
                                    using (StreamGeometryContext sgc = sgOut.Open())
                                    {
                                        List<Point> coordinatesNew = pw.Points.Select(p => _coordConverter.RealToPixel_Point(p)).ToList();
                                        AddPolyLine(sgc, coordinatesNew);
                                    }

                                    // Polylines get no fill, only a stroke in LineColor.
                                    Path p1 = GetNewPath(pw, pw.LineColor, null, pw.LineWidth, sgOut, pw.Id);

                                    // Same in-place swap as for polygons, keeping the drawing
                                    // order.
                                    if (Paths.ContainsKey(shape.Id))
                                    {
                                        #region PATH
                                        {
                                            Path oldPath = Paths[shape.Id];
                                            int location = Children.IndexOf(oldPath);
                                            this.Children.RemoveAt(location);
                                            this.Children.Insert(location, p1);
                                            Paths[shape.Id] = p1;
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        Paths.Add(shape.Id, p1);
                                        this.Children.Add(p1);
                                    }
                                }
                                #endregion
                                break;
                            case "Shapes.ShapeCircle":
                                #region IMPLEMENTATION FOR CIRCLES
                                {

                                    ShapeCircle circle = (ShapeCircle)shape;
                                    if (circle.DisplayLabel)
                                    {
                                        // The label goes at the circle's center.
                                        UpdateTextBlock(shape.Id.ToString(), shape.ShapeName, _coordConverter.RealToPixel_Point(circle.Center));
                                    }
                                    else
                                    {
                                        int id = shape.Id;
                                        RemoveTextBlock(id.ToString());
                                    }
                                    EllipseGeometry eg;
                                    StreamGeometry sgOut = new StreamGeometry();
                                    using (StreamGeometryContext sgc = sgOut.Open())
                                    {
                                        // The drawn radius is a fixed 3 pixels on both axes around
                                        // the converted center, whatever the view scale.
                                        eg = new EllipseGeometry(_coordConverter.RealToPixel_Point(circle.Center), 3, 3);
                                        // Only the first figure of the ellipse is copied into
                                        // sgOut, through DrawBezierFigure.
                                        PathFigure figure = PathGeometry.CreateFromGeometry(eg).Figures[0];
                                        DrawBezierFigure(sgc, figure);
                                    }

                                    // The Path is given eg directly; the stroke uses the boundary
                                    // brush's color and the fill uses FillBrush.
                                    Path p1 = GetNewPath(circle, circle.BoundaryBrush.Color, circle.FillBrush, circle.BoundaryWidth, eg, circle.Id);

                                    if (Paths.ContainsKey(shape.Id))
                                    {
                                        #region PATH
                                        {
                                            Path oldPath = Paths[shape.Id];
                                            int location = Children.IndexOf(oldPath);
                                            this.Children.RemoveAt(location);
                                            this.Children.Insert(location, p1);
                                            Paths[shape.Id] = p1;
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        Paths.Add(shape.Id, p1);
                                        this.Children.Add(p1);
                                    }
                                }
                                #endregion
                                break;
                            case "Shapes.ShapeLine":
                                #region IMPLEMENTATION FOR LINE
                                {
                                    // Lines have no label handling, so any existing label for this
                                    // Id is left as it is.
                                    ShapeLine line = (ShapeLine)shape;

                                    // Both endpoints go through the same real-to-pixel conversion.
                                    LineGeometry lg = new LineGeometry(_coordConverter.RealToPixel_Point(line.StartPoint), _coordConverter.RealToPixel_Point(line.EndPoint));

                                    // Stroke and fill both use the line color.
                                    Path p1 = GetNewPath(line, line.LineColor, new SolidColorBrush(line.LineColor), line.LineWidth, lg, line.Id);

                                    if (Paths.ContainsKey(shape.Id))
                                    {
                                        #region PATH
                                        {
                                            Path oldPath = Paths[shape.Id];
                                            int location = Children.IndexOf(oldPath);
                                            this.Children.RemoveAt(location);
                                            this.Children.Insert(location, p1);
                                            Paths[shape.Id] = p1;
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        Paths.Add(shape.Id, p1);
                                        this.Children.Add(p1);
                                    }
                                }
                                #endregion
                                break;
                            case "Shapes.ShapeBox":
                                #region IMPLEMENTATION FOR BOX
                                {
                                    ShapeBox box = (ShapeBox)shape;
                                    // The center is computed in real coordinates and then
                                    // converted; e.g. MinX 0, MaxX 10, MinY 0, MaxY 4 gives the
                                    // real center (5, 2).
                                    Point startPoint = _coordConverter.RealToPixel_Point(new Point((box.MaxX + box.MinX) / 2.0, (box.MaxY + box.MinY) / 2.0));

                                    double height = box.MaxY - box.MinY;
                                    double width = box.MaxX - box.MinX;
                                    // The size is converted separately from the center; for the
                                    // example above the real size is 10 by 4.
                                    Size convertedSize = _coordConverter.RealToPixel_Size(new Size(width, height));

                                    // The rectangle spans the pixel center plus or minus half the
                                    // converted size on each axis.
                                    RectangleGeometry eg = new RectangleGeometry(new Rect(new Point(startPoint.X - convertedSize.Width / 2.0, startPoint.Y - convertedSize.Height / 2.0), new Point(startPoint.X + convertedSize.Width / 2.0, startPoint.Y + convertedSize.Height / 2.0)));
                                    // Boxes are filled black and stroked with LineColor.
                                    Path p1 = GetNewPath(box, box.LineColor, new SolidColorBrush(Colors.Black), box.LineWidth, eg, box.Id);

                                    if (Paths.ContainsKey(shape.Id))
                                    {
                                        #region PATH
                                        {
                                            Path oldPath = Paths[shape.Id];
                                            int location = Children.IndexOf(oldPath);
                                            this.Children.RemoveAt(location);
                                            this.Children.Insert(location, p1);
                                            Paths[shape.Id] = p1;
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        Paths.Add(shape.Id, p1);
                                        this.Children.Add(p1);
                                    }
                                }
				                #endregion
                                break;
                            default:
                                System.Console.WriteLine(shape.GetType().ToString());
                                break;
                        }
                        i++;
                        clean.Add(shape.Id);
                    }
                    
               }
                // Flags are cleared for every entry processed in this pass, including types
                // handled by default, because clean.Add runs after the switch.
                if (clean.Count>0)
                {
                    foreach(int c in clean)
                    {
                        Shapes[c] = new KeyValuePair<bool, IShape>(false, Shapes[c].Value);
                    }
                }
                // Asks WPF to render the canvas again after the children have changed.
                this.InvalidateVisual();
                Console.WriteLine("this.InvalidateVisual();");
            }
        }

        /// <summary>
        /// Replays the figure's start point and each BezierSegment into the stream; segments of any
        /// other type are skipped.
        /// </summary>
        private void DrawBezierFigure(StreamGeometryContext ctx, PathFigure figure)
        {
            ctx.BeginFigure(figure.StartPoint, figure.IsFilled, figure.IsClosed);
            foreach (BezierSegment seg in figure.Segments.OfType<BezierSegment>())
            {
                ctx.BezierTo(seg.Point1, seg.Point2, seg.Point3, seg.IsStroked, seg.IsSmoothJoin);
            }
        }

        /// <summary>
        /// Builds a new Path with stroke, fill and geometry. Tag is set to the Id so the mouse
        /// handlers can find the shape, and a tooltip and the three mouse handlers are attached. A
        /// new stroke brush is created on each call.
        /// </summary>
        private Path GetNewPath(IShape shape, Color borderColor, Brush backgroundFill, double strokeThickness, Geometry geometry, int id)
        {
            string label = shape.ShapeName;
            Path p1 = new Path();
            p1.Tag = id;
            p1.Stroke = new SolidColorBrush(borderColor);
            p1.Fill = backgroundFill;
            p1.StrokeThickness = strokeThickness;
            p1.Data = geometry;
            ToolTip tt = new ToolTip();
            tt.StaysOpen = true;
            // Without attributes the tooltip shows only the shape's name.
            if (shape.Attributes == null || shape.Attributes.Count == 0)
            {
                TextBlock tb = new TextBlock();
                tb.Text = label;
                tt.Content = tb;
            }
            else
            {
                // Otherwise the name sits above a two-column grid whose columns are bound to Item1
                // and Item2 of each attribute Tuple.
                ListView listView = new ListView();
                GridView gridView = new GridView();
                listView.View = gridView;
                GridViewColumn column1 = new GridViewColumn();
                GridViewColumn column2 = new GridViewColumn();
                column1.Header = "Attrib.";
                column1.DisplayMemberBinding = new System.Windows.Data.Binding("Item1");
                column2.Header = "Val.";
                column2.DisplayMemberBinding = new System.Windows.Data.Binding("Item2");
                gridView.Columns.Add(column1);
                gridView.Columns.Add(column2);
                foreach (Tuple<string, string> att in shape.Attributes)
                {
                    listView.Items.Add(att);
                }
                StackPanel sp = new StackPanel();
                TextBlock tb = new TextBlock();
                tb.Text = label;
                sp.Children.Add(tb);
                sp.Children.Add(listView);
                tt.Content = sp;
            }
            p1.ToolTip = tt;
            // A show duration of int.MaxValue milliseconds keeps the tooltip up for as long as the
            // pointer stays on the shape.
            ToolTipService.SetShowDuration(p1, int.MaxValue);

            // Handlers are attached to each new Path; a replaced Path is dropped from Children and
            // no longer receives input.
            p1.MouseEnter += new MouseEventHandler(path_MouseEnter);
            p1.MouseLeave += new MouseEventHandler(path_MouseLeave);
            p1.MouseUp += new MouseButtonEventHandler(path_MouseUp);
            return p1;
        }

        /// <summary>
        /// Moves the existing label for this Id to the new pixel position and updates its text, or
        /// creates one if none exists yet.
        /// </summary>
        private void UpdateTextBlock(string id, string label, Point pixelPoint)
        {
            // OfType keeps only TextBlocks, so the int-tagged Paths are never compared; the match
            // is on the string form of Tag.
            TextBlock tb = this.Children.OfType<TextBlock>().Where(i => i.Tag.ToString() == id).FirstOrDefault();
            if (tb != null)
            {
                tb.Text = label;
                SetLeft(tb, pixelPoint.X);
                SetTop(tb, pixelPoint.Y);
            }
            else
            {
                SetTextBlock(id, label, pixelPoint);
            }
        }

        /// <summary>
        /// The new label's top-left corner is anchored at the pixel point, with 1 pixel of padding
        /// and the shared background.
        /// </summary>
        private void SetTextBlock(string id, string label, Point pixelPoint)
        {
            TextBlock tb = new TextBlock();
            tb.Padding = new Thickness(1.0);
            tb.Text = label;
            tb.Tag = id;
            tb.Background = _labelBackGroundBrush;
            this.Children.Add(tb);
            SetLeft(tb, pixelPoint.X);
            SetTop(tb, pixelPoint.Y);
        }

        /// <summary>
        /// Removes the first label whose Tag matches; if there is none, nothing happens.
        /// </summary>
        private void RemoveTextBlock(string id)
        {
            TextBlock tb = this.Children.OfType<TextBlock>().Where(i => i.Tag.ToString() == id).FirstOrDefault();
            if (tb != null)
            {
                this.Children.Remove(tb);
            }
        }
        #endregion
    }
}
