/*
 * A Grid layer that draws AB guidance lines, and optionally the two offset lines beside the main
 * line, over a map view given in real-world coordinates. A caller sets the view rectangle, which
 * builds the real-to-pixel converter. The caller then sets the AB parameters, whose setter
 * redraws. Each redraw asks AbLines for segments clipped to the area of interest and writes them
 * into one shared StreamGeometry. The offset lines are computed from the first two AB points,
 * clipped against the boundary polygon and written into a second geometry. Size changes rebuild
 * the converter and redraw.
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
    using System.Windows.Input;
    using System.Windows.Threading;
    using MapLib;
    using Mapper.HelperCode;
    using Shapes2DHelper;

    public class ABLinesLayer : Grid
    {
        #region Private Fields
        /// <summary>
        /// Stays null until ViewCoordinatesReal is first set, and UpdateABLines does nothing while
        /// it is null.
        /// </summary>
        private HelperCode.CoordConverter _coordConverter;
        /// <summary>
        /// Key holds the points that define the line; the offset math reads Key[0] and Key[1].
        /// Value is the spacing used for the offset lines.
        /// </summary>
        private KeyValuePair<Point[],double> _aBParameters;
        /// <summary>
        /// _path and _pathBack share _geometry, and _pathOffset and _pathOffsetBack share
        /// _geometryOffsets, so rewriting one geometry updates both of its paths.
        /// </summary>
        private Path _path = new Path();
        private Path _pathBack = new Path();
        private Path _pathOffset = new Path();
        private Path _pathOffsetBack = new Path();
        private StreamGeometry _geometry = new StreamGeometry();
        private StreamGeometry _geometryOffsets = new StreamGeometry();
        private string _layerName = string.Empty;
        private Rect _viewCoordinatesReal = Rect.Empty;
        private Rect _aOICoordinatesReal = Rect.Empty;
        /// <summary>
        /// Cached boundary polygon; an empty list means "rebuild from AOICoordinatesReal on next
        /// read".
        /// </summary>
        private List<Point> _boundaryCoordinatesReal = new List<Point>();
        private bool showABLineOffsets = false;
        #endregion

        #region Constructors
        public ABLinesLayer(string name)
        {  
            this.LayerName = name;          

            _path.Stroke = Brushes.Black;
            _path.StrokeThickness = 1;
            _path.Opacity = 0.7;
            _path.Data = this._geometry;

            _pathBack.Stroke = Brushes.White;
            _pathBack.Opacity = 0.2;
            _pathBack.StrokeThickness = 3;
            _pathBack.Data = this._geometry;

            // Dash of 1 unit on and 10 off, in multiples of the stroke thickness. Both offset
            // paths share this collection.
            double[] array = new double[] { 1, 10 };
            DoubleCollection dashArray = new DoubleCollection(array);

            this._pathOffset.Stroke = Brushes.Red;
            this._pathOffset.Opacity = 0.9;
            this._pathOffset.StrokeThickness = 1;           
            this._pathOffset.StrokeDashArray = dashArray;
            this._pathOffset.StrokeDashOffset = 0.0;
            this._pathOffset.Data = this._geometryOffsets;

            this._pathOffsetBack.Stroke = Brushes.White;
            this._pathOffsetBack.Opacity = 0.2;
            this._pathOffsetBack.StrokeThickness = 3;
            this._pathOffsetBack.StrokeDashArray = dashArray;
            this._pathOffsetBack.StrokeDashOffset = 0.0;
            this._pathOffsetBack.Data = this._geometryOffsets;
           
            // Later children render above earlier ones, so each thin line sits on top of a wider,
            // faint white copy of itself, which keeps it visible on dark imagery.
            this.Children.Add(this._pathOffsetBack);
            this.Children.Add(this._pathOffset);
            this.Children.Add(_pathBack);
            this.Children.Add(_path);

            this.SizeChanged += new SizeChangedEventHandler(ABLinesLayer_SizeChanged);
        }

        
        #endregion

        #region Properties
        public string LayerName
        {
            get { return this._layerName; }
            set { this._layerName = value; }
        }

        #endregion
        #region Eventhandlers
        private void ABLinesLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only rebuilds an existing converter. Before the first view rectangle arrives there
            // is nothing to scale to, and UpdateABLines will return early.
            if (this._coordConverter != null)
            {
                this._coordConverter = new HelperCode.CoordConverter(new Rect(0, 0, this.ActualWidth, this.ActualHeight), this.ViewCoordinatesReal);
            }
                       
            UpdateABLines();
            
        }
        #endregion

        #region Public Properties
        public bool ShowABLineOffsets
        {
            get { return this.showABLineOffsets; }
            set
            {
                // Takes effect at once, because UpdateABLines rebuilds the offset geometry and
                // only fills it when this is true.
                this.showABLineOffsets = value;
                UpdateABLines();
            }
        }
        public Rect ViewCoordinatesReal
        {
            get { return this._viewCoordinatesReal; }
            set
            {
                // The converter maps the current pixel size onto this rectangle. If ActualWidth
                // and ActualHeight are still zero, SizeChanged rebuilds it later. This setter does
                // not redraw; the Update methods do.
                if (this._viewCoordinatesReal != value)
                {
                    this._viewCoordinatesReal = value;                   
                    this._coordConverter = new HelperCode.CoordConverter(new Rect(0,0,this.ActualWidth,this.ActualHeight), this.ViewCoordinatesReal);
                }
            }
        }
        public Rect AOICoordinatesReal
        {
            get { return this._aOICoordinatesReal; }
            set
            {
                if (this._aOICoordinatesReal != value)
                {
                    this._aOICoordinatesReal = value;
                    // Drops the cached boundary so the getter rebuilds it from the new area of
                    // interest.
                    this._boundaryCoordinatesReal = new List<Point>();
                }
            }
        }
        public List<Point> BoundaryCoordinatesReal
        {
            get
            {
                // With an area of interest, its four corners (left-top, left-bottom, right-bottom,
                // right-top) are cached. Without one, the current view's corners are returned
                // fresh each time and are not cached, so they follow later view changes.
                if (this._boundaryCoordinatesReal.Count == 0)
                {
                    if (this.AOICoordinatesReal != Rect.Empty)
                    {
                        this._boundaryCoordinatesReal = new List<Point> { new Point(this.AOICoordinatesReal.X, this.AOICoordinatesReal.Y), new Point(this.AOICoordinatesReal.X, this.AOICoordinatesReal.Y + this.AOICoordinatesReal.Height), new Point(this.AOICoordinatesReal.X + this.AOICoordinatesReal.Width, this.AOICoordinatesReal.Y + this.AOICoordinatesReal.Height), new Point(this.AOICoordinatesReal.X + this.AOICoordinatesReal.Width, this.AOICoordinatesReal.Y) };
                    }
                    else

                    {
                        return new List<Point> { new Point(this.ViewCoordinatesReal.X, this.ViewCoordinatesReal.Y), new Point(this.ViewCoordinatesReal.X, this.ViewCoordinatesReal.Y + this.ViewCoordinatesReal.Height), new Point(this.ViewCoordinatesReal.X + this.ViewCoordinatesReal.Width, this.ViewCoordinatesReal.Y + this.ViewCoordinatesReal.Height), new Point(this.ViewCoordinatesReal.X + this.ViewCoordinatesReal.Width, this.ViewCoordinatesReal.Y) };
                    }
                }

                return this._boundaryCoordinatesReal;
            }
            set
            {
                // Reference comparison, so assigning the same list instance after editing it
                // changes nothing and does not redraw.
                if (this._boundaryCoordinatesReal != value)
                {
                    this._boundaryCoordinatesReal = value;
                }
            }
        }
        public KeyValuePair<Point[], double> ABParameters
        {
            get { return _aBParameters; }
            // Every assignment redraws, even if the value is equal. A default value has a null
            // Key, so it clears nothing and draws nothing.
            set {               
                this._aBParameters = value;
                UpdateABLines();
            }
        }

        #endregion

        #region Public Methods
        public void Update(Rect viewCoordinatesReal)
        {
            this.ViewCoordinatesReal = viewCoordinatesReal;
            UpdateABLines();            
        }
        /// <summary>
        /// The view is set first so the converter matches it before the ABParameters setter
        /// triggers the redraw.
        /// </summary>
        public void Update(Rect viewCoordinatesReal, KeyValuePair<Point[],double> aBParameters)
        {
            this.ViewCoordinatesReal = viewCoordinatesReal;
            this.ABParameters = aBParameters;           
        }
        #endregion

        #region Private Methods
        private void UpdateABLines()
        {

            // Returning here leaves whatever was drawn before in place.
            if (this._coordConverter == null || this.ABParameters.Key == null) { return; }

            List<List<Point>> lines = AbLines.GetAbLinesFromAbLinesDefinition(this.ABParameters, AOICoordinatesReal);

            // Opening a StreamGeometry replaces its previous figures, so each call redraws the
            // lines from scratch.
            using (StreamGeometryContext sgc = this._geometry.Open())
            {
                this._geometry.Clear();
                foreach (List<Point> coords in lines)
                {
                    List<Point> scaledCoords = new List<Point>();
                    // Only the first two points of each returned line are drawn, as an open,
                    // unfilled segment. Lines with fewer than two points are skipped.
                    if (coords.Count > 1)
                    {
                        foreach (Point coord in coords)
                        {
                            scaledCoords.Add(_coordConverter.RealToPixel_Point(coord));
                        }

                        sgc.BeginFigure(scaledCoords[0], false, true);
                        sgc.LineTo(scaledCoords[1], true, true);
                    }
                }
            }

            using (StreamGeometryContext sgcOffsets = this._geometryOffsets.Open())
            {
                this._geometryOffsets.Clear();
                if (this.ShowABLineOffsets)
                {
                    // The slope m and intercept n describe the line through Key[0] and Key[1] in
                    // real coordinates.
                    double m = (this.ABParameters.Key[1].Y - this.ABParameters.Key[0].Y) / (this.ABParameters.Key[1].X - this.ABParameters.Key[0].X);
                    double n = this.ABParameters.Key[0].Y - m * this.ABParameters.Key[0].X;
                    // Converts the perpendicular spacing d into a vertical spacing, d·sqrt(1+m²).
                    // Example: d = 10, m = 0.75 gives sqrt(100 × 1.5625) = 12.5.
                    double width = Math.Sqrt(this.ABParameters.Value * this.ABParameters.Value * (m * m + 1));
                    // Despite their names, these four values are y coordinates at the view's left
                    // and right x. Shifting by +width/2 and −width/2 places one line on each side
                    // of the AB line, each half the spacing away. Example: a vertical shift of
                    // ±6.25 with m = 0.75 is a perpendicular distance of 5.
                    double xIntersectionHalfWidthA = m * this.ViewCoordinatesReal.X + n + width/2;
                    double xIntersectionHalfWidthB = m * (this.ViewCoordinatesReal.X + this.ViewCoordinatesReal.Width) + n + width/2;
                    double xIntersectionFullWidthA = xIntersectionHalfWidthA - width;
                    double xIntersectionFullWidthB = xIntersectionHalfWidthB - width;
                    List<Point> scaledCoords;
                    // The offset line runs across the full view width and is clipped to the
                    // boundary polygon. It is drawn only when exactly two crossing points come
                    // back, so a line that misses the polygon or crosses it more than twice is not
                    // drawn.
                    scaledCoords = PolygonMath.PointsWhereLineIntersectsPolygon(new Point(this.ViewCoordinatesReal.X, xIntersectionHalfWidthA), new Point(this.ViewCoordinatesReal.X+this.ViewCoordinatesReal.Width, xIntersectionHalfWidthB), this.BoundaryCoordinatesReal);
                    if (scaledCoords.Count == 2)
                    {
                        sgcOffsets.BeginFigure(_coordConverter.RealToPixel_Point(scaledCoords[0]), false, true);
                        sgcOffsets.LineTo(_coordConverter.RealToPixel_Point(scaledCoords[1]), true, true);
                    }
                    scaledCoords = PolygonMath.PointsWhereLineIntersectsPolygon(new Point(this.ViewCoordinatesReal.X, xIntersectionFullWidthA), new Point(this.ViewCoordinatesReal.X+this.ViewCoordinatesReal.Width, xIntersectionFullWidthB), this.BoundaryCoordinatesReal);
                    if (scaledCoords.Count == 2)
                    {
                        sgcOffsets.BeginFigure(_coordConverter.RealToPixel_Point(scaledCoords[0]), false, true);
                        sgcOffsets.LineTo(_coordConverter.RealToPixel_Point(scaledCoords[1]), true, true);
                    }
                }
            }
            // Asks WPF to render the layer again so the rewritten geometries appear.
            this.InvalidateVisual();
        }
        #endregion

    }
}
