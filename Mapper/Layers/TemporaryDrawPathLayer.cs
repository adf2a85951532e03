/*
 * An internal Grid layer that shows the path being drawn as a blue dashed, open polyline over a
 * map view in real coordinates. Setting the view rectangle builds the real-to-pixel converter.
 * Setting the point list converts each point to pixels and rewrites one StreamGeometry. Size
 * changes rebuild the converter and redraw. Several steps write trace lines to the console.
 */
namespace Mapper.Layers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Media.Animation;
    using System.Windows.Ink;
    using System.Windows.Documents;
    using HelperCode;

    internal class TemporaryDrawPathLayer : Grid
    {
        #region Private Fields              
        /// <summary>
        /// Null until ViewCoordinatesReal is first set; no drawing happens before then.
        /// </summary>
        private HelperCode.CoordConverter _coordConverter;
        private List<Point> _temporaryDrawPathCoordinatesReal;
        private Path _path = new Path();
        private StreamGeometry _geometry = new StreamGeometry();
        private Rect _viewCoordinatesReal = Rect.Empty;
        #endregion

        #region Constructors
        public TemporaryDrawPathLayer(string name)
        {
            this.Name = name;

            double[] array = new double[] { 3, 3 };
            DoubleCollection dashArray = new DoubleCollection(array);

            _path.Stroke = Brushes.Blue;
            _path.StrokeThickness = 1;
            _path.StrokeDashArray = dashArray;

            _path.Data = this._geometry;

            this.Children.Add(_path);
            this.SizeChanged += new SizeChangedEventHandler(TemporaryDrawPathLayer_SizeChanged);
        }
        #endregion

        #region Eventhandlers
        private void TemporaryDrawPathLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this._coordConverter != null)
            {
                this._coordConverter = new HelperCode.CoordConverter(new Rect(0, 0, this.ActualWidth, this.ActualHeight), this.ViewCoordinatesReal);
            }
            UpdateTemporaryDrawPath();
        }
        #endregion

        #region Public Properties      
        public Rect ViewCoordinatesReal
        {
            get { return this._viewCoordinatesReal; }
            set
            {
                if (this._viewCoordinatesReal != value)
                {
                    this._viewCoordinatesReal = value;                   
                    // Maps the current pixel size onto the new view. This setter does not redraw;
                    // setting the coordinates does.
                    this._coordConverter = new HelperCode.CoordConverter(new Rect(0, 0, this.ActualWidth, this.ActualHeight), this.ViewCoordinatesReal);
                }
            }
        }
        public List<Point> TemporaryDrawPathCoordinatesReal
        {
            get { return this._temporaryDrawPathCoordinatesReal; }
            set
            {
                // value must not be null, because its Count is read here before it is stored.
                Console.WriteLine("set TemporaryDrawPathCoordinatesReal " + value.Count);

                this._temporaryDrawPathCoordinatesReal = value;
                // Every assignment redraws, even with the same list, so a caller can add points to
                // the list and assign it again to refresh the path.
                UpdateTemporaryDrawPath();
            }
        }
        #endregion

        #region Public Methods
        public void Update(Rect viewCoordinatesReal, List<Point> temporaryDrawPathCoordinatesReal)
        {
            // The view is set first so the redraw triggered by the next line uses a matching
            // converter.
            this.ViewCoordinatesReal = viewCoordinatesReal;
            this.TemporaryDrawPathCoordinatesReal = temporaryDrawPathCoordinatesReal;

            Console.WriteLine("Update TemporaryDrawPathLayer " + TemporaryDrawPathCoordinatesReal.Count);
        }        
        #endregion

        #region Private Methods     
        private void UpdateTemporaryDrawPath()
        {
            // Before a view is known, the old geometry is left as it was.
            if (this._coordConverter == null) { return; }

            Console.WriteLine("Update UpdateTemporaryDrawPath " + TemporaryDrawPathCoordinatesReal.Count);

            List<Point> scaledCoords = new List<Point>();
            foreach (Point coord in this.TemporaryDrawPathCoordinatesReal)
            {
                scaledCoords.Add(_coordConverter.RealToPixel_Point(coord));
            }

            // Opening the geometry drops its old figure. An empty point list therefore leaves the
            // geometry empty, which clears the path from the screen.
            using (StreamGeometryContext sgc = this._geometry.Open())
            {
                if (scaledCoords.Count > 0)
                {
                    // Open (isClosed false) and unfilled, so the last point is not joined back to
                    // the first as the user draws.
                    sgc.BeginFigure(scaledCoords[0], false, false);
                    sgc.PolyLineTo(scaledCoords, true, true);
                    Point point1 = scaledCoords[0];
                    Console.WriteLine(point1.X + "," + scaledCoords[0].Y);
                }
            }

            this.InvalidateVisual();
            Console.WriteLine("UpdateTemporaryDrawPath ");
        }          
        #endregion                   
    }
}
