/*
 * Draws one or more polylines given in real-world coordinates as an animated dashed outline over
 * the map. Each path is converted to pixels through a CoordConverter built from the view's real
 * rectangle and this layer's size. All paths are written into one StreamGeometry that a white
 * solid path underneath and a black dashed path on top both display. A timer shifts the dash
 * offset so the dashes appear to march. Nothing is drawn until ViewCoordinatesReal has created a
 * converter, and each Add or Update call ends in a rebuild of the geometry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Mapper.HelperCode;

namespace Mapper.Layers
{
    public class DrawPathLayer : Grid
    {
        private CoordConverter _coordConverter;
        private Path _path = new Path();
        private Path _pathBack = new Path();
        private DispatcherTimer _timer;
        private StreamGeometry _geometry = new StreamGeometry();
        private Rect _viewCoordinatesReal = Rect.Empty;
        private List<List<Point>> _drawPathCoordinatesReal;

        public DrawPathLayer(String name)
        {
            this.Name = name;

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            // Every 500 ms the offset flips between 0 and 4, one full dash length, so dashes and
            // gaps swap places.
            _timer.Tick += (s, a) => { _path.StrokeDashOffset = _path.StrokeDashOffset == 4 ? 0 : 4; };

            // Dash and gap lengths are multiples of the stroke thickness; at thickness 1 this
            // gives 4-pixel dashes and 4-pixel gaps.
            double[] array = { 4, 4 };
            DoubleCollection collection = new DoubleCollection(array);

            //black dotted line
            _path.Stroke = Brushes.Black;
            _path.StrokeThickness = 1;
            // black line dash pattern
            _path.StrokeDashArray = collection;
            _path.StrokeDashOffset = 4;
            //magic line create geometry      
            _path.Data = _geometry;

            // The white path shares the same geometry and is added first, so it sits beneath the
            // black dashes and shows through their gaps.
            _pathBack.Stroke = Brushes.White;
            _pathBack.StrokeThickness = 1;
            _pathBack.Data = _geometry;

            this.Children.Add(_pathBack);
            this.Children.Add(_path);           

            SizeChanged += DrawPathLayer_SizeChanged;
        }

        void DrawPathLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The converter is only rebuilt once ViewCoordinatesReal has created one, and it uses
            // the new size from the event arguments.
            if (_coordConverter != null)
                _coordConverter = new CoordConverter(new Rect(0, 0, e.NewSize.Width, e.NewSize.Height), ViewCoordinatesReal);
            UpdateDrawPathLocation();
        }

        public Rect ViewCoordinatesReal
        {
            get { return _viewCoordinatesReal; }
            set 
            {
                if (_viewCoordinatesReal != value)
                {
                    _viewCoordinatesReal = value;     
                    // ActualWidth and ActualHeight are zero before the first layout; the
                    // SizeChanged handler later replaces this converter with the real size.
                    _coordConverter = new CoordConverter(new Rect(0, 0, ActualWidth, ActualHeight), ViewCoordinatesReal); 
                }
            }
        }
        public List<List<Point>> DrawPathCoordinatesReal
        {
            get { return _drawPathCoordinatesReal; }
            set 
            {
                // This is a reference comparison: assigning the same list again does nothing, so
                // changes made inside the list need an explicit redraw.
                if (_drawPathCoordinatesReal != value)
                {
                    _drawPathCoordinatesReal = value;
                    // The dash animation begins when a new path list is first assigned.
                    _timer.Start();
                    UpdateDrawPathLocation();
                }
               
            }
        }

        public void Add(Rect viewCoordinatesReal, List<Point> drawPathCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            // An empty or missing list is replaced through the setter, which starts the timer and
            // redraws. Otherwise the path is appended to the existing list, whose reference is
            // unchanged, so the setter would not fire and the redraw is called directly.
            if (DrawPathCoordinatesReal == null || DrawPathCoordinatesReal.Count == 0)
            {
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
        public void Update(Rect viewCoordinatesReal, List<List<Point>> drawPathCoordinatesReal)
        {
            ViewCoordinatesReal = viewCoordinatesReal;

            //How the heck is this getting messed up?
            List<List<Point>> backupDPC = new List<List<Point>>(drawPathCoordinatesReal.Count);
            foreach (List<Point> i in drawPathCoordinatesReal)
            {
                if (backupDPC.Count > 0)
                    System.Console.WriteLine("wtf");
                backupDPC.Add(i);
            }

            // A fresh outer list always differs by reference, so the setter restarts the timer and
            // redraws even when the caller passes the list already held; the inner point lists are
            // shared, not copied.
            DrawPathCoordinatesReal = backupDPC;            
        }

        private void UpdateDrawPathLocation()
        {
            if (_coordConverter == null || DrawPathCoordinatesReal == null)
                return;

            // Opening the StreamGeometry discards its previous contents, so each call rebuilds
            // every path from scratch, and both Path elements show the result.
            using (StreamGeometryContext ctx = _geometry.Open())
            {
                foreach (List<Point> drawPath in DrawPathCoordinatesReal)
                {
                    // Empty paths are skipped because a figure needs a start point.
                    if (drawPath.Count > 0)
                    {
                        List<Point> drawPathPixel = new List<Point>();
                        foreach (Point p in drawPath){
                            drawPathPixel.Add(_coordConverter.RealToPixel_Point(p));
                        }        
                        // Each path becomes its own open, unfilled figure starting at its first
                        // pixel point, so separate paths are not joined to each other.
                        ctx.BeginFigure(drawPathPixel[0], false, false);
                        ctx.PolyLineTo(drawPathPixel, true, true);
                    }
                }
            }           
            this.InvalidateVisual();
            
        }
        
    }
}
