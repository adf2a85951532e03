/*
 * Draws a measured polyline over a map view and shows its total length, the bearing of its last
 * segment and its area in a tooltip. Real points become pixels through a CoordConverter built from
 * the layer's actual size and the visible real rectangle; it is rebuilt when that rectangle
 * changes and on resize. Two Paths share one StreamGeometry: a yellow back path with a translucent
 * fill, and above it a dashed blue path whose dash offset a timer toggles every 500 ms. Nothing is
 * drawn until both the view rectangle and the points are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

using Mapper.HelperCode;

namespace Mapper.Layers
{
    public class MeasurementLayer : Grid
    {
        #region member variables

        DispatcherTimer _timer;
        Path _path = new Path();
        Path _pathBack = new Path();
        StreamGeometry _geometry = new StreamGeometry();
        CoordConverter _coordConverter;
        Rect _viewCoordinatesReal = Rect.Empty;
        ToolTip _toolTip;
        List<Point> _measurementCoordinatesReal;

        #endregion

        #region methods

        public MeasurementLayer(string name)
        {
            this.Name = name;

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            // Switching between 0 and 4 moves the 4-on/4-off dash pattern by one dash each tick,
            // so the dashes appear to crawl along the line.
            _timer.Tick += (s, a) => { _path.StrokeDashOffset = _path.StrokeDashOffset == 4 ? 0 : 4; };

            DoubleCollection doubleCollection = new DoubleCollection(new[] { 4.0, 4.0 });

            _path.Stroke = Brushes.Blue;
            _path.StrokeThickness = 1;
            _path.StrokeDashArray = doubleCollection;
            _path.StrokeDashOffset = 4;
            // Both paths use this one geometry, so each rewrite in UpdateMeasurementLocation
            // redraws both of them.
            _path.Data = _geometry;

            _pathBack.Stroke = Brushes.Yellow;
            _pathBack.StrokeThickness = 1;
            _pathBack.Data = _geometry;
            _pathBack.Fill = new SolidColorBrush(Color.FromArgb(100,255,255,255));

            // The back path is added first so it sits under the dashed path, and its yellow shows
            // through the gaps between the blue dashes.
            this.Children.Add(_pathBack);
            this.Children.Add(_path);

            _toolTip = new ToolTip();
            this.ToolTip = _toolTip;
            // No points exist yet, so this only closes the tooltip.
            SetTooltipContent();

            this.SizeChanged += new SizeChangedEventHandler(MeasurementLayer_SizeChanged);
            this.MouseMove += new MouseEventHandler(MeasurementLayer_MouseMove);

            // A show duration of Int32.MaxValue keeps the tooltip open for as long as the pointer
            // stays on the layer.
            ToolTipService.SetShowDuration(_toolTip, Int32.MaxValue);
        }

        private void MeasurementLayer_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void MeasurementLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The converter is rebuilt for the new pixel size only once a view rectangle is known;
            // the redraw that follows uses it.
            if (!_viewCoordinatesReal.IsEmpty)
                _coordConverter = new CoordConverter(new Rect(0, 0, ActualWidth, ActualHeight), ViewCoordinatesReal);
            UpdateMeasurementLocation();
        }

        private void SetTooltipContent()
        {
            // CalculateBearing reads the last two points, so the tooltip needs at least two.
            if (MeasurementCoordinatesReal == null || MeasurementCoordinatesReal.Count <= 1)
            {
                _toolTip.IsOpen = false;
                return;
            }
            
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Vertical;

            TextBlock distanceText = new TextBlock();
            TextBlock bearingText = new TextBlock();
            TextBlock areaText = new TextBlock();

            distanceText.Text = "Distance: " + CalculateDistance().ToString("F2") + " " + CommonLib.HelperCode.Units.CurrentLengthUnitAbbreviation();
            bearingText.Text = "Bearing: " + CalculateBearing().ToString("F2") + " degrees";

            panel.Children.Add(distanceText);
            panel.Children.Add(bearingText);

            double area = CalculateArea();
            // An area of zero or less gets no line in the tooltip.
            if (area > 0)
            {
                areaText.Text = "Area: " + CalculateArea().ToString("F2") + " " + CommonLib.HelperCode.Units.CurrentAreaUnitAbbreviation();
                panel.Children.Add(areaText);
            }

            _toolTip.Content = panel;
        }

        /// <summary>
        /// Adds up the meter length of each segment and converts the total once; for example,
        /// segments of 100 m and 50 m give 150 m before conversion.
        /// </summary>
        private double CalculateDistance()
        {
            double distance = 0;
            if(MeasurementCoordinatesReal.Count > 1)
            {
                for (int i = 1; i < MeasurementCoordinatesReal.Count; i++)
                {
                    distance += CommonLib.HelperCode.UnitConversions.Distance(MeasurementCoordinatesReal[i - 1], MeasurementCoordinatesReal[i]);
                }
            }
            return CommonLib.HelperCode.Units.Meters2ChosenLengthUnits(distance);
        }

        private double CalculateBearing()
        {
            // The bearing runs from the second-to-last point to the last one, so it follows the
            // newest segment.
            return CommonLib.HelperCode.UnitConversions.Points2Bearing(MeasurementCoordinatesReal[MeasurementCoordinatesReal.Count - 2], MeasurementCoordinatesReal[MeasurementCoordinatesReal.Count - 1]);
        }

        private double CalculateArea()
        {
            return CommonLib.HelperCode.Units.SquareMeters2ChosenAreaUnits(Shapes2DHelper.PolygonMath.PolygonArea(MeasurementCoordinatesReal));
        }

        public Rect ViewCoordinatesReal
        {
            get { return _viewCoordinatesReal; }
            set
            {
                // Rect compares by value, so setting an equal rectangle does not rebuild the
                // converter.
                if (_viewCoordinatesReal != value)
                {
                    _viewCoordinatesReal = value;
                    _coordConverter = new CoordConverter(new Rect(0, 0, ActualWidth, ActualHeight), ViewCoordinatesReal);
                }
            }
        }

        public List<Point> MeasurementCoordinatesReal
        {
            get { return _measurementCoordinatesReal; }
            set
            {
                // List compares by reference, so changing the same list in place and setting it
                // again does not redraw; Update(Rect) redraws explicitly.
                if (_measurementCoordinatesReal != value)
                {
                    _measurementCoordinatesReal = value;
                    _timer.Start();
                    UpdateMeasurementLocation();
                }
            }
        }

        public void Add(Rect viewCoordinatesReal, List<Point> measurementCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            // Copying the list keeps later changes by the caller out of the layer, and the new
            // instance always passes the reference check.
            MeasurementCoordinatesReal = new List<Point>(measurementCoordinatesReal);
        }

        public void Update(Rect viewCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            UpdateMeasurementLocation();
        }

        public void Update(Rect viewCoordinatesReal, List<Point> measurementCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            MeasurementCoordinatesReal = measurementCoordinatesReal;
        }
        private void UpdateMeasurementLocation()
        {
            // Returns without drawing until both a converter and points exist.
            if (_coordConverter == null || MeasurementCoordinatesReal == null)
                return;

            using (var context = _geometry.Open())
            {
                List<Point> pixels = new List<Point>();
                foreach (Point p in MeasurementCoordinatesReal)
                {
                    pixels.Add(_coordConverter.RealToPixel_Point(p));
                }
                if (pixels.Count > 0)
                {
                    // The figure is marked filled but left open, which lets the back path's fill
                    // show the enclosed area; PolyLineTo starts again at the first pixel, so its
                    // first segment has zero length.
                    context.BeginFigure(pixels[0], true, false);
                    context.PolyLineTo(pixels, true, true);
                }
            }

            // The tooltip is rebuilt after each redraw so its numbers match the drawn points.
            SetTooltipContent();
            this.InvalidateVisual();
        }

        #endregion
    }
}
