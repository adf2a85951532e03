/*
 * Draws a block of rectangular test-strip plots, one per replicate and treatment, rotated by an
 * alignment angle around a center point in real-world coordinates. The TestStrips parameters
 * supply the counts, widths, pass sizes, length, angle and center. UpdateTestStrips asks
 * GetBoxCoords for each rectangle's four real-world corners, which are rotated by RotatePoint and
 * shifted to the center, then converts them to pixels and writes them into one geometry. A shared
 * geometry feeds a wide translucent red path under a thin white one. Nothing is drawn until both a
 * view rectangle and parameters have been set.
 */
using System;
using CommonLib.HelperCode;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Mapper.Layers
{
    public class TestStripsLayer : Grid
    {
        private HelperCode.CoordConverter _coordConverter;

        private TestStrips _testStripsLayerParameters;

        private Path _path = new Path();
        private Path _pathBack = new Path();
        private StreamGeometry _geometry = new StreamGeometry();
        private Rect _viewCoordinatesReal = Rect.Empty;
        private List<Point> _boundaryCoordinatesReal = new List<Point>();

        public TestStripsLayer(string name)
        {
            this.Name = name;

            _path.Stroke = Brushes.White;
            _path.StrokeThickness = 1;
            _path.Opacity = 1;
            _path.Data = _geometry;

            _pathBack.Stroke = Brushes.Red;
            _pathBack.Opacity = .4;
            _pathBack.StrokeThickness = 3;
            _pathBack.Data = _geometry;

            // The red path is added first so it lies beneath the white outline; both share
            // _geometry, so one update redraws both.
            Children.Add(_pathBack);
            Children.Add(_path);

            SizeChanged += TestStripsLayer_SizeChanged;
        }

        private void TestStripsLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only an existing converter is rebuilt, so resizing before a view rectangle has been
            // set still draws nothing.
            if (_coordConverter != null)
            {
                _coordConverter = new HelperCode.CoordConverter(
                    new Rect(0, 0, ActualWidth, ActualHeight), ViewCoordinatesReal);
            }
            UpdateTestStrips();
        }

        public Rect ViewCoordinatesReal
        {
            set
            {
                if (_viewCoordinatesReal != value)
                {
                    _viewCoordinatesReal = value;
                    // Uses the current ActualWidth and ActualHeight, which are zero before the
                    // first layout; the SizeChanged handler rebuilds the converter with the real
                    // size.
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
                    // The fallback list of view corners is stored once it is built. Later view
                    // changes therefore do not alter it until a new list is assigned.
                    _boundaryCoordinatesReal = new List<Point>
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

        public TestStrips TestStripsLayerParameters
        {
            get
            {
                return _testStripsLayerParameters;
            }
            set
            {
                _testStripsLayerParameters = value;
                // Each assignment redraws, including one that sets the same parameters again.
                UpdateTestStrips();
            }
        }

        public void Update(Rect viewCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            // Setting the view only rebuilds the converter, so the redraw is requested here.
            UpdateTestStrips();
        }

        public void Update(Rect viewCoordinatesReal, TestStrips testStripsParameters)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            // The parameters setter redraws by itself. The view is assigned first so that this
            // redraw uses the new converter.
            TestStripsLayerParameters = testStripsParameters;
        }

        private List<Point> GetBoxCoords(int replicateNumber, int treatmentNumber, double angle, Point center)
        {
            double x, y;

            // Left edge of the strip in local, unrotated coordinates, with the whole layout
            // centred on zero. It starts at minus half the total width, adds one replicate width
            // plus gap passes for each earlier replicate, then adds treatment passes plus gap
            // passes for each earlier treatment. For example, total width 100, replicate width 40,
            // 1 gap pass, pass width 5, 2 passes per treatment and 1 between, at replicate 1 and
            // treatment 2, gives -50 + 45 + 30 = 25.
            x = (-0.5 * TestStripsLayerParameters.TestStripsTotalWidth) + replicateNumber * (TestStripsLayerParameters.ReplicateWidth + TestStripsLayerParameters.PassesBetweenReplicates * TestStripsLayerParameters.PassWidth) + treatmentNumber * (TestStripsLayerParameters.PassesPerTreatment + TestStripsLayerParameters.PassesBetweenTreatments) * TestStripsLayerParameters.PassWidth;
            // The strip spans MaxTreatmentLength, centred on zero along the local vertical axis.
            y = -0.5 * TestStripsLayerParameters.MaxTreatmentLength;
            // Each corner is rotated about the local origin before it is shifted to the center, so
            // the whole layout pivots around the center point.
            Point bottom_left = RotatePoint(TestStripsLayerParameters.AlignmentAngle, new Point(x, y));
            y = 0.5 * TestStripsLayerParameters.MaxTreatmentLength;
            Point top_left = RotatePoint(TestStripsLayerParameters.AlignmentAngle, new Point(x, y));
            // Right edge: the same left edge plus the treatment's width, PassesPerTreatment times
            // PassWidth. With the numbers above, 25 + 10 gives 35.
            x = (-0.5 * TestStripsLayerParameters.TestStripsTotalWidth) + replicateNumber * (TestStripsLayerParameters.ReplicateWidth + TestStripsLayerParameters.PassesBetweenReplicates * TestStripsLayerParameters.PassWidth) + treatmentNumber * (TestStripsLayerParameters.PassesPerTreatment + TestStripsLayerParameters.PassesBetweenTreatments) * TestStripsLayerParameters.PassWidth + TestStripsLayerParameters.PassesPerTreatment * TestStripsLayerParameters.PassWidth;
            y = 0.5 * TestStripsLayerParameters.MaxTreatmentLength;
            Point top_right = RotatePoint(TestStripsLayerParameters.AlignmentAngle, new Point(x, y));
            y = -0.5 * TestStripsLayerParameters.MaxTreatmentLength;
            Point bottom_right = RotatePoint(TestStripsLayerParameters.AlignmentAngle, new Point(x, y));


            // The corners are listed bottom-left, top-left, top-right, bottom-right, so that
            // drawing them in order traces the rectangle's outline.
            return new List<Point>{
                new Point(center.X + bottom_left.X, center.Y + bottom_left.Y), 
                new Point(center.X + top_left.X, center.Y + top_left.Y), 
                new Point(center.X + top_right.X, center.Y + top_right.Y), 
                new Point(center.X + bottom_right.X, center.Y + bottom_right.Y)  
            };
        }
        /// <summary>
        /// Rotates clockwise by the given degrees in y-up axes: x' = x cos a + y sin a and y' = -x
        /// sin a + y cos a. For example, 90 degrees maps (0, 1) to (1, 0).
        /// </summary>
        private Point RotatePoint(double angle, Point pointToRotate)
        {
            double angleAsRads = UnitConversions.Deg2Rad(angle);
            return new Point(pointToRotate.X * Math.Cos(angleAsRads) + pointToRotate.Y * Math.Sin(angleAsRads), 
                             -1 * pointToRotate.X * Math.Sin(angleAsRads) + pointToRotate.Y * Math.Cos(angleAsRads));
        }

        private void UpdateTestStrips()
        {
            if (_coordConverter == null) return;
            if (TestStripsLayerParameters == null) return;
            
            List<List<Point>> listOfPoint = new List<List<Point>>();
            // Produces ReplicateCount times TreatmentCount rectangles. A zero count leaves the
            // geometry cleared and empty.
            for (int repCount = 0; repCount < TestStripsLayerParameters.ReplicateCount; repCount++)
            {
                for (int treatCount = 0; treatCount < TestStripsLayerParameters.TreatmentCount; treatCount++)
                {
                    listOfPoint.Add(GetBoxCoords(repCount, treatCount, TestStripsLayerParameters.AlignmentAngle, TestStripsLayerParameters.TreatmentsCenterUtm));
                }
            }

            using (StreamGeometryContext ctx = _geometry.Open())
            {
                _geometry.Clear();

                // Turn them into pixels
                foreach (List<Point> tempList in listOfPoint)
                {
                    List<Point> pixelPointList = new List<Point>();
                    if (tempList.Count() > 1)
                    {
                        foreach (Point s in tempList)
                        {
                            pixelPointList.Add(_coordConverter.RealToPixel_Point(s));
                        }
                        // Each rectangle is one unfilled figure through all four corners. The
                        // closed flag adds the final edge from the last corner back to the first.
                        ctx.BeginFigure(pixelPointList[0], false, true);
                        ctx.PolyLineTo(pixelPointList, true, true);
                    }
                }
            }
            InvalidateVisual();
        }
    }

}
