/*
 * Draws an inspection area as a closed, dashed blue outline on a WPF Grid. A CoordConverter maps
 * real-world points to pixels, and it is built from the layer's current size and the view
 * rectangle. The outline is redrawn when the points are set or the layer is resized. The view
 * rectangle must be set before anything is drawn, because the redraw returns early while there is
 * no converter.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Mapper.HelperCode;
using System.Windows.Controls;

namespace Mapper.Layers
{
    public class InspectionAreaLayer : Grid
    {
        CoordConverter _coordConverter;

        List<Point> _inspectionAreaCoordinatesReal;

        Path _path = new Path();
        StreamGeometry _geometry = new StreamGeometry();

        Rect _viewCoordinatesReal = Rect.Empty;
        public InspectionAreaLayer(string name)
        {
            Name = name;

            DoubleCollection dashes = new DoubleCollection(new double[] { 3, 3 });
            _path.Stroke = Brushes.Blue;
            _path.StrokeThickness = 1;
            _path.StrokeDashArray = dashes;
            _path.Data = _geometry;
            this.Children.Add(_path);

            this.SizeChanged += new SizeChangedEventHandler(InspectionAreaLayer_SizeChanged);
        }

        void InspectionAreaLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_coordConverter != null)
            {
                // Rebuilds the converter for the new size only once one already exists.
                _coordConverter = new CoordConverter(new Rect(0, 0, e.NewSize.Width, e.NewSize.Height), ViewCoordinatesReal);
            }
            UpdateInspectionArea();
        }

        public Rect ViewCoordinatesReal
        {
            get { return _viewCoordinatesReal; }
            set
            {
                if (_viewCoordinatesReal != value)
                {
                    _viewCoordinatesReal = value;
                    // Changing the view alone does not redraw; Update sets the points afterwards,
                    // and that triggers the redraw.
                    _coordConverter = new CoordConverter(new Rect(0, 0, ActualWidth, ActualHeight), ViewCoordinatesReal);
                }
            }
        }

        public List<Point> InspectionAreaCoordinatesReal
        {
            get { return _inspectionAreaCoordinatesReal; }
            set
            {
                _inspectionAreaCoordinatesReal = value;
                UpdateInspectionArea();
            }
        }

        
        /// <summary>
        /// The view is set first so that the converter exists when the point setter redraws.
        /// </summary>
        public void Update(Rect viewCoordinatesReal, List<Point> inspectionAreaCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            InspectionAreaCoordinatesReal = inspectionAreaCoordinatesReal;
        }

        private void UpdateInspectionArea()
        {
            if (_coordConverter == null) { return; }
            if (InspectionAreaCoordinatesReal == null || InspectionAreaCoordinatesReal.Count == 0)
            {
                // Null or empty points clear the outline.
                _geometry.Clear();
                return;
            }
            List<Point> pixelCoords = new List<Point>();

            foreach (Point pt in InspectionAreaCoordinatesReal)
            {
                pixelCoords.Add(_coordConverter.RealToPixel_Point(pt));
            }

            // Opening the StreamGeometry replaces its previous figures.
            using (StreamGeometryContext dc = _geometry.Open())
            {
                // The figure is unfilled and closed, so the last point joins back to the first.
                dc.BeginFigure(pixelCoords[0], false, true);

                dc.PolyLineTo(pixelCoords, true, true);
            }
            
            InvalidateVisual();
        }
    }
}
