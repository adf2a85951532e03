/*
 * Draws one or more polylines in a single colour on a WPF Grid. Each inner list of real-world
 * points becomes one open figure in a StreamGeometry. A CoordConverter, rebuilt whenever the view
 * rectangle changes, maps those points to pixels. The geometry is frozen after every redraw, so
 * the next redraw creates a fresh geometry and hands it to the Path. Nothing is drawn until a view
 * rectangle has been set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Mapper.HelperCode;
using System.Windows.Controls;
using MapLib;

namespace Mapper.Layers
{
    public class VectorLayer : Grid
    {
        CoordConverter _coordConverter;
        
        List<List<Point>> _drawPathCoordinatesReal;

        Path _path = new Path();
        StreamGeometry _geometry = new StreamGeometry();

        Color _pathColor = Colors.Black;
        Rect _viewCoordinatesReal = Rect.Empty;
        public VectorLayer(string name)
        {
            LayerName = name;

            _path.Stroke = new SolidColorBrush(_pathColor);
            _path.StrokeThickness = 1;
            _path.Data = _geometry;
            this.Children.Add(_path);

            this.SizeChanged += new SizeChangedEventHandler(VectorLayer_SizeChanged);

        }

        void VectorLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Rebuilds the converter for the new size only when one already exists, then redraws.
            if (_coordConverter != null)
                _coordConverter = new CoordConverter(new Rect(0, 0, e.NewSize.Width, e.NewSize.Height), ViewCoordinatesReal);
            UpdateDrawPathLocation();
        }


        /// <summary>
        /// Bounding box of every point in every path, or Rect.Empty when there are no paths. For
        /// example, points (1,2) and (4,6) give a rect at (1,2) with width 3 and height 4.
        /// </summary>
        public Rect Envelope
        {
            get
            {
                if ((DrawPathCoordinatesReal != null) && (DrawPathCoordinatesReal.Count > 0))
                {
                    double minX = Double.MaxValue;
                    double minY = Double.MaxValue;
                    double maxX = Double.MinValue;
                    double maxY = Double.MinValue;

                    foreach (List<Point> lpt in DrawPathCoordinatesReal)
                    {
                        foreach (Point pt in lpt)
                        {
                            minX = Math.Min(minX, pt.X);
                            minY = Math.Min(minY, pt.Y);

                            maxX = Math.Max(maxX, pt.X);
                            maxY = Math.Max(maxY, pt.Y);
                        }
                    }

                    return new Rect(minX, minY, maxX - minX, maxY - minY);
                }
                return Rect.Empty;
            }
        }

        public string LayerName
        { get; set; }

        public Rect ViewCoordinatesReal
        {
            get { return _viewCoordinatesReal; }
            set
            {
                if (_viewCoordinatesReal != value)
                {
                    _viewCoordinatesReal = value;
                    // Uses the current ActualWidth and ActualHeight; changing the view does not
                    // redraw by itself.
                    _coordConverter = new CoordConverter(new Rect(0, 0, ActualWidth, ActualHeight), ViewCoordinatesReal);
                }
            }
        }

        public List<List<Point>> DrawPathCoordinatesReal
        {
            get { return _drawPathCoordinatesReal; }
            set
            {
                // The lists are compared by reference, so assigning the same list again after
                // changing its contents does not redraw.
                if (_drawPathCoordinatesReal != value)
                {
                    _drawPathCoordinatesReal = value;
                    UpdateDrawPathLocation();
                }
            }
        }

        public Color PathColor
        {
            get { return _pathColor; }
            set
            {
                _pathColor = value;
                _path.Stroke = new SolidColorBrush(_pathColor);
                // Freezing makes the brush read-only, so a later colour change creates a new
                // brush.
                _path.Stroke.Freeze();
            }
        }
        public void Add(Rect viewCoordinatesReal, List<Point> drawPathCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            if (DrawPathCoordinatesReal == null || DrawPathCoordinatesReal.Count == 0)
            {
                // The first path starts a new outer list. Later paths are appended to the existing
                // list, which the setter cannot detect, so this branch redraws explicitly.
                DrawPathCoordinatesReal = new List<List<Point>> { drawPathCoordinatesReal };
            }
            else
            {
                DrawPathCoordinatesReal.Add(drawPathCoordinatesReal);
                UpdateDrawPathLocation();
            }
        }

        public void Update(Rect viewCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            UpdateDrawPathLocation();
        }

        public void Update(Rect viewCoordinatesReal, List<List<Point>> drawPathCoordinatesReal, Color color)
        {
            PathColor = color;
            ViewCoordinatesReal = viewCoordinatesReal;
            DrawPathCoordinatesReal = drawPathCoordinatesReal;
            // Redraws explicitly because the setter skips the redraw when the same list is passed
            // again.
            UpdateDrawPathLocation();
        }

        private void UpdateDrawPathLocation()
        {
            if (_coordConverter == null)
                return;

            if (DrawPathCoordinatesReal == null)
                return;

            // A frozen geometry cannot be reopened, so a new one replaces it on the Path.
            if(_geometry.IsFrozen)
            {
                _geometry = new StreamGeometry();
                _path.Data = _geometry;
            }
 
            using (StreamGeometryContext dc = _geometry.Open())
            {
                foreach (List<Point> listpt in DrawPathCoordinatesReal)
                {
                    List<Point> pixelCoords = new List<Point>();

                    foreach (Point pt in listpt)
                    {
                        pixelCoords.Add(_coordConverter.RealToPixel_Point(pt));
                    }

                    // Each inner list must hold at least one point, because its first point starts
                    // the figure. Figures are unfilled and left open.
                    dc.BeginFigure(pixelCoords[0], false, false);

                    dc.PolyLineTo(pixelCoords, true, true);
                }
            }
            // Freezing makes the finished geometry read-only, which is why the check above
            // replaces it on the next redraw.
            _geometry.Freeze();
            
            InvalidateVisual();
        }


    }

}
