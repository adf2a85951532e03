/*
 * Draws a dashed horizontal line and a dashed vertical line across the layer, crossing at a point
 * given in real-world coordinates. Setting the visible real-world rectangle builds a converter
 * from the layer's pixel size to that rectangle. Setting the crosshair point then redraws the two
 * lines through that converter. Nothing is drawn until a view rectangle has been set, because the
 * converter stays null until then; after that, size changes rebuild it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Mapper.HelperCode;
using CommonLib.HelperCode;

namespace Mapper.Layers
{
    public class CrosshairsLayer : Grid
    {
        private HelperCode.CoordConverter _coordConverter;
        private Point _crosshairCoordinatesReal;

        private Path _path = new Path();
        private StreamGeometry _geometry = new StreamGeometry();
        private Rect _viewCoordinatesReal = Rect.Empty;


        public CrosshairsLayer(string name)
        {
            this.Name = name;

            // Dash lengths are multiples of the stroke thickness: dash 4, gap 1, dot 1, gap 1,
            // which gives a dash-dot line.
            double[] dashArray = new double[] { 4, 1, 1, 1 };
            DoubleCollection dashes = new DoubleCollection(dashArray);
            _path.Stroke = Brushes.Black;
            _path.StrokeThickness = 1;
            _path.StrokeDashArray = dashes;
            _path.Data = _geometry;

            Children.Add(_path);

            SizeChanged += CrosshairsLayer_SizeChanged;
            // Clipping hides any part of a line that falls outside the layer, for example when the
            // crosshair point lies outside the view.
            ClipToBounds = true;
        }

        private void CrosshairsLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only an existing converter is rebuilt, so resizing before any view rectangle has
            // been set still draws nothing.
            if (_coordConverter != null)
                _coordConverter = new HelperCode.CoordConverter(
                    new Rect(0, 0, ActualWidth, ActualHeight), _viewCoordinatesReal);
            UpdateCrosshairLocation();
        }

        public Rect ViewCoordinatesReal
        {
            get
            {
                return _viewCoordinatesReal;
            }
            set
            {
                if (_viewCoordinatesReal != value)
                {
                    _viewCoordinatesReal = value;
                    // Uses the current ActualWidth and ActualHeight, which are zero before the
                    // first layout; the SizeChanged handler rebuilds the converter once the real
                    // size is known.
                    _coordConverter = new HelperCode.CoordConverter(
                        new Rect(0, 0, ActualWidth, ActualHeight), ViewCoordinatesReal);
                }
            }
        }

        public Point CrosshairCoordinatesReal
        {
            get
            {
                return _crosshairCoordinatesReal;
            }
            set
            {
                if (_crosshairCoordinatesReal != value)
                {
                    _crosshairCoordinatesReal = value;
                    UpdateCrosshairLocation();
                }
            }
        }

        public void Update(Rect viewCoordinatesReal, Point crosshairCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            // The view is assigned first so that the redraw triggered here uses the new converter.
            // If the point is unchanged, the setter skips the redraw.
            CrosshairCoordinatesReal = crosshairCoordinatesReal;
        }

        private void UpdateCrosshairLocation()
        {
            // With no view rectangle yet, the point cannot be mapped to pixels, so the method
            // returns without touching the geometry.
            if (_coordConverter == null) return;
            Point pixelCoord = _coordConverter.RealToPixel_Point(CrosshairCoordinatesReal);

            // Opening the geometry replaces its earlier content. Each call therefore yields
            // exactly two figures: a full-width line at the point's pixel Y and a full-height line
            // at its pixel X.
            using (StreamGeometryContext ctx = _geometry.Open())
            {
                ctx.BeginFigure(new Point(0, pixelCoord.Y), true, false);
                ctx.LineTo(new Point(ActualWidth, pixelCoord.Y), true, true);
                ctx.BeginFigure(new Point(pixelCoord.X, 0), true, false);
                ctx.LineTo(new Point(pixelCoord.X, ActualHeight), true, true);
            }
            InvalidateVisual();

        }
    }
}
