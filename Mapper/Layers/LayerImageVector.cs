/*
 * Keeps a named collection of vector shapes and renders the visible part of them into a raster
 * that becomes this WPF Image's Source. The Set methods add or replace shapes in one name-keyed
 * table, grow or rebuild the Envelope that bounds them, and may mark the layer dirty. The hosting
 * code then calls Update with the current view rectangle in real coordinates and the pixel size,
 * and Update queues either a complete redraw or a pan-only shift. ProcessQueuedUpdates runs just
 * the newest queued request. A complete redraw paints every shape through System.Drawing and
 * converts the result, while a pan copies the pixels still in view and repaints only the exposed
 * strips, relying on ViewCoordinatesReal and _bitmapSize to know what the current Source shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MapLib;
using Shapes;
using System.Windows.Media.Effects;




namespace Mapper.Layers
{
    /// <summary>
    /// A raster Image whose pixels come from the shapes it holds; the shape table, the envelope and
    /// the record of the last drawn view all live on the instance and are shared by the setters,
    /// Update and the drawing code.
    /// </summary>
    public class LayerImageVector : Image
    {
        public string LayerName { get; set; }

        /// <summary>
        /// Shape table keyed by shape name, each value a ShapeHolder pairing a ShapeTypes tag with
        /// the shape object. Names are shared across all shape kinds, so setting a circle under a
        /// name already used by a polygon replaces the polygon.
        /// </summary>
        Hashtable _htShapes = new Hashtable();
        Mapper.HelperCode.CoordConverter _coordConverter;
        /// <summary>
        /// Set when an existing shape is replaced or deleted, when a new shape falls inside the
        /// current Envelope, or when the layer is cleared; Update consumes it by queuing a complete
        /// redraw and resetting it. It starts true so the first Update redraws.
        /// </summary>
        bool _isDirty = true;
        /// <summary>
        /// Holds the System.Drawing bitmap only while UpdateByCompleteRedraw runs; it is null
        /// before and after.
        /// </summary>
        System.Drawing.Bitmap _shapesBitmap;

        /// <summary>
        /// Real-coordinate rectangle shown by the current Source. Pan detection compares an
        /// incoming view against its Width and Height, and UpdateByPanOnly measures the shift from
        /// its X and Y. It starts as Rect.Empty, whose size never equals a real view's size, so the
        /// first update cannot be taken as a pan.
        /// </summary>
        private Rect ViewCoordinatesReal = Rect.Empty;
        /// <summary>
        /// Pixel size of the current Source, written only by a complete redraw; a pan is allowed
        /// only when the requested size matches it, which keeps the old WriteableBitmap and the new
        /// one the same size.
        /// </summary>
        private Size _bitmapSize;

        /// <summary>
        /// Bounding rectangle, in real coordinates, of the non-text shapes, or Rect.Empty when
        /// nothing contributes. It decides whether exposed pan strips need drawing and supplies the
        /// view when a redraw is requested with an empty view.
        /// </summary>
        private Rect _envelope = Rect.Empty;
        /// <summary>
        /// Shape count covered by the last redraw queued from Update's final branch; a mismatch
        /// with the table's count blocks the pan path, which is how adding a shape that enlarged
        /// the Envelope, without setting _isDirty, still leads to a full redraw.
        /// </summary>
        private int _lastShapeCount = 0;

        public Rect Envelope
        {
            get { return _envelope; }
            set { _envelope = value; }
        }


        /// <summary>
        /// Creates an empty layer that stretches to fill its container and wires the refresh timer;
        /// no drawing happens until Update is called with a non-zero size.
        /// </summary>
        public LayerImageVector(string name)
        {
            LayerName = name;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.SizeChanged += new SizeChangedEventHandler(LayerImageVector_SizeChanged);
            this.Loaded += new RoutedEventHandler(LayerImageVector_Loaded);
            // The timer interval equals _minViewRefreshInterval, so while enabled it flushes
            // queued view requests about every 200 ms.
            _viewRefreshTimer.Interval = new TimeSpan(0, 0, 0, 0, _minViewRefreshInterval);
            _viewRefreshTimer.Tick += new EventHandler(_viewRefreshTimer_Tick);
        }

        private DateTime _lastViewRefreshTime = DateTime.MinValue;
        /// <summary>
        /// Minimum gap in milliseconds between flushes of queued view requests; it also sets the
        /// timer interval.
        /// </summary>
        private int _minViewRefreshInterval = 200; //in ms     
        /// <summary>
        /// A DispatcherTimer raises Tick on the Dispatcher's thread, so the queued drawing replaces
        /// Source on the thread that owns the Image. It is created disabled and only Update turns
        /// it on.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _viewRefreshTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// View requests waiting to be drawn; only the newest entry is acted on, because each later
        /// request describes the view that should finally be shown.
        /// </summary>
        private Queue<PendingUpdate> QueuedUpdates = new Queue<PendingUpdate>();

        /// <summary>
        /// Timer callback that flushes queued view requests.
        /// </summary>
        private void _viewRefreshTimer_Tick(object sender, EventArgs e)
        {
            // While _lastViewRefreshTime holds its starting value of DateTime.MinValue, the
            // elapsed time is vastly larger than 200 ms, so each tick flushes the queue.
            if (DateTime.Now.Subtract(_lastViewRefreshTime).TotalMilliseconds >= _minViewRefreshInterval)
            {
                ProcessQueuedUpdates();
            }
        }
        private void LayerImageVector_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        private void LayerImageVector_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Nearest-neighbour scaling keeps the raster's pixels hard-edged when WPF stretches
            // the Image to its layout size instead of smoothing them; it is set before the base
            // class draws the Source.
            this.VisualBitmapScalingMode = BitmapScalingMode.NearestNeighbor;
            base.OnRender(dc);
        }

        #region Vectorial Shapes

        #region Setters

        #region Text

        /// <summary>
        /// Adds or replaces a text label under name. Text never contributes to Envelope, so a new
        /// label leaves the envelope alone and does not set _isDirty; the changed shape count is
        /// what makes the next Update redraw.
        /// </summary>
        public void SetText(string name, Point location, string text, Color color)
        {
            if (_htShapes.ContainsKey(name))
            {
                _htShapes[name] = new ShapeHolder(ShapeTypes.Text, new ShapeText(location, text, color, name));
                // Replacement rebuilds Envelope from scratch because the old shape under this name
                // may have been the one stretching the extent.
                this.RecalculateEnvelope();

                _isDirty = true;
            }
            else
            {
                _htShapes.Add(name, new ShapeHolder(ShapeTypes.Text, new ShapeText(location, text, color, name)));
            }
        }

        /// <summary>
        /// Forwards each list entry to SetText in list order, so a later entry with a duplicate
        /// name replaces an earlier one. An empty list changes nothing.
        /// </summary>
        public void SetTexts(List<ShapeText> texts)
        {
            for (int i = 0; i < texts.Count; i++)
            {
                this.SetText(texts[i].Name, texts[i].Location, texts[i].Text, texts[i].TextColor);
            }
        }

        #endregion

        #region Circle
        /// <summary>
        /// Adds or replaces a circle keyed by its ShapeName. A new circle's bounding square is the
        /// centre minus the radius on each axis with a side of twice the radius: centre (10, 20)
        /// with radius 5 gives Rect(5, 15, 10, 10).
        /// </summary>
        public void SetCircle(ShapeCircle circle)
        {
            if (_htShapes.ContainsKey(circle.ShapeName))
            {
                _htShapes[circle.ShapeName] = new ShapeHolder(ShapeTypes.Circle, circle);
                this.RecalculateEnvelope();

                _isDirty = true;
            }
            else
            {
                // A new circle extends or seeds the envelope incrementally instead of rebuilding
                // it from every shape.
                _htShapes.Add(circle.ShapeName, new ShapeHolder(ShapeTypes.Circle, circle));
                if (Envelope.IsEmpty)
                {
                    Envelope = new Rect(circle.Center.X - circle.Radius, circle.Center.Y - circle.Radius, 2.0 * circle.Radius, 2.0 * circle.Radius);
                }
                else
                {
                    Point center = circle.Center;
                    Rect circleBoundingBox = new Rect(new Point((center.X - circle.Radius), circle.Center.Y - circle.Radius), new Size((2.0 * circle.Radius), (2.0 * circle.Radius)));
                    // If the union equals the current envelope the circle lies inside the existing
                    // extent, so only _isDirty is raised; otherwise the envelope grows and the
                    // redraw is left to the shape-count check in Update.
                    Rect union = GeoRectangle.Union(circleBoundingBox, Envelope);
                    if (union == Envelope)
                    {
                        _isDirty = true;
                    }
                    else
                    {
                        Envelope = union;
                    }
                }
            }
        }

        public void SetCircles(List<ShapeCircle> circles)
        {
            for (int i = 0; i < circles.Count; i++)
            {
                this.SetCircle(circles[i]);
            }
        }

        #endregion

        #region Arc

        /// <summary>
        /// Same add-or-replace pattern as SetCircle, using the arc's own BoundingBox for the
        /// envelope: a new arc inside the current extent marks the layer dirty, one that widens it
        /// only grows Envelope.
        /// </summary>
        public void SetCircleArc(ShapeCircleArc circleArc)
        {
            if (_htShapes.ContainsKey(circleArc.ShapeName))
            {
                _htShapes[circleArc.ShapeName] = new ShapeHolder(ShapeTypes.CircleArc, circleArc);
                this.RecalculateEnvelope();

                _isDirty = true;
            }
            else
            {
                _htShapes.Add(circleArc.ShapeName, new ShapeHolder(ShapeTypes.CircleArc, circleArc));
                Rect union;
                Rect env = Envelope;
                if (env.IsEmpty)
                {
                    // The arc's bounding box is copied field by field into a new Rect before
                    // becoming the envelope.
                    Envelope = new Rect(circleArc.BoundingBox.X, circleArc.BoundingBox.Y, circleArc.BoundingBox.Width, circleArc.BoundingBox.Height);
                }
                else
                {
                    union = GeoRectangle.Union(circleArc.BoundingBox, Envelope);
                    if (union == Envelope)
                    {
                        _isDirty = true;
                    }
                    else
                    {
                        Envelope = union;
                    }
                }
            }
        }

        #endregion

        #region Polygon
        /// <summary>
        /// Adds or replaces a polygon keyed by ShapeName; envelope and dirty handling match
        /// SetCircleArc, using the polygon's BoundingBox.
        /// </summary>
        public void SetPolygon(ShapePolygon polygon)
        {
            if (_htShapes.ContainsKey(polygon.ShapeName))
            {
                _htShapes[polygon.ShapeName] = new ShapeHolder(ShapeTypes.Polygon, polygon);
                this.RecalculateEnvelope();

                _isDirty = true;
            }
            else
            {
                _htShapes.Add(polygon.ShapeName, new ShapeHolder(ShapeTypes.Polygon, polygon));
                Rect union;
                Rect env = Envelope;
                if (env.IsEmpty)
                {
                    Envelope = new Rect(polygon.BoundingBox.X, polygon.BoundingBox.Y, polygon.BoundingBox.Width, polygon.BoundingBox.Height);
                }
                else
                {
                    union = GeoRectangle.Union(polygon.BoundingBox, Envelope);
                    if (union == Envelope)
                    {
                        _isDirty = true;
                    }
                    else
                    {
                        Envelope = union;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards each polygon to SetPolygon in list order; an empty list changes nothing.
        /// </summary>
        public void SetPolygons(List<ShapePolygon> polygons)
        {
            for (int i = 0; i < polygons.Count; i++)
            {
                this.SetPolygon(polygons[i]);
            }
        }
        #endregion

        #region Line


        /// <summary>
        /// Adds or replaces a straight line; when the envelope is empty the line's BoundingBox
        /// becomes it directly, otherwise the box is unioned in as for the other shapes.
        /// </summary>
        public void SetLine(ShapeLine shapeLine)
        {
            if (_htShapes.ContainsKey(shapeLine.ShapeName))
            {
                _htShapes[shapeLine.ShapeName] = new ShapeHolder(ShapeTypes.Line, shapeLine);
                this.RecalculateEnvelope();

                _isDirty = true;
            }
            else
            {
                _htShapes.Add(shapeLine.ShapeName, new ShapeHolder(ShapeTypes.Line, shapeLine));
                if (Envelope.IsEmpty)
                {
                    Envelope = shapeLine.BoundingBox;
                }
                else
                {
                    Rect union = GeoRectangle.Union(shapeLine.BoundingBox, Envelope);
                    if (union == Envelope)
                    {
                        _isDirty = true;
                    }
                    else
                    {
                        Envelope = union;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards each line to SetLine in list order.
        /// </summary>
        public void SetLines(List<ShapeLine> lines)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                this.SetLine(lines[i]);
            }
        }

        #endregion

        #region Box

        /// <summary>
        /// Adds or replaces an outlined rectangle, growing the envelope from the box's BoundingBox
        /// exactly as for lines.
        /// </summary>
        public void SetBox(ShapeBox box)
        {
            if (_htShapes.ContainsKey(box.ShapeName))
            {
                _htShapes[box.ShapeName] = new ShapeHolder(ShapeTypes.Box, box);
                this.RecalculateEnvelope();

                _isDirty = true;
            }
            else
            {
                _htShapes.Add(box.ShapeName, new ShapeHolder(ShapeTypes.Box, box));

                if (Envelope.IsEmpty)
                {
                    Envelope = box.BoundingBox;
                }
                else
                {
                    Rect union = GeoRectangle.Union(box.BoundingBox, Envelope);
                    if (union == Envelope)
                    {
                        _isDirty = true;
                    }
                    else
                    {
                        Envelope = union;
                    }
                }
            }
        }
        #endregion

        #region PolyLine
        /// <summary>
        /// Adds or replaces a curve drawn through its points. Replacing does not rebuild Envelope,
        /// and the envelope union below runs after both the add and the replace branch, so after a
        /// replacement the envelope keeps any extent of the old curve and only ever grows.
        /// </summary>
        public void SetPolyLine(ShapePolyLine polyLine)
        {
            if (_htShapes.ContainsKey(polyLine.ShapeName))
            {
                _htShapes[polyLine.ShapeName] = new ShapeHolder(ShapeTypes.PolyLine, polyLine);
                _isDirty = true;
            }
            else
            {
                _htShapes.Add(polyLine.ShapeName, new ShapeHolder(ShapeTypes.PolyLine, polyLine));
            }

            // Runs for new and replaced curves alike; with an empty envelope the curve's
            // BoundingBox becomes it.
            if (Envelope.IsEmpty)
            {
                Envelope = polyLine.BoundingBox;
            }
            else
            {
                Rect union = GeoRectangle.Union(polyLine.BoundingBox, Envelope);
                if (union == Envelope)
                {
                    _isDirty = true;
                }
                else
                {
                    Envelope = union;
                }
            }
        }

        /// <summary>
        /// Forwards each curve to SetPolyLine in list order.
        /// </summary>
        public void SetPolyLines(List<ShapePolyLine> polyLines)
        {
            for (int i = 0; i < polyLines.Count; i++)
            {
                this.SetPolyLine(polyLines[i]);
            }
        }

        /// <summary>
        /// Outline-only overload that delegates with filled set to false.
        /// </summary>
        public void SetPolygonFromPolyLine(ShapePolyLine polyLine)
        {
            this.SetPolygonFromPolyLine(polyLine, false);
        }

        /// <summary>
        /// Stores a polyline that DrawShapes closes into a polygon, outlined as PolygonFromPolyLine
        /// or filled as PolygonFilledFromPolyLine depending on filled. Both tags share one name
        /// slot, so calling again with the other flag swaps the style through the replace branch.
        /// </summary>
        public void SetPolygonFromPolyLine(ShapePolyLine polyLine, bool filled)
        {
            ShapeTypes ty = ShapeTypes.PolygonFromPolyLine;
            if (filled)
            {
                ty = ShapeTypes.PolygonFilledFromPolyLine;
            }

            if (_htShapes.ContainsKey(polyLine.ShapeName))
            {
                _htShapes[polyLine.ShapeName] = new ShapeHolder(ty, polyLine);
                this.RecalculateEnvelope();
                _isDirty = true;
            }
            else
            {
                _htShapes.Add(polyLine.ShapeName, new ShapeHolder(ty, polyLine));
                if (Envelope.IsEmpty)
                {
                    Envelope = polyLine.BoundingBox;
                }
                else
                {
                    Rect union = GeoRectangle.Union(polyLine.BoundingBox, Envelope);
                    if (union == Envelope)
                    {
                        _isDirty = true;
                    }
                    else
                    {
                        Envelope = union;
                    }
                }
            }
        }

        /// <summary>
        /// Stores a multi-ring shape tagged PolygonWithHoles; DrawShapes fills all its rings as one
        /// path so that inner rings cut holes. Envelope handling matches SetPolygon.
        /// </summary>
        public void SetPolygonWithHolesFromPolyLines(ShapePolyLineWithHoles polyLine)
        {
            ShapeTypes ty = ShapeTypes.PolygonWithHoles;
         
            if (_htShapes.ContainsKey(polyLine.ShapeName))
            {
                _htShapes[polyLine.ShapeName] = new ShapeHolder(ty, polyLine);
                this.RecalculateEnvelope();
                _isDirty = true;
            }
            else
            {
                _htShapes.Add(polyLine.ShapeName, new ShapeHolder(ty, polyLine));
                Rect union;
                Rect env = Envelope;
                if (env.IsEmpty)
                {
                    Envelope = new Rect(polyLine.BoundingBox.X, polyLine.BoundingBox.Y, polyLine.BoundingBox.Width, polyLine.BoundingBox.Height);
                }
                else
                {
                    union = GeoRectangle.Union(polyLine.BoundingBox, Envelope);
                    if (union == Envelope)
                    {
                        _isDirty = true;
                    }
                    else
                    {
                        Envelope = union;
                    }
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Returns only shapes stored with the Polygon tag; polyline-based polygons and polygons
        /// with holes are left out. Order follows Hashtable enumeration, not insertion order, and
        /// an empty layer yields an empty array.
        /// </summary>
        public ShapePolygon[] GetPolygons()
        {
            List<ShapePolygon> polys = new List<ShapePolygon>();
            foreach (ShapeHolder sh in _htShapes.Values)
            {
                if (sh.Type == ShapeTypes.Polygon)
                {
                    polys.Add(((ShapePolygon)sh.Shape));
                }
            }
            return polys.ToArray();
        }

        /// <summary>
        /// Name lookup across every shape kind in the table.
        /// </summary>
        public bool ShapeExists(string name)
        {
            return _htShapes.ContainsKey(name);
        }

        /// <summary>
        /// Removes a shape by name and marks the layer dirty; an unknown name is ignored. The
        /// envelope is not shrunk to the remaining shapes, except that removing the last shape
        /// resets it to Rect.Empty.
        /// </summary>
        public void DeleteShape(string name)
        {
            if (_htShapes.ContainsKey(name))
            {
                _htShapes.Remove(name);
                _isDirty = true;

                if (_htShapes.Count == 0)
                {
                    Envelope = Rect.Empty;
                }
            }
        }

        /// <summary>
        /// Empties the layer. Resetting _lastShapeCount together with Envelope returns the update
        /// logic to its starting state; with _isDirty set, the next Update redraws, and an empty
        /// view with an empty envelope then leaves Source unchanged.
        /// </summary>
        public void DeleteAllShapes()
        {
            _htShapes.Clear();
            _isDirty = true;
            _lastShapeCount = 0;
            Envelope = Rect.Empty;
        }

        #region Shapes Refreshers

        /// <summary>
        /// Repaints the whole view. With an empty view rectangle the view is derived from
        /// bitmapSize and Envelope through GeoRectangle.MinimumSetDimensionBoundingCoordinates; if
        /// the envelope is empty too there is nothing to fit, and Source, ViewCoordinatesReal and
        /// _bitmapSize are all left as they were.
        /// </summary>
        private void UpdateByCompleteRedraw(Rect viewCoordinatesReal, Size bitmapSize)
        {
            if (viewCoordinatesReal.IsEmpty)
            {
                if (Envelope.IsEmpty) return;
                ViewCoordinatesReal = GeoRectangle.MinimumSetDimensionBoundingCoordinates(bitmapSize, Envelope);
            }
            else
                ViewCoordinatesReal = viewCoordinatesReal;

            // The pixel size and view are recorded before drawing so later Update calls compare
            // against exactly what this Source shows.
            _bitmapSize = bitmapSize;
            _coordConverter = new Mapper.HelperCode.CoordConverter(new Rect(0, 0, _bitmapSize.Width, _bitmapSize.Height), ViewCoordinatesReal);

            // DrawShapes builds its own converter from the same two rectangles, so _coordConverter
            // here lives only for the duration of this call.
            _shapesBitmap = DrawShapes(ViewCoordinatesReal, _bitmapSize);

            _coordConverter = null;
            // The System.Drawing bitmap is converted into a WPF WriteableBitmap; UpdateByPanOnly
            // later casts Source back to WriteableBitmap and reads its pixels.
            Source = Mapper.HelperCode.DrawingConversions.Bitmap2WriteableBitmap(_shapesBitmap);
            _shapesBitmap = null;

            // A forced collection after dropping the full-size bitmap reference releases the large
            // pixel buffers at once instead of at the next automatic collection.
            GC.Collect();
        }

        /// <summary>
        /// Reuses the current Source when only the view's position changed: pixels still visible
        /// are copied to their new place in a fresh bitmap, and only the newly exposed side and top
        /// or bottom strips are drawn from shapes. Source must be a WriteableBitmap of size
        /// bitmapSize from an earlier complete redraw, which Update's size check ensures.
        /// </summary>
        private void UpdateByPanOnly(Rect viewCoordinatesReal, Size bitmapSize)
        {
            // Shift in pixels between the shown view origin and the requested one, scaled by
            // pixels per real unit. Example: width 800 px, view width 1000 units, old X 0, new X
            // 100 gives round(800 × −100 / 1000) = −80, so content moves 80 px left. Real Y grows
            // upward, so a positive OrigY means the view moved down and the content moves up.
            int OrigX = (int)Math.Round(bitmapSize.Width * (ViewCoordinatesReal.X - viewCoordinatesReal.X) / viewCoordinatesReal.Width, 0);
            int OrigY = (int)Math.Round(bitmapSize.Height * (ViewCoordinatesReal.Y - viewCoordinatesReal.Y) / viewCoordinatesReal.Height, 0);

            // A shift that rounds to zero on both axes leaves the picture and ViewCoordinatesReal
            // as they are, so small moves keep being measured from the old origin on the next
            // call.
            if (OrigY == 0 && OrigX == 0)
                return;

            // When the shift reaches a full bitmap width or height nothing of the old image stays
            // visible, so the whole view is redrawn instead.
            if (Math.Abs(OrigX) >= bitmapSize.Width || Math.Abs(OrigY) >= bitmapSize.Height)
            {
                UpdateByCompleteRedraw(viewCoordinatesReal, bitmapSize);
                return;
            }

            // Created at 96 DPI so its Width and Height in device-independent units equal its
            // pixel size; the strip conversions below divide by wbNew.Width and wbNew.Height as
            // pixel counts.
            WriteableBitmap wbNew = new WriteableBitmap((int)bitmapSize.Width,
                (int)bitmapSize.Height, 96, 96, PixelFormats.Pbgra32, null);

            // The new view is recorded before the strips are converted, so their real-coordinate
            // rectangles are measured from the new origin.
            ViewCoordinatesReal = viewCoordinatesReal;

            Point partAorigin = new Point(0, 0);
            // Part A is the overlap that survives the pan: the bitmap minus the shift on each
            // axis. Example: 800×600 with shifts of 80 and 30 gives 720×570.
            Size partASize = new Size(wbNew.PixelWidth - Math.Abs(OrigX), wbNew.PixelHeight - Math.Abs(OrigY));
            Size totWritableSize = partASize;
            Point partBorigin = new Point(0, 0);
            Rect verFillRect = Rect.Empty;
            Rect horFillRect = Rect.Empty;

            // Each sign combination picks where part A is read in the old image (partAorigin),
            // where it is written in the new one (partBorigin), and which edge strips are
            // uncovered. A zero shift on an axis falls into the first matching branch, which then
            // yields a zero-size strip on that axis.
            if (OrigX >= 0 && OrigY >= 0)
            {
                // Content moves right and up. Example with 800×600 and shift (80, 30): old rows
                // from 30 down are copied, 720×570, to (80, 0), leaving a left strip (0, 0, 80,
                // 600) and a bottom strip (80, 570, 720, 30) to draw.
                partAorigin = new Point(0, OrigY);
                partBorigin = new Point(OrigX, 0);

                verFillRect = new Rect(0, 0, OrigX, wbNew.PixelHeight);
                horFillRect = new Rect(OrigX, wbNew.PixelHeight - OrigY, partASize.Width, OrigY);
            }
            else if (OrigX <= 0 && OrigY >= 0)
            {
                // Content moves left and up: columns from |OrigX| onward are read and written at
                // the left edge, so the vertical strip opens on the right and the horizontal one
                // along the bottom.
                partAorigin = new Point(Math.Abs(OrigX), OrigY);
                partBorigin = new Point(0, 0);

                verFillRect = new Rect(partASize.Width, 0, Math.Abs(OrigX), wbNew.PixelHeight);
                horFillRect = new Rect(0, wbNew.PixelHeight - OrigY, partASize.Width, OrigY);
            }
            else if (OrigX <= 0 && OrigY <= 0)
            {
                // Content moves left and down: the surviving block is read from column |OrigX| and
                // written from row |OrigY|, uncovering the right edge and the top.
                partAorigin = new Point(Math.Abs(OrigX), 0);
                partBorigin = new Point(0, Math.Abs(OrigY));

                verFillRect = new Rect(partASize.Width, 0, Math.Abs(OrigX), wbNew.PixelHeight);
                horFillRect = new Rect(0, 0, partASize.Width, Math.Abs(OrigY));
            }
            else if (OrigX >= 0 && OrigY <= 0)
            {
                // Content moves right and down: the block is read from the top-left and written at
                // (OrigX, |OrigY|), uncovering the left edge and the top.
                partAorigin = new Point(0, 0);
                partBorigin = new Point(OrigX, Math.Abs(OrigY));

                verFillRect = new Rect(0, 0, OrigX, wbNew.PixelHeight);
                horFillRect = new Rect(OrigX, 0, partASize.Width, Math.Abs(OrigY));
            }
            else
            {
                Console.WriteLine("wtf");
            }

            // Row stride of part A in bytes: width times 4 for Pbgra32's 32 bits per pixel, so a
            // 720 px wide part has a 2880-byte stride and its buffer holds 570 × 2880 bytes.
            int strideA = (int)partASize.Width * (wbNew.Format.BitsPerPixel) / 8;
            byte[] pixelBuffer2 = new byte[(int)partASize.Height * (int)partASize.Width * (wbNew.Format.BitsPerPixel) / 8];
            // CopyPixels reads the surviving block from the old Source, and WritePixels places it
            // at partBorigin in the new bitmap with the same stride.
            wbNew.Lock();
            ((WriteableBitmap)Source).CopyPixels(
                new Int32Rect((int)partAorigin.X, (int)partAorigin.Y, (int)partASize.Width, (int)partASize.Height),
                pixelBuffer2, strideA, 0);
            wbNew.WritePixels(new Int32Rect((int)partBorigin.X, (int)partBorigin.Y,
                (int)totWritableSize.Width, (int)totWritableSize.Height), pixelBuffer2, strideA, 0);
            wbNew.Unlock();

            // The vertical strip covers the full height of the new bitmap; a zero-width strip,
            // when there was no horizontal shift, is skipped.
            if (!verFillRect.IsEmpty && verFillRect.Width > 0)
            {
                // Converts the strip's pixel columns into a real rectangle spanning the full view
                // height: with view X 100, width 1000 and an 800 px bitmap, a strip at column 720
                // that is 80 wide becomes X = 100 + 1000 × 720 / 800 = 1000 with width 100.
                Rect geoVerFillRect = new Rect(
                    ViewCoordinatesReal.X + ViewCoordinatesReal.Width * verFillRect.X / wbNew.Width,
                    ViewCoordinatesReal.Y,
                    ViewCoordinatesReal.Width * verFillRect.Width / wbNew.Width,
                    ViewCoordinatesReal.Height);

                // Shapes are drawn into the strip only when the layer's Envelope touches it;
                // otherwise that area of wbNew is not written.
                if (GeoRectangle.ContainsAnyPartOf(Envelope, geoVerFillRect))
                {
                    Console.WriteLine("Vertical fill");
                    // DrawShapes renders just this strip at the strip's own pixel size, and the
                    // result is copied in with a stride computed from its width.
                    System.Drawing.Bitmap shapesBitmap = DrawShapes(geoVerFillRect, verFillRect.Size);
                    WriteableBitmap shapesWritableBitmap = Mapper.HelperCode.DrawingConversions.Bitmap2WriteableBitmap(shapesBitmap);

                    strideA = (int)shapesWritableBitmap.Width * (wbNew.Format.BitsPerPixel) / 8;
                    pixelBuffer2 = new byte[(int)shapesWritableBitmap.Height *
                        (int)shapesWritableBitmap.Width * (wbNew.Format.BitsPerPixel) / 8];
                    wbNew.Lock();
                    shapesWritableBitmap.CopyPixels(new Int32Rect(0, 0, (int)shapesWritableBitmap.Width,
                        (int)shapesWritableBitmap.Height), pixelBuffer2, strideA, 0);
                    wbNew.WritePixels(new Int32Rect((int)verFillRect.X, (int)verFillRect.Y,
                        (int)verFillRect.Width, (int)verFillRect.Height), pixelBuffer2, strideA, 0);
                    wbNew.Unlock();
                }
            }

            // The horizontal strip spans only part A's width, because the corner beside it is
            // already inside the vertical strip, which covers the full height.
            if (!horFillRect.IsEmpty && horFillRect.Height > 0)
            {
                // Pixel rows count down while real Y counts up, so the strip's real Y is the view
                // top minus the distance to the strip's lower edge. Example: view Y 0, height 600
                // units, 600 px tall bitmap, strip at rows 570 to 600 gives Y = 0 + 600 − 600 ×
                // 600 / 600 = 0 and height 30.
                Rect geoHorFillRect = new Rect(
                    ViewCoordinatesReal.X + ViewCoordinatesReal.Width * horFillRect.X / wbNew.Width,
                    ViewCoordinatesReal.Y + ViewCoordinatesReal.Height - ViewCoordinatesReal.Height * (horFillRect.Y + horFillRect.Height) / wbNew.Height,
                    ViewCoordinatesReal.Width * horFillRect.Width / wbNew.Width,
                    ViewCoordinatesReal.Height * horFillRect.Height / wbNew.Height);

                // As with the vertical strip, shapes are drawn only where the Envelope overlaps
                // the strip.
                if (GeoRectangle.ContainsAnyPartOf(Envelope, geoHorFillRect))
                {
                    Console.WriteLine("Horizontal fill");
                    System.Drawing.Bitmap shapesBitmap = DrawShapes(geoHorFillRect, horFillRect.Size);
                    WriteableBitmap shapesWritableBitmap = Mapper.HelperCode.DrawingConversions.Bitmap2WriteableBitmap(shapesBitmap);

                    strideA = (int)shapesWritableBitmap.Width * (wbNew.Format.BitsPerPixel) / 8;
                    pixelBuffer2 = new byte[(int)shapesWritableBitmap.Height *
                        (int)shapesWritableBitmap.Width * (wbNew.Format.BitsPerPixel) / 8];
                    wbNew.Lock();
                    shapesWritableBitmap.CopyPixels(new Int32Rect(0, 0, (int)shapesWritableBitmap.Width,
                        (int)shapesWritableBitmap.Height), pixelBuffer2, strideA, 0);
                    wbNew.WritePixels(new Int32Rect((int)horFillRect.X, (int)horFillRect.Y,
                        (int)horFillRect.Width, (int)horFillRect.Height), pixelBuffer2, strideA, 0);
                    wbNew.Unlock();
                }
            }

            // The new bitmap replaces Source only after both strips are filled, so the Image is
            // never shown a half-built frame.
            Source = wbNew;
            GC.Collect();
        }

        /// <summary>
        /// Drains the queue keeping only the newest request, runs it, and switches the timer off
        /// once the queue is empty. Pan and complete redraw are the only update kinds acted on; any
        /// other value is ignored.
        /// </summary>
        private void ProcessQueuedUpdates()
        {
            PendingUpdate lastUpdate = null;
            while (QueuedUpdates.Count > 0)
            {
                lastUpdate = QueuedUpdates.Dequeue();
            }

            if (lastUpdate != null)
            {
                switch (lastUpdate.LayerUpdateType)
                {
                    case Mapper.HelperCode.LayerUpdateTypes.UpdateByPanOnly:
                        UpdateByPanOnly(lastUpdate.ViewCoordinatesReal, lastUpdate.BitmapSize);
                        break;
                    case Mapper.HelperCode.LayerUpdateTypes.UpdateByCompleteRedraw:
                        UpdateByCompleteRedraw(lastUpdate.ViewCoordinatesReal, lastUpdate.BitmapSize);
                        break;
                    default:
                        break;
                }
            }

            // The queue was just drained, so this stops the timer until Update enables it again.
            if (QueuedUpdates.Count == 0)
                _viewRefreshTimer.IsEnabled = false;
        }

        /// <summary>
        /// forceUpdate can only raise _isDirty, never clear it, so a pending dirty state survives a
        /// call with false.
        /// </summary>
        public void Update(Rect viewCoordinatesReal, Size bitmapSize, bool forceUpdate)
        {
            _isDirty = _isDirty || forceUpdate;
            Update(viewCoordinatesReal, bitmapSize);
        }

        /// <summary>
        /// Chooses the cheapest update that still gives a correct picture and queues it. A dirty
        /// layer gets a complete redraw; otherwise a pan is used when the view is non-empty, has
        /// the same width and height as the shown view, the pixel size is unchanged and the shape
        /// count matches the last counted redraw; anything else is a complete redraw.
        /// </summary>
        public void Update(Rect viewCoordinatesReal, Size bitmapSize)
        {
            // A zero-area bitmap, such as before layout gives the control a size, cannot be drawn,
            // so the request is dropped without touching _isDirty.
            if (bitmapSize.Width * bitmapSize.Height == 0)
                return;

            if (_isDirty)
            {
                QueuedUpdates.Enqueue(new PendingUpdate(viewCoordinatesReal, bitmapSize, Mapper.HelperCode.LayerUpdateTypes.UpdateByCompleteRedraw));
                // This branch leaves _lastShapeCount as it was, so if shapes were added or removed
                // since the last counted redraw, the next Update without a dirty mark redraws
                // again through the final branch.
                _isDirty = false;
            }
            else if ((!viewCoordinatesReal.IsEmpty) &&
                (viewCoordinatesReal.Width == ViewCoordinatesReal.Width) &&
                (viewCoordinatesReal.Height == ViewCoordinatesReal.Height) &&
                (bitmapSize == _bitmapSize) && (_htShapes.Count == _lastShapeCount))
            {
                QueuedUpdates.Enqueue(new PendingUpdate(viewCoordinatesReal, bitmapSize, Mapper.HelperCode.LayerUpdateTypes.UpdateByPanOnly));
            }
            else
            {
                // Records the shape count this redraw covers, so later calls can take the pan path
                // until the count changes again.
                _lastShapeCount = _htShapes.Count;
                QueuedUpdates.Enqueue(new PendingUpdate(viewCoordinatesReal, bitmapSize, Mapper.HelperCode.LayerUpdateTypes.UpdateByCompleteRedraw));
            }

            // A single queued request is run at once; if earlier requests are still waiting, the
            // timer is enabled and its next tick processes only the newest.
            if (QueuedUpdates.Count > 1)
                _viewRefreshTimer.IsEnabled = true;
            else
                ProcessQueuedUpdates();
        }

        #endregion

        /// <summary>
        /// Rebuilds Envelope as the union of every stored shape's bounding box, starting from
        /// Rect.Empty so the first contributing shape's box becomes the envelope. Text shapes add
        /// nothing, so with no shapes, or only text, the envelope ends up empty.
        /// </summary>
        private void RecalculateEnvelope()
        {
            Envelope = Rect.Empty;
            // Iterates a shallow copy of the table, so the enumeration walks a fixed set of
            // entries.
            Hashtable htShapes = (Hashtable)this._htShapes.Clone();

            IDictionaryEnumerator IDenEnum = htShapes.GetEnumerator();
            while (IDenEnum.MoveNext())
            {
                ShapeHolder shapeHolder = (ShapeHolder)IDenEnum.Value;
                switch (shapeHolder.Type)
                {
                    // A text label is fetched but has no extent here, so labels never widen the
                    // envelope.
                    case ShapeTypes.Text:
                        ShapeText txt = (ShapeText)shapeHolder.Shape;
                        break;
                    case ShapeTypes.Circle:
                        {
                            ShapeCircle circle = (ShapeCircle)shapeHolder.Shape;
                            Rect env = Envelope;
                            if (env.IsEmpty)
                            {
                                // Same circle bounds as in SetCircle: centre minus radius on each
                                // axis, side twice the radius.
                                Envelope = new Rect(circle.Center.X - circle.Radius, circle.Center.Y - circle.Radius, 2.0 * circle.Radius, 2.0 * circle.Radius);
                            }
                            else
                            {
                                Point center = circle.Center;
                                Rect circleBoundingBox = new Rect(new Point((center.X - circle.Radius), circle.Center.Y - circle.Radius), new Size((2.0 * circle.Radius), (2.0 * circle.Radius)));
                                Envelope = GeoRectangle.Union(circleBoundingBox, Envelope);
                            }
                        }
                        break;
                    case ShapeTypes.CircleArc:
                        {
                            ShapeCircleArc circleArc = (ShapeCircleArc)shapeHolder.Shape;
                            Rect env = Envelope;
                            if (env.IsEmpty)
                            {
                                Envelope = new Rect(circleArc.BoundingBox.X, circleArc.BoundingBox.Y, circleArc.BoundingBox.Width, circleArc.BoundingBox.Height);
                            }
                            else
                            {
                                Envelope = GeoRectangle.Union(circleArc.BoundingBox, Envelope);
                            }
                        }
                        break;
                    case ShapeTypes.Line:
                        {
                            ShapeLine line = (ShapeLine)shapeHolder.Shape;
                            Rect env = Envelope;
                            if (env.IsEmpty)
                            {
                                Envelope = line.BoundingBox;
                            }
                            else
                            {
                                Envelope = GeoRectangle.Union(line.BoundingBox, Envelope);
                            }
                        }
                        break;
                    case ShapeTypes.Box:
                        {
                            ShapeBox box = (ShapeBox)shapeHolder.Shape;
                            Rect env = Envelope;
                            if (env.IsEmpty)
                            {
                                Envelope = box.BoundingBox;
                            }
                            else
                            {
                                Envelope = GeoRectangle.Union(box.BoundingBox, Envelope);
                            }
                        }
                        break;
                    case ShapeTypes.PolyLine:
                        {
                            ShapePolyLine polyLine = (ShapePolyLine)shapeHolder.Shape;
                            Rect env = Envelope;
                            if (env.IsEmpty)
                            {
                                Envelope = polyLine.BoundingBox;
                            }
                            else
                            {
                                Envelope = GeoRectangle.Union(polyLine.BoundingBox, Envelope);
                            }
                        }
                        break;
                    case ShapeTypes.PolygonFromPolyLine:
                        {
                            ShapePolyLine polygonFromPoly = (ShapePolyLine)shapeHolder.Shape;
                            Rect env = Envelope;
                            if (env.IsEmpty)
                            {
                                Envelope = polygonFromPoly.BoundingBox;
                            }
                            else
                            {
                                Envelope = GeoRectangle.Union(polygonFromPoly.BoundingBox, Envelope);
                            }
                        }
                        break;
                    case ShapeTypes.PolygonFilledFromPolyLine:
                        {
                            ShapePolyLine polygonFromPoly = (ShapePolyLine)shapeHolder.Shape;
                            Rect env = Envelope;
                            if (env.IsEmpty)
                            {
                                Envelope = polygonFromPoly.BoundingBox;
                            }
                            else
                            {
                                Envelope = GeoRectangle.Union(polygonFromPoly.BoundingBox, Envelope);
                            }
                        }
                        break;
                    case ShapeTypes.PolygonWithHoles:
                        {
                            ShapePolyLineWithHoles polygonFromPoly = (ShapePolyLineWithHoles)shapeHolder.Shape;
                            Rect env = Envelope;
                            if (env.IsEmpty)
                            {
                                Envelope = new Rect(polygonFromPoly.BoundingBox.X, polygonFromPoly.BoundingBox.Y, polygonFromPoly.BoundingBox.Width, polygonFromPoly.BoundingBox.Height);
                            }
                            else
                            {
                                Envelope = GeoRectangle.Union(polygonFromPoly.BoundingBox, Envelope);
                            }
                        }
                        break;
                    case ShapeTypes.Polygon:
                        {
                            ShapePolygon polygon = (ShapePolygon)shapeHolder.Shape;
                            Rect env = Envelope;
                            if (env.IsEmpty)
                            {
                                Envelope = new Rect(polygon.BoundingBox.X, polygon.BoundingBox.Y, polygon.BoundingBox.Width, polygon.BoundingBox.Height);
                            }
                            else
                            {
                                Envelope = GeoRectangle.Union(polygon.BoundingBox, Envelope);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Renders every shape whose bounds touch bitmapCoordinatesReal into a new transparent
        /// 32-bit premultiplied-ARGB bitmap of bitmapSizePixels, with a converter built for exactly
        /// this area. It serves whole views and pan strips alike. Each shape kind has its own
        /// drawing branch; an exception while drawing one shape is written to the console and the
        /// loop moves on. The caller owns the returned bitmap.
        /// </summary>
        private System.Drawing.Bitmap DrawShapes(Rect bitmapCoordinatesReal, Size bitmapSizePixels)
        {
            Mapper.HelperCode.CoordConverter coordConverter = new Mapper.HelperCode.CoordConverter(new Rect(0, 0, bitmapSizePixels.Width, bitmapSizePixels.Height), bitmapCoordinatesReal);

            // Convert.ToInt32 rounds the pixel size, so fractional layout sizes become whole
            // pixels.
            System.Drawing.Bitmap _bitmap = new System.Drawing.Bitmap(Convert.ToInt32(bitmapSizePixels.Width), Convert.ToInt32(bitmapSizePixels.Height), System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Graphics _graphics = System.Drawing.Graphics.FromImage(_bitmap);
            // Clearing to transparent lets whatever is beneath this Image show through wherever no
            // shape is drawn.
            _graphics.Clear(System.Drawing.Color.Transparent);

            // Shared pen variable: the line-based branches assign their own pen, and the circle
            // branch only replaces it when the circle has a boundary brush.
            System.Drawing.Pen linePen = new System.Drawing.Pen(System.Drawing.Color.Azure);

            /* sparse image stuff */
            TwoDTree.Double.TwoDTree<int> sparseTree = new TwoDTree.Double.TwoDTree<int>();
            // The two-dimensional tree declared above records pixel positions already taken by
            // tiny shapes drawn as dots, so many sub-pixel circles, arcs or polygons landing on
            // the same position are drawn once and the rest only counted. Here one pixel is
            // converted to its size in real units.
            Size pixSize = coordConverter.PixelToReal_Size(new Size(1, 1));
            // Area of one pixel in real units: at 0.5 × 0.5 units per pixel it is 0.25. Rings of a
            // polygon with holes whose area is not above this are left out.
            double minPolySize = pixSize.Height * pixSize.Width;

            // Drawing walks a shallow copy of the table in Hashtable order, so where shapes
            // overlap, which one ends on top is not tied to insertion order.
            Hashtable htShapes = (Hashtable)this._htShapes.Clone();

            IDictionaryEnumerator IDenEnum = htShapes.GetEnumerator();

            int shapesCount = 0;
            int sparseCount = 0;
            int pointsAddedSparse = 0;
            int pointsIgnoredSparse = 0;
            while (IDenEnum.MoveNext())
            {
                shapesCount++;
                ShapeHolder shapeHolder = (ShapeHolder)IDenEnum.Value;
                switch (shapeHolder.Type)
                {
                    case ShapeTypes.Text:
                        {
                            ShapeText shText = (ShapeText)shapeHolder.Shape;

                            // Labels use a fixed 12-point Arial regardless of zoom, with the
                            // label's location mapped to the text's top-left pixel, and they are
                            // drawn without checking whether they fall in the drawn area.
                            System.Drawing.Font drawFont = new System.Drawing.Font("Arial", 12);
                            try
                            {
                                _graphics.DrawString(shText.Text, drawFont,
                                new System.Drawing.SolidBrush(Mapper.HelperCode.DrawingConversions.MediaColor2DrawingColor(shText.TextColor)),
                                Mapper.HelperCode.DrawingConversions.Point2PointF(coordConverter.RealToPixel_Point(shText.Location)));
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                        break;
                    case ShapeTypes.Circle:
                        {
                            ShapeCircle circle = (ShapeCircle)shapeHolder.Shape;
                            // Shapes whose bounding box misses the drawn area are skipped before
                            // any pen or brush is made.
                            if (GeoRectangle.ContainsAnyPartOf(bitmapCoordinatesReal, circle.BoundingBox))
                            {
                                if (circle.BoundaryBrush != null)
                                {
                                    linePen = new System.Drawing.Pen(Mapper.HelperCode.DrawingConversions.MediaSolidColorBrush2DrawingSolidBrush(circle.BoundaryBrush), (float)circle.BoundaryWidth);
                                }
                                System.Drawing.SolidBrush fillBrush;
                                if (circle.FillBrush != null)
                                {
                                    fillBrush = Mapper.HelperCode.DrawingConversions.MediaSolidColorBrush2DrawingSolidBrush(circle.FillBrush);
                                }
                                else
                                {
                                    fillBrush = Mapper.HelperCode.DrawingConversions.MediaSolidColorBrush2DrawingSolidBrush(circle.BoundaryBrush);
                                }

                                // GDI+ places ellipses by their top-left corner; since real Y
                                // grows upward, that corner in real units is centre X minus radius
                                // and centre Y plus radius. Example: centre (10, 20) with radius 5
                                // gives (5, 25).
                                Point rectUpLeft = new Point(Convert.ToSingle(circle.Center.X - circle.Radius), Convert.ToSingle(circle.Center.Y + circle.Radius));
                                Point rectUpLeftPixels = coordConverter.RealToPixel_Point(rectUpLeft);
                                Size circleSize = new Size(Convert.ToSingle(2.0 * circle.Radius), Convert.ToSingle(2.0 * circle.Radius));
                                try
                                {
                                    Size circleSizePixels = coordConverter.RealToPixel_Size(circleSize);
                                    // A circle under 2 px tall is drawn as a 2×2 filled dot, and
                                    // only when no earlier tiny shape has claimed that pixel
                                    // position in the tree; later ones are counted as ignored.
                                    if (circleSizePixels.Height < 2)
                                    {
                                        circleSizePixels.Height = 2;
                                        circleSizePixels.Width = 2;
                                        if (!sparseTree.Search(rectUpLeftPixels.X, rectUpLeftPixels.Y, out _))
                                        {
                                            sparseTree.Insert(rectUpLeftPixels.X, rectUpLeftPixels.Y, 1);

                                            _graphics.FillEllipse(fillBrush, (int)rectUpLeftPixels.X, (int)rectUpLeftPixels.Y, (int)circleSizePixels.Width, (int)circleSizePixels.Height);
                                            pointsAddedSparse++;
                                        }
                                        else
                                            pointsIgnoredSparse++;
                                    }
                                    else if (
                                        rectUpLeftPixels.X >= (0 - circleSizePixels.Width) &&
                                        rectUpLeftPixels.X <= bitmapSizePixels.Width + circleSizePixels.Width &&
                                        rectUpLeftPixels.Y >= (0 - circleSizePixels.Width) &&
                                        rectUpLeftPixels.Y <= bitmapSizePixels.Height + circleSizePixels.Width)
                                    {
                                        // Larger circles are drawn only when their top-left lies
                                        // at most one circle width outside the bitmap on each
                                        // side; the Y test also uses the width since the pixel
                                        // width and height match. For a 10 px circle on an 800 px
                                        // wide bitmap, X must be between −10 and 810. Circles with
                                        // a boundary brush are outlined, others filled.
                                        if (circle.BoundaryBrush != null)
                                        {
                                            _graphics.DrawEllipse(linePen, (int)rectUpLeftPixels.X, (int)rectUpLeftPixels.Y, (int)circleSizePixels.Width, (int)circleSizePixels.Height);
                                        }
                                        else
                                        {
                                            _graphics.FillEllipse(fillBrush, (int)rectUpLeftPixels.X, (int)rectUpLeftPixels.Y, (int)circleSizePixels.Width, (int)circleSizePixels.Height);
                                        }
                                        sparseCount++;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                            }
                        }
                        break;
                    case ShapeTypes.CircleArc:
                        {
                            ShapeCircleArc circle = (ShapeCircleArc)shapeHolder.Shape;
                            if (GeoRectangle.ContainsAnyPartOf(bitmapCoordinatesReal, circle.BoundingBox))
                            {
                                if (circle.BoundaryBrush != null)
                                {
                                    linePen = new System.Drawing.Pen(Mapper.HelperCode.DrawingConversions.MediaSolidColorBrush2DrawingSolidBrush(circle.BoundaryBrush), (float)circle.BoundaryWidth);
                                }

                                // The arc is placed like a full circle: the ellipse's top-left in
                                // real units is centre X minus radius and centre Y plus radius.
                                Point rectUpLeft = new Point(Convert.ToSingle(circle.X - circle.Radius), Convert.ToSingle(circle.Y + circle.Radius));
                                Point rectUpLeftPixels = coordConverter.RealToPixel_Point(rectUpLeft);
                                Size circleSize = new Size(Convert.ToSingle(2.0 * circle.Radius), Convert.ToSingle(2.0 * circle.Radius));
                                try
                                {
                                    Size circleSizePixels = coordConverter.RealToPixel_Size(circleSize);
                                    // Tiny arcs are treated like tiny circles: a 2×2 dot in the
                                    // boundary colour, drawn once per pixel position.
                                    if (circleSizePixels.Height < 2)
                                    {
                                        circleSizePixels.Height = 2;
                                        circleSizePixels.Width = 2;
                                        if (!sparseTree.Search(rectUpLeftPixels.X, rectUpLeftPixels.Y, out _))
                                        {
                                            sparseTree.Insert(rectUpLeftPixels.X, rectUpLeftPixels.Y, 1);

                                            _graphics.FillEllipse(Mapper.HelperCode.DrawingConversions.MediaSolidColorBrush2DrawingSolidBrush(circle.BoundaryBrush), (int)rectUpLeftPixels.X, (int)rectUpLeftPixels.Y, (int)circleSizePixels.Width, (int)circleSizePixels.Height);
                                            pointsAddedSparse++;
                                        }
                                        else
                                            pointsIgnoredSparse++;
                                    }
                                    else if (
                                        rectUpLeftPixels.X >= (0 - circleSizePixels.Width) &&
                                        rectUpLeftPixels.X <= bitmapSizePixels.Width + circleSizePixels.Width &&
                                        rectUpLeftPixels.Y >= (0 - circleSizePixels.Width) &&
                                        rectUpLeftPixels.Y <= bitmapSizePixels.Height + circleSizePixels.Width)
                                    {
                                        // GDI+ measures arc angles clockwise from the positive
                                        // x-axis, so subtracting 90 puts an angle of 0 at the top
                                        // of the circle: a StartAngle of 90 becomes 0 and the arc
                                        // starts at the right. Both angles are truncated to whole
                                        // degrees.
                                        _graphics.DrawArc(linePen, (int)rectUpLeftPixels.X, (int)rectUpLeftPixels.Y, (int)circleSizePixels.Width, (int)circleSizePixels.Height,
                                                (int)circle.StartAngle - 90, (int) circle.SweepAngle);
                                        sparseCount++;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                            }
                        }
                        break;
                    case ShapeTypes.Line:
                        {
                            ShapeLine shLine = (ShapeLine)shapeHolder.Shape;
                            if (GeoRectangle.ContainsAnyPartOf(bitmapCoordinatesReal, shLine.BoundingBox))
                            {
                                // The line width is given in real units and converted to pixels;
                                // anything below 1 px is raised to 1 so the line stays visible
                                // when zoomed out.
                                Size lineSize = coordConverter.RealToPixel_Size(new Size(shLine.LineWidth, shLine.LineWidth));
                                if (lineSize.Width < 1)
                                    lineSize.Width = 1;
                                // A new pen per line carries the colour, dash pattern and end cap
                                // converted from the WPF values, and is disposed after drawing.
                                linePen = new System.Drawing.Pen(Mapper.HelperCode.DrawingConversions.MediaColor2DrawingColor(shLine.LineColor), Convert.ToSingle(lineSize.Width));
                                linePen.DashStyle = Mapper.HelperCode.DrawingConversions.MediaDashStyle2DrawingDashStyle(shLine.Dash);
                                linePen.EndCap = Mapper.HelperCode.DrawingConversions.LineCap2PenLineCap(shLine.EndCap);

                                try
                                {
                                    _graphics.DrawLine(linePen, Mapper.HelperCode.DrawingConversions.Point2PointF(coordConverter.RealToPixel_Point(shLine.StartPoint)),
                                   Mapper.HelperCode.DrawingConversions.Point2PointF(coordConverter.RealToPixel_Point(shLine.EndPoint)));
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                                linePen.Dispose();
                            }
                        }
                        break;
                    case ShapeTypes.Box:
                        {
                            ShapeBox shBox = (ShapeBox)shapeHolder.Shape;
                            if (GeoRectangle.ContainsAnyPartOf(bitmapCoordinatesReal, shBox.BoundingBox))
                            {
                                Size lineSize = coordConverter.RealToPixel_Size(new Size(shBox.LineWidth, shBox.LineWidth));
                                if (lineSize.Width < 1)
                                    lineSize.Width = 1;
                                linePen = new System.Drawing.Pen(Mapper.HelperCode.DrawingConversions.MediaColor2DrawingColor(shBox.LineColor), Convert.ToSingle(lineSize.Width));
                                linePen.DashStyle = Mapper.HelperCode.DrawingConversions.MediaDashStyle2DrawingDashStyle(shBox.Dash);
                                try
                                {
                                    // The box's rectangle is mapped to pixels as a whole and
                                    // outlined, not filled.
                                    _graphics.DrawRectangle(linePen, Mapper.HelperCode.DrawingConversions.Rect2Rectangle(coordConverter.RealToPixel_Rect(shBox.Rectangle)));
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                                linePen.Dispose();
                            }
                        }
                        break;
                    case ShapeTypes.PolyLine:
                        {
                            ShapePolyLine poLine = (ShapePolyLine)shapeHolder.Shape;
                            if (GeoRectangle.ContainsAnyPartOf(bitmapCoordinatesReal, poLine.BoundingBox))
                            {
                                Console.WriteLine("Draw POLYLINE " + DateTime.Now.Ticks.ToString());
                                // Width handling matches lines: the real width is converted to
                                // pixels with 1 px as the minimum.
                                Size lineSize = coordConverter.RealToPixel_Size(new Size(poLine.LineWidth, poLine.LineWidth));
                                if (lineSize.Width < 1)
                                    lineSize.Width = 1;
                                linePen = new System.Drawing.Pen(Mapper.HelperCode.DrawingConversions.MediaColor2DrawingColor(poLine.LineColor), Convert.ToSingle(lineSize.Width));
                                linePen.DashStyle = Mapper.HelperCode.DrawingConversions.MediaDashStyle2DrawingDashStyle(poLine.Dash);
                                linePen.EndCap = Mapper.HelperCode.DrawingConversions.LineCap2PenLineCap(poLine.EndCap);
                                try
                                {
                                    System.Drawing.Point[] points = new System.Drawing.Point[poLine.Points.Length];
                                    for (int i = 0; i < poLine.Points.Length; i++)
                                    {
                                        points[i] = Mapper.HelperCode.DrawingConversions.Point2MediaDrawingPoint(coordConverter.RealToPixel_Point(poLine.Points[i]));
                                    }
                                    // DrawCurve draws a cardinal spline through the points, with
                                    // Tension setting how far it bends; a tension of 0 gives
                                    // straight segments. Points are converted to integer pixel
                                    // positions first.
                                    _graphics.DrawCurve(linePen, points, (float)poLine.Tension);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                                linePen.Dispose();
                            }
                        }
                        break;
                    case ShapeTypes.PolygonFromPolyLine:
                        {
                            ShapePolyLine shPolyLine = (ShapePolyLine)shapeHolder.Shape;
                            if (GeoRectangle.ContainsAnyPartOf(bitmapCoordinatesReal, shPolyLine.BoundingBox))
                            {
                                Size lineSize = coordConverter.RealToPixel_Size(new Size(shPolyLine.LineWidth, shPolyLine.LineWidth));
                                if (lineSize.Width < 1)
                                    lineSize.Width = 1;
                                linePen = new System.Drawing.Pen(Mapper.HelperCode.DrawingConversions.MediaColor2DrawingColor(shPolyLine.LineColor), Convert.ToSingle(lineSize.Width));
                                linePen.DashStyle = Mapper.HelperCode.DrawingConversions.MediaDashStyle2DrawingDashStyle(shPolyLine.Dash);
                                linePen.EndCap = Mapper.HelperCode.DrawingConversions.LineCap2PenLineCap(shPolyLine.EndCap);
                                try
                                {
                                    System.Drawing.Point[] points = new System.Drawing.Point[shPolyLine.Points.Length];
                                    for (int i = 0; i < shPolyLine.Points.Length; i++)
                                    {
                                        points[i] = Mapper.HelperCode.DrawingConversions.Point2MediaDrawingPoint(coordConverter.RealToPixel_Point(shPolyLine.Points[i]));
                                    }
                                    // DrawPolygon joins the last point back to the first, so the
                                    // polyline is outlined as a closed shape.
                                    _graphics.DrawPolygon(linePen, points);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                                linePen.Dispose();
                            }
                        }
                        break;
                    case ShapeTypes.PolygonFilledFromPolyLine:
                        {
                            ShapePolyLine shPolyLine = (ShapePolyLine)shapeHolder.Shape;
                            if (GeoRectangle.ContainsAnyPartOf(bitmapCoordinatesReal, shPolyLine.BoundingBox))
                            {
                                Size lineSize = coordConverter.RealToPixel_Size(new Size(shPolyLine.LineWidth, shPolyLine.LineWidth));
                                if (lineSize.Width < 1)
                                    lineSize.Width = 1;
                                System.Drawing.SolidBrush linePen2 = new System.Drawing.SolidBrush(Mapper.HelperCode.DrawingConversions.MediaColor2DrawingColor(shPolyLine.LineColor));
                                try
                                {
                                    System.Drawing.Point[] points = new System.Drawing.Point[shPolyLine.Points.Length];
                                    for (int i = 0; i < shPolyLine.Points.Length; i++)
                                    {
                                        points[i] = Mapper.HelperCode.DrawingConversions.Point2MediaDrawingPoint(coordConverter.RealToPixel_Point(shPolyLine.Points[i]));
                                    }
                                    // Winding fill mode fills every area the outline encircles,
                                    // including regions where the outline crosses itself; the fill
                                    // uses LineColor, and the width computed above does not affect
                                    // a fill.
                                    _graphics.FillPolygon(linePen2, points, System.Drawing.Drawing2D.FillMode.Winding);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                                linePen2.Dispose();
                            }
                        }
                        break;
                    case ShapeTypes.PolygonWithHoles:
                        {
                            ShapePolyLineWithHoles shPolyLine = (ShapePolyLineWithHoles)shapeHolder.Shape;
                            if (GeoRectangle.ContainsAnyPartOf(bitmapCoordinatesReal, shPolyLine.BoundingBox))
                            {
                                System.Drawing.SolidBrush sld = new System.Drawing.SolidBrush(Mapper.HelperCode.DrawingConversions.MediaColor2DrawingColor(shPolyLine.LineColor));
                                // Every ring that passes the area test is added to one
                                // GraphicsPath; the path's default Alternate fill mode leaves
                                // areas covered by an even number of rings unfilled, which is how
                                // inner rings become holes.
                                using (System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath())
                                {
                                    for (int i = 0; i < shPolyLine.PolyParts.Count; i++)
                                    {
                                        if (shPolyLine.PolyPartsAreas[i] > minPolySize) //terrible hack
                                        {
                                            int pointsCount = shPolyLine.PolyParts[i].Length;
                                            System.Drawing.Point[] points = new System.Drawing.Point[pointsCount];
                                            for (int j = 0; j < pointsCount; j++)
                                            {
                                                points[j] = Mapper.HelperCode.DrawingConversions.Point2MediaDrawingPoint(coordConverter.RealToPixel_Point(shPolyLine.PolyParts[i][j]));
                                            }
                                            gp.AddPolygon(points);
                                        }
                                    }
                                    // The path is filled with LineColor and then outlined in 1 px
                                    // black.
                                    _graphics.FillPath(sld, gp);
                                    _graphics.DrawPath(new System.Drawing.Pen(System.Drawing.Color.Black, 1), gp);
                                }
                                sld.Dispose();
                            }
                        }
                        break;
                    case ShapeTypes.Polygon:
                        {
                            ShapePolygon shPolyLine = (ShapePolygon)shapeHolder.Shape;
                            if (GeoRectangle.ContainsAnyPartOf(bitmapCoordinatesReal, shPolyLine.BoundingBox))
                            {
                                Size lineSize = coordConverter.RealToPixel_Size(new Size(shPolyLine.LineWidth, shPolyLine.LineWidth));
                                if (lineSize.Width < 1)
                                    lineSize.Width = 2;
                                System.Drawing.SolidBrush linePen2 = new System.Drawing.SolidBrush(Mapper.HelperCode.DrawingConversions.MediaColor2DrawingColor(shPolyLine.FillColor));

                                // The pixel size of the polygon's bounding box decides between a
                                // full fill and a single dot.
                                Size bbSize = coordConverter.RealToPixel_Size(shPolyLine.BoundingBox.Size);
                                try
                                {
                                    // A polygon no larger than one pixel on both axes becomes one
                                    // pixel at its bounding box centre, drawn only if the tree has
                                    // no entry for that position yet.
                                    if (bbSize.Height <= 1 && bbSize.Width <= 1)
                                    {
                                        Point unfilled = new Point(shPolyLine.BoundingBox.X + (shPolyLine.BoundingBox.Width / 2), shPolyLine.BoundingBox.Y + (shPolyLine.BoundingBox.Height / 2));
                                        Point pixUnfilled = coordConverter.RealToPixel_Point(unfilled);

                                        if (!sparseTree.Search(pixUnfilled.X, pixUnfilled.Y, out _))
                                        {
                                            sparseTree.Insert(pixUnfilled.X, pixUnfilled.Y, 1);

                                            _graphics.FillRectangle(linePen2, (int)pixUnfilled.X, (int)pixUnfilled.Y, 1, 1);
                                            pointsAddedSparse++;
                                        }
                                        else
                                            pointsIgnoredSparse++;
                                    }
                                    else
                                    {
                                        System.Drawing.Point[] points = new System.Drawing.Point[shPolyLine.Points.Length];
                                        for (int i = 0; i < shPolyLine.Points.Length; i++)
                                        {
                                            points[i] = Mapper.HelperCode.DrawingConversions.Point2MediaDrawingPoint(coordConverter.RealToPixel_Point(shPolyLine.Points[i]));
                                        }
                                        // Larger polygons are filled with FillColor using the
                                        // winding rule; no outline is drawn.
                                        _graphics.FillPolygon(linePen2, points, System.Drawing.Drawing2D.FillMode.Winding);
                                        sparseCount++;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                                linePen2.Dispose();
                            }
                        }
                        break;
                }
            }
            sparseTree = null;
            htShapes.Clear();
            htShapes = null;
            linePen = null;
            // Disposing the Graphics releases the drawing surface but leaves the bitmap intact for
            // the caller.
            _graphics.Dispose();
            _graphics = null;
            return _bitmap;

        }

        #endregion

    }
}
