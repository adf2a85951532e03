/*
 * A Grid layer that outlines one or more selection polygons with a "marching ants" border over a
 * map view in real coordinates. Setting the view rectangle builds the real-to-pixel converter.
 * Assigning or adding selection rings starts a timer and redraws every ring into one shared
 * StreamGeometry. A white solid path sits under a black dashed path, and each timer tick shifts
 * the dash, so the black and white segments appear to crawl.
 */
namespace Mapper.Layers
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Media.Animation;
    using System.Windows.Ink;
    using System.Windows.Documents;
    using System.Windows.Threading;
    using MapLib;
    using Mapper.HelperCode;

    public class SelectionLayer : Grid
    {
        #region Private Fields
        private HelperCode.CoordConverter _coordConverter;
        /// <summary>
        /// Ticks every 500 ms; each tick shifts the dash by one dash length.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Each inner list is one ring of real-world points; null or empty means no selection.
        /// </summary>
        private List<List<Point>> _selectionCoordinatesReal;      
        private Path _path = new Path();
        private Path _pathBack = new Path();
        private StreamGeometry _geometry = new StreamGeometry();
        private Rect _viewCoordinatesReal = Rect.Empty;
        #endregion

        #region Constructors
        public SelectionLayer(string name)
        {
            this.Name = name;


            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += (s, a) => 
            {
                // With a 4-on/4-off dash, toggling the offset between 0 and 4 swaps which half of
                // each 8-unit period is black, so the white underneath shows where black just was.
                _path.StrokeDashOffset = _path.StrokeDashOffset == 4 ? 0 : 4;
            };

            double[] array = new double[] { 4, 4 };
            DoubleCollection dashArray = new DoubleCollection(array);

            _path.Stroke = Brushes.Black;
            _path.StrokeThickness = 1;
            _path.StrokeDashArray = dashArray;
            _path.StrokeDashOffset = 4;

            _path.Data = this._geometry;

            _pathBack.Stroke = Brushes.White;
            _pathBack.StrokeThickness = 1;
            _pathBack.Data = this._geometry;

            this.Children.Add(_pathBack);
            this.Children.Add(_path);
            this.SizeChanged += new SizeChangedEventHandler(SelectionLayer_SizeChanged);
        }
        #endregion

        private void SelectionLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this._coordConverter != null)
            {
                // Only an existing converter is rebuilt; before any view is set,
                // UpdateSelectionLocation returns early.
                this._coordConverter = new HelperCode.CoordConverter(new Rect(0, 0, this.ActualWidth, this.ActualHeight), this.ViewCoordinatesReal);
            }
            UpdateSelectionLocation();
        }

        #region Public Properties
        public bool SelectionExists
        {
            get { return this.SelectionCoordinatesReal != null && this.SelectionCoordinatesReal.Count > 0; }
        }
        public Rect ViewCoordinatesReal
        {
            get { return this._viewCoordinatesReal; }
            set
            {
                if (this._viewCoordinatesReal != value)
                {
                    this._viewCoordinatesReal = value;                   
                    // Maps the current pixel size onto the new view rectangle. This setter does
                    // not redraw; the Update methods and the selection setter do.
                    this._coordConverter = new HelperCode.CoordConverter(new Rect(0, 0, this.ActualWidth, this.ActualHeight), this.ViewCoordinatesReal);
                }
            }
        }
        public List<List<Point>> SelectionCoordinatesReal
        {
            get { return this._selectionCoordinatesReal; }
            set
            {
                // Reference comparison: assigning the same list again does nothing, so after
                // editing the list in place, call Update to redraw.
                if (this._selectionCoordinatesReal != value)
                {
                    this._selectionCoordinatesReal = value;
                    _timer.Start();
                    UpdateSelectionLocation();
                }
            }
        }
        public void Add(Rect viewCoordinatesReal, List<Point> selectionCoordinatesReal)
        {
            this.ViewCoordinatesReal = viewCoordinatesReal;
            // The first ring goes through the setter, which starts the timer and redraws. Later
            // rings are appended to the existing list in place, which the setter would not notice,
            // so the redraw is called explicitly.
            if (this.SelectionCoordinatesReal == null || this.SelectionCoordinatesReal.Count == 0)
            {
                this.SelectionCoordinatesReal = new List<List<Point>> { selectionCoordinatesReal };
                return;
            }

            this.SelectionCoordinatesReal.Add(selectionCoordinatesReal);


            UpdateSelectionLocation();
        }
        #endregion

        #region Public Methods
        public void Update(Rect viewCoordinatesReal)
        {
            this.ViewCoordinatesReal = viewCoordinatesReal;
            UpdateSelectionLocation();
           
        }
        public void Update(Rect viewCoordinatesReal, List<List<Point>> selectionCoordinatesReal)
        {
            // The view is set first so the selection setter draws with a converter that matches
            // it.
            this.ViewCoordinatesReal = viewCoordinatesReal;
            this.SelectionCoordinatesReal = selectionCoordinatesReal;
            
        }
        #endregion

        #region Private Methods
        private void UpdateSelectionLocation()
        {
            if (this._coordConverter == null || this.SelectionCoordinatesReal == null) { return; }

            // Opening the geometry replaces its previous figures, so every ring is redrawn each
            // time.
            using (StreamGeometryContext sgc = this._geometry.Open())
            {
                foreach (List<Point> coords in this.SelectionCoordinatesReal)
                {
                    List<Point> scaledCoords = new List<Point>();
                    foreach (Point coord in coords)
                    {
                        scaledCoords.Add(_coordConverter.RealToPixel_Point(coord));
                    }

                    // Each ring is an unfilled, closed figure; it needs at least one point because
                    // the first is read directly. PolyLineTo includes that first point again, so
                    // the figure starts with a zero-length segment.
                    sgc.BeginFigure(scaledCoords[0], false, true);
                    sgc.PolyLineTo(scaledCoords, true, true);
                }
            }

            this.InvalidateVisual();
        }       
        #endregion               
    }   
}
