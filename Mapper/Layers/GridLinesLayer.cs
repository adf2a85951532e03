/*
 * Draws two sets of parallel grid lines, one at GridBearing and one at that bearing plus 90
 * degrees, each through GridOrigin and spaced GridWidth apart in real-world units, and cut to a
 * boundary polygon. Setting the view rectangle builds the real-to-pixel converter. GetListOfLines
 * then finds each line's two crossing points with the boundary, and UpdateGridLines converts those
 * points to pixels and writes both sets into one shared geometry. That geometry feeds a thick,
 * faint background path under a thin foreground path. No drawing happens before a view rectangle
 * exists or while DontUpdate is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CommonLib.HelperCode;
using MapLib;

namespace Mapper.Layers
{
    public class GridLinesLayer : Grid
    {
        private HelperCode.CoordConverter _coordConverter;
        private bool showGridLineOffsets = false;


        private Point _gridOrigin;
        private double _gridBearing;
        private double _gridWidth;

        private Path _path = new Path();
        private Path _pathBack = new Path();
        private StreamGeometry _geometry = new StreamGeometry();
        private Color _gridLinesForeground = Colors.Black;
        private Color _gridLinesBackground = Colors.White;
        private Rect _viewCoordinatesReal = Rect.Empty;
        /// <summary>
        /// An empty list stands for "no custom boundary"; the getter then substitutes the corners
        /// of the view rectangle.
        /// </summary>
        private List<Point> _boundaryCoordinatesReal = new List<Point>();

        public GridLinesLayer(string name, Color foreground, Color background)
        {
            this.Name = name;
            GridLinesForeground = foreground;
            GridLinesBackground = background;

            // The brushes take the colors passed to the constructor; later changes to
            // GridLinesForeground or GridLinesBackground update only the fields, not these
            // brushes.
            _path.Stroke = new SolidColorBrush(_gridLinesForeground);
            _path.StrokeThickness = 1;
            _path.Opacity = .7;
            _path.Data = _geometry;

            _pathBack.Stroke = new SolidColorBrush(_gridLinesBackground);
            _pathBack.Opacity = .2;
            _pathBack.StrokeThickness = 3;
            _pathBack.Data = _geometry;

            // The background path is added first so it renders beneath the foreground. Both paths
            // share _geometry, so one geometry update redraws both.
            Children.Add(_pathBack);
            Children.Add(_path);

            SizeChanged += GridLinesLayer_SizeChanged;
        }

        private void GridLinesLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only an existing converter is rebuilt, so a resize before any view rectangle has
            // been set leaves the layer empty.
            if (_coordConverter != null)
            {
                _coordConverter = new HelperCode.CoordConverter(
                    new Rect(0, 0, ActualWidth, ActualHeight), ViewCoordinatesReal);
            }
            UpdateGridLines();
        }
        public bool ShowGridLineOffsets
        {
            get { return showGridLineOffsets; }
            set
            {
                showGridLineOffsets = value;
                UpdateGridLines();
            }
        }
        public Rect ViewCoordinatesReal
        {
            set
            {
                if (_viewCoordinatesReal != value)
                {
                    _viewCoordinatesReal = value;
                    _coordConverter = new HelperCode.CoordConverter(
                        new Rect(0, 0, ActualWidth, ActualHeight), ViewCoordinatesReal);
                }
            }

            get
            {
                return _viewCoordinatesReal;
            }
        }

        public List<Point> BoundaryCoordinatesReal
        {
            set
            {
                if (_boundaryCoordinatesReal != value)
                {
                    _boundaryCoordinatesReal = value;
                }
            }

            get
            {
                if (_boundaryCoordinatesReal.Count == 0)
                {
                    // The fallback is built fresh on every read and not stored, so it always
                    // tracks the current view rectangle. Its four corners are listed in order
                    // around the rectangle, which the polygon intersection relies on.
                    return new List<Point>
                                                   {
                                                       new Point(ViewCoordinatesReal.X, ViewCoordinatesReal.Y),
                                                       new Point(
                                                           ViewCoordinatesReal.X,
                                                           ViewCoordinatesReal.Y + ViewCoordinatesReal.Height),
                                                       new Point(
                                                           ViewCoordinatesReal.X + ViewCoordinatesReal.Width,
                                                           ViewCoordinatesReal.Y + ViewCoordinatesReal.Height),
                                                       new Point(
                                                           ViewCoordinatesReal.X + ViewCoordinatesReal.Width,
                                                           ViewCoordinatesReal.Y)
                                                   };
                }

                return _boundaryCoordinatesReal;
            }
        }

        public Point GridOrigin
        {
            get
            {
                return _gridOrigin;
            }
            set
            {
                _gridOrigin = value;
                UpdateGridLines();
            }
        }

        public double GridBearing
        {
            get { return _gridBearing; }
            set
            {
                _gridBearing = value; 
                UpdateGridLines();
            }
        }

        public double GridWidth
        {
            get
            {
                return _gridWidth;
            }
            set
            {
                _gridWidth = value;
                UpdateGridLines();
            }
        }

        public Color GridLinesForeground
        {
            get { return _gridLinesForeground; }
            set { _gridLinesForeground = value; }
        }

        public Color GridLinesBackground
        {
            get { return _gridLinesBackground; }
            set { _gridLinesBackground = value; }
        }

        /// <summary>
        /// This property is used for suspending updates when setting GridOrigin and 
        /// GridBearing independently.
        /// </summary>
        public bool DontUpdate{get; set;}

        /// <summary>
        /// Setting the view only rebuilds the converter, so the redraw is requested explicitly
        /// here.
        /// </summary>
        public void Update(Rect viewCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            UpdateGridLines();
        }

        public void Update(Rect viewCoordinatesReal, Point gridOrigin, double bearing, double width)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            // Raising DontUpdate makes the three setters below, each of which calls
            // UpdateGridLines, return early. A single redraw then runs once all values are in
            // place.
            DontUpdate = true;
            GridOrigin = gridOrigin;
            GridBearing = bearing;
            GridWidth = width;
            DontUpdate = false;
            UpdateGridLines();
        }

        private List<List<Point>> GetListOfLines(double bearing)
        {
            // Lines are treated as y = slope * x + intercept. A north or south bearing gives an
            // infinite slope, which is clamped to plus or minus 999999 so the arithmetic stays
            // finite, approximating a vertical line with a very steep one.
            double cartesianSlopeReal = UnitConversions.BearingToCartesianSlope(bearing);
            if(cartesianSlopeReal == double.PositiveInfinity)
            {
                cartesianSlopeReal = 999999;
            }
            else if (cartesianSlopeReal == double.NegativeInfinity)
            {
                cartesianSlopeReal = -999999;
            }
            // The y-intercept at x = 0 of the line through the grid origin.
            double intercept = GridOrigin.Y - cartesianSlopeReal * GridOrigin.X;
            // Converts the perpendicular spacing GridWidth into the vertical gap between
            // neighbouring lines' intercepts. Parallel lines a distance w apart differ in
            // intercept by w * sqrt(m * m + 1); for example, width 10 and slope 1 give about
            // 14.14.
            double spacing = Math.Sqrt(GridWidth*GridWidth * (cartesianSlopeReal*cartesianSlopeReal + 1));
            double maxIntercept = double.MinValue;
            double minIntercept = double.MaxValue;

            foreach (Point p in BoundaryCoordinatesReal)
            {
                // Intercepts here are measured at x = ViewCoordinatesReal.X instead of x = 0. The
                // minimum and maximum therefore give the range of heights at the view's left edge
                // that lines must span to reach every boundary vertex.
                double tempIntercept = p.Y - cartesianSlopeReal*(p.X - ViewCoordinatesReal.X);
                maxIntercept = Math.Max(tempIntercept, maxIntercept);
                minIntercept = Math.Min(tempIntercept, minIntercept);
            }

            // Where the origin's line crosses x = ViewCoordinatesReal.X. Stepping from it in whole
            // multiples of spacing keeps every generated line on the grid through the origin.
            double projectedYAtXV = cartesianSlopeReal * ViewCoordinatesReal.X + intercept;
            // Math.Round picks the nearest whole number of steps, so the outermost lines may stop
            // up to half a spacing short of the extreme vertices. For example, projected 100,
            // minimum 73 and spacing 10 give round(2.7) = 3 steps, so the lower line is at 70.
            double lowerIntercept = projectedYAtXV - Math.Round((projectedYAtXV - minIntercept)/spacing)*spacing;
            double upperIntercept = projectedYAtXV + Math.Round((maxIntercept - projectedYAtXV)/spacing)*spacing;

            List<List<Point>> listOfPoint = new List<List<Point>>();

            // Loop through the lines
            for (double lineIntercept = lowerIntercept; lineIntercept <= upperIntercept; lineIntercept += spacing)
            {
                double projectedYAtXVAndNext = lineIntercept + 100*cartesianSlopeReal;

                // Get the two points where the line hits the boundary.
                List<Point> temp = Shapes2DHelper.PolygonMath.PointsWhereLineIntersectsPolygon(new Point(ViewCoordinatesReal.X, lineIntercept), new Point(ViewCoordinatesReal.X + 100, projectedYAtXVAndNext),
                    BoundaryCoordinatesReal);

                // Add the start and end of the line to the list. It should be of size 2, but guard against
                // cases where it isn't.
                if (temp.Count == 2)
                {
                    listOfPoint.Add(temp);
                }
            }
            return listOfPoint;
        }

        private void UpdateGridLines()
        {
            if (_coordConverter == null) return;

            if (DontUpdate) return;

            List<List<Point>> linesList = GetListOfLines(GridBearing);
            // The second set is perpendicular to the first. Subtracting 360 folds values past a
            // full turn back into range, so 300 becomes 390 and then 30.
            double bearing90 = GridBearing + 90;
            if (bearing90 > 360) bearing90 -= 360;
            linesList.AddRange(GetListOfLines(bearing90));

            using (StreamGeometryContext ctx = _geometry.Open())
            {
                _geometry.Clear();
                // Turn them into pixels
                foreach (List<Point> tempList in linesList)
                {
                    List<Point> pixelPointList = new List<Point>();
                    if (tempList.Count > 1)
                    {
                        foreach (Point p in tempList)
                        {
                            pixelPointList.Add(_coordConverter.RealToPixel_Point(p));
                        }
                        // Each line becomes its own unfilled figure, running from the first
                        // boundary intersection to the second.
                        ctx.BeginFigure(pixelPointList[0], false, true);
                        ctx.LineTo(pixelPointList[1], true, true);
                    }
                }
            }
            InvalidateVisual();
        }
    }
}
