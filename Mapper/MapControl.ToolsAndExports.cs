/*
 * Handles the map control's interactive tools and its exports. The magic wand, ruler and
 * path-drawing mouse handlers build a list of real-coordinate points across clicks, preview it on
 * every mouse move, and commit or discard it on a double click or a non-left click. Each
 * multi-click tool pairs its point list with a flag that makes the first left press after a
 * completed double click be ignored. The other members expose cursor, view-rectangle, layer-name,
 * UTM-zone and label properties, and take a bitmap snapshot of the view grid. That snapshot can be
 * written out as a KMZ, either saved or opened through the shell, or as an image with a world
 * file, resampled onto a latitude/longitude grid when asked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using CommonLib.HelperCode;
using CommonWindows;
using KmzLib;
using Mapper.HelperCode;
using MapLib;
using Mapper.Layers;
using Microsoft.Win32;

namespace Mapper
{
    public partial class MapControl : UserControl, INotifyPropertyChanged
    {
        #region magic wand select (InspectArea)
        /// <summary>
        /// do some magic wand selecting
        /// </summary>
        /// <param name="currPointD">click point, real coordinates</param>
        /// <param name="currPoint">point of click, on the viewer (in viewer coordinates)</param>
        /// <param name="e">mouse event to get the forked click state from</param>
        private void InspectAreaMagicWand_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
        {
            // Only a left press starts a wand selection; any other button clears the current
            // selection layer instead.
            if (e.ChangedButton == MouseButton.Left)
            {
                // The event is raised only when something has subscribed, so with no handler a
                // left click does nothing here.
                if (MagicWandInitialPointSelectedEvent != null)
                {
                    // The real-coordinate click point goes out with the modifier keys held at this
                    // moment, so the handler can tell plain clicks from modified ones.
                    var ep = new OnPointPickedEventArgs
                    {
                        location_Real = currPointD,
                        ModifierKeysKeyDown = Keyboard.Modifiers
                    };

                    MagicWandInitialPointSelectedEvent(this, ep);
                }
            }
            else
            {
                // remove selection
                DeleteSelectionLayer();
            }
        }
        #endregion magic wand select (InspectArea)

        #region Ruler
        /// <summary>
        /// Builds a ruler polyline one left click at a time in _rulerAreaBoundary; a non-left click
        /// discards it together with its measurement layer.
        /// </summary>
        private void Ruler_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // The first left press after a double click has finished a ruler line is swallowed
                // and clears the flag, so that press does not open a new line.
                if (_rulerAreaJustMadeSoDontStartAnotherOnDoubleClick)
                {
                    _rulerAreaJustMadeSoDontStartAnotherOnDoubleClick = false;
                    return;
                }

                // either add to or start the path depending on whether we're currently tracking a path
                if ((_rulerAreaBoundary == null) || (_rulerAreaBoundary.Count == 0))
                {
                    // With no line in progress (null or empty list), the click becomes the first
                    // vertex and nothing is drawn until a second vertex is placed or the mouse
                    // moves.
                    _rulerAreaBoundary = new List<Point> { currPointD };
                }
                else if (((currPointD.X - _rulerAreaBoundary[_rulerAreaBoundary.Count - 1].X) * (currPointD.X - _rulerAreaBoundary[_rulerAreaBoundary.Count - 1].X) +
                    (currPointD.Y - _rulerAreaBoundary[_rulerAreaBoundary.Count - 1].Y) * (currPointD.Y - _rulerAreaBoundary[_rulerAreaBoundary.Count - 1].Y)) > 4)
                {
                    // The else-if compares the squared distance from the last vertex with 4, so a
                    // click is added only if it lies more than 2 real units away. For example,
                    // with the last vertex at (0,0), a click at (1,1) gives 2 and is ignored,
                    // while a click at (3,0) gives 9 and is added.
                    _rulerAreaBoundary.Add(currPointD);
                    // The measurement layer gets a new list, so later additions to the working
                    // list do not reach it.
                    SetMeasurementLayer(new List<Point>(_rulerAreaBoundary));
                }

            }
            else
            {
                // remove path
                DeleteMeasurementLayer();
                // Null marks "no line in progress" for the move and double-click handlers.
                _rulerAreaBoundary = null;
            }
        }
        /// <summary>
        /// Previews the line in progress with the cursor as a provisional last vertex; nothing
        /// happens before the first vertex is placed.
        /// </summary>
        private void Ruler_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
        {
            // if we currently have a path => display it as we move
            if ((_rulerAreaBoundary != null) && (_rulerAreaBoundary.Count > 0))
            {
                // The preview works on a copy, so the cursor point never becomes a stored vertex;
                // only clicks add vertices.
                List<Point> tempBoundary = new List<Point>(_rulerAreaBoundary);
                tempBoundary.Add(currPointD);

                // a little extra to get to the measurement mode
                SetMeasurementLayer(new List<Point>(tempBoundary));

                // Called only while a line is being tracked, with the real-coordinate cursor
                // position.
                ScrollEdgeAwayFromCoordinate(currPointD);
            }
        }
        /// <summary>
        /// Ruler vertices are placed on press, so release has no work to do.
        /// </summary>
        private void Ruler_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Finishes the ruler line on a left double click if it has at least two vertices, leaving
        /// the measurement layer showing the clicked vertices without the cursor preview point.
        /// </summary>
        private void Ruler_DoubleClick(Point currPointD, Point currPoint, MouseButtonEventArgs e)
        {
            if (_rulerAreaBoundary != null)
            {
                if (_rulerAreaBoundary.Count > 1)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        // Set so that Ruler_MouseDown skips the next left press rather than
                        // starting a new line from it.
                        _rulerAreaJustMadeSoDontStartAnotherOnDoubleClick = true;
                        SetMeasurementLayer(new List<Point>(_rulerAreaBoundary));
                    }
                }

                // The line is dropped whether or not it was committed, so a double click with a
                // single vertex, or without the left button held, simply cancels it.
                _rulerAreaBoundary = null;
            }
        }
        #endregion Ruler

        #region path drawing
        /// <summary>
        /// Builds the draw path in _drawPath from left clicks. It snaps to a raster layer when
        /// _rasterToSnapTo names one that exists. Any other button clears both the preview and the
        /// committed draw-path layers.
        /// </summary>
        private void DrawPath_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // As with the ruler, the first left press after a double click has closed a path
                // is swallowed so it does not start another path.
                if (_pathJustMadeSoDontStartAnotherOnDoubleClick)
                {
                    _pathJustMadeSoDontStartAnotherOnDoubleClick = false;
                    return;
                }

                // Minimum spacing between successive vertices, in real units: 2 by default, or one
                // raster pixel when snapping.
                double minDist = 2;
                if ((_rasterToSnapTo.Length > 0) && (RasterLayerExists(_rasterToSnapTo)))
                {
                    // Snapping replaces the click with a raster-aligned point before any distance
                    // test, so spacing is measured between snapped points.
                    currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
                    minDist = GetLayerRaster(_rasterToSnapTo).PixelSize;
                }

                // either add to or start the path depending on whether we're currently tracking a path
                if ((_drawPath == null) || (_drawPath.Count == 0))
                {
                    // An empty or missing path starts over with this point as its only vertex;
                    // nothing is previewed until the next click or mouse move.
                    _drawPath = new List<Point> { currPointD };
                }
                else if (((currPointD.X - _drawPath[_drawPath.Count - 1].X) * (currPointD.X - _drawPath[_drawPath.Count - 1].X) +
                    (currPointD.Y - _drawPath[_drawPath.Count - 1].Y) * (currPointD.Y - _drawPath[_drawPath.Count - 1].Y)) > (minDist * minDist))
                {
                    // Reached only when the squared distance to the last vertex exceeds minDist
                    // squared. For example, with a pixel size of 5, a point must be more than 5
                    // units away (squared distance over 25). When snapping, the segment from the
                    // last vertex to the new point is filled with the points that
                    // SnapPathBetweenPoints returns.
                    if ((_rasterToSnapTo.Length > 0) && (RasterLayerExists(_rasterToSnapTo)))
                    {
                        List<Point> pointsInBetween = SnapPathBetweenPoints(_drawPath[_drawPath.Count - 1], currPointD, _rasterToSnapTo);
                        _drawPath.AddRange(pointsInBetween);

                        // The preview is a copy with a snapped return leg from the new point back
                        // to the first vertex, so it shows the closed outline while _drawPath
                        // itself stays open.
                        List<Point> tPath = new List<Point>(_drawPath);
                        pointsInBetween = SnapPathBetweenPoints(currPointD, tPath[0], _rasterToSnapTo);
                        tPath.AddRange(pointsInBetween);
                        SetTemporaryDrawPath(tPath);
                    }
                    else
                    {
                        // Without snapping, the click is appended as is and the open path is
                        // previewed.
                        _drawPath.Add(currPointD);
                        SetTemporaryDrawPath(_drawPath);
                    }
                }
            }
            else
            {
                // Both the in-progress preview and the already committed draw-path layer are
                // removed, and the path is reset.
                DeleteTemporaryDrawPathLayer();
                DeleteDrawPathLayer();
                _drawPath = null;
            }
        }
        /// <summary>
        /// Previews the path with the cursor as a provisional end point, using the same snapping
        /// and closing leg as a click, so the preview matches what a click would add.
        /// </summary>
        private void DrawPath_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
        {
            // if we currently have a path => display it as we move
            if ((_drawPath != null) && (_drawPath.Count > 0))
            {
                // A copy, so the cursor point and the closing leg never enter the stored path.
                List<Point> tempDrawPath = new List<Point>(_drawPath);

                if ((_rasterToSnapTo.Length > 0) && (RasterLayerExists(_rasterToSnapTo)))
                {
                    currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
                    List<Point> pointsInBetween = SnapPathBetweenPoints(tempDrawPath[tempDrawPath.Count - 1], currPointD, _rasterToSnapTo);
                    tempDrawPath.AddRange(pointsInBetween);

                    pointsInBetween = SnapPathBetweenPoints(currPointD, tempDrawPath[0], _rasterToSnapTo);
                    tempDrawPath.AddRange(pointsInBetween);
                }
                else
                {
                    tempDrawPath.Add(currPointD);
                }
                SetTemporaryDrawPath(tempDrawPath);

                ScrollEdgeAwayFromCoordinate(currPointD);
            }
        }
        private void DrawPath_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// this works now for closing the polygon
        /// </summary>
        /// <param name="currPointD">point we are at</param>
        /// <param name="currPoint">ditto</param>
        /// <param name="e">mouse arg from wpf framework</param>
        /// <param name="inside">is the mouse inside the picture already?</param>
        private void DrawPath_DoubleClick(Point currPointD, Point currPoint, MouseButtonEventArgs e, bool inside)
        {
            // Nothing happens unless multiple draw paths are allowed and a path is in progress. On
            // a left double click with at least two vertices, the path is closed and added to the
            // draw-path layer. Under this check the preview is always removed and the path reset,
            // even when nothing was committed.
            if (_allowMultiDrawPaths && (_drawPath != null))
            {
                if (_drawPath.Count > 1)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        // Set so that DrawPath_MouseDown skips the next left press rather than
                        // starting a new path from it.
                        _pathJustMadeSoDontStartAnotherOnDoubleClick = true;
                        if ((_rasterToSnapTo.Length > 0) && (RasterLayerExists(_rasterToSnapTo)))
                        {
                            // Only when snapping is a closing leg from the last vertex back to the
                            // first appended; otherwise the list goes to the layer exactly as
                            // clicked.
                            List<Point> pointsInBetween = SnapPathBetweenPoints(_drawPath[_drawPath.Count - 1], _drawPath[0], _rasterToSnapTo);
                            _drawPath.AddRange(pointsInBetween);
                        }
                        AddToDrawPathLayer(_drawPath);
                        RefreshView();
                    }
                }

                DeleteTemporaryDrawPathLayer();
                _drawPath = null;
            }
        }
        #endregion path drawing

        #region types of mouse cursors

        /// <summary>
        /// Stores the tool mode and sets the control's Cursor to match it. Simple modes use
        /// built-in WPF cursors; the others use the Cursor of a TextBlock stored under a key in
        /// this control's Resources. Each such key must exist and hold a TextBlock, or the setter
        /// throws. A value with no case changes the stored mode but leaves the current cursor as it
        /// was.
        /// </summary>
        public MappingCursorType TypeOfCursor {
            get { return typeOfCursor; }
            set {
                typeOfCursor = value;
                switch (typeOfCursor)
                {
                    case MappingCursorType.Default :
                        Cursor = Cursors.Arrow;
                        break;
                    case MappingCursorType.DrawBoundary :
                        Cursor = Cursors.Cross;
                        break;
                    case MappingCursorType.Magnifier :
                    // Zoom in and zoom out share one cursor.
                    case MappingCursorType.MagnifierMinus :
                        Cursor = ((TextBlock)Resources["CursorMagnify"]).Cursor;
                        break;
                    case MappingCursorType.Pan :
                        Cursor = ((TextBlock)Resources["CursorPan"]).Cursor;
                        break;
                    case MappingCursorType.DragObject :
                        Cursor = ((TextBlock)Resources["DragObject"]).Cursor;
                        break;
                    case MappingCursorType.InspectPoint :
                        Cursor = Cursors.Cross;
                        break;
                    case MappingCursorType.InspectPass :
                        Cursor = Cursors.Cross;
                        break;
                    case MappingCursorType.InspectHeading :
                        Cursor = Cursors.Cross;
                        break;
                    case MappingCursorType.InspectBox:
                        Cursor = ((TextBlock)Resources["CursorDragBox"]).Cursor;
                        break;
                    case MappingCursorType.InspectBoxPlus :
                        Cursor = ((TextBlock)Resources["CursorDragBoxPlus"]).Cursor;
                        break;
                    case MappingCursorType.InspectBoxMinus :
                        Cursor = ((TextBlock)Resources["CursorDragBoxMinus"]).Cursor;
                        break;
                    case MappingCursorType.InspectCircle :
                        Cursor = ((TextBlock)Resources["CursorDragCircle"]).Cursor;
                        break;
                    case MappingCursorType.InspectCirclePlus :
                        Cursor = ((TextBlock)Resources["CursorDragCirclePlus"]).Cursor;
                        break;
                    case MappingCursorType.InspectCircleMinus :
                        Cursor = ((TextBlock)Resources["CursorDragCircleMinus"]).Cursor;
                        break;
                    case MappingCursorType.DrawPath:
                        Cursor = ((TextBlock)Resources["CursorDrawPathPt2Pt"]).Cursor;
                        break;
                    case MappingCursorType.DrawPathFreehand:
                        Cursor = ((TextBlock)Resources["CursorDrawPathFreehand"]).Cursor;
                        break;
                    case MappingCursorType.InspectArea :
                        Cursor = ((TextBlock)Resources["CursorDragPt2Pt"]).Cursor;
                        break;
                    case MappingCursorType.InspectAreaPlus:
                        Cursor = ((TextBlock)Resources["CursorDragPt2PtPlus"]).Cursor;
                        break;
                    case MappingCursorType.InspectAreaMinus:
                        Cursor = ((TextBlock)Resources["CursorDragPt2PtMinus"]).Cursor;
                        break;
                    case MappingCursorType.InspectAreaOutside :
                        // Uses the same resource as InspectArea, so both modes look alike.
                        Cursor = ((TextBlock)Resources["CursorDragPt2Pt"]).Cursor;
                        break;
                    case MappingCursorType.InspectAreaFreehand:
                        Cursor = ((TextBlock)Resources["CursorDragFreehand"]).Cursor;
                        break;
                    case MappingCursorType.InspectAreaFreehandPlus:
                        Cursor = ((TextBlock)Resources["CursorDragFreehandPlus"]).Cursor;
                        break;
                    case MappingCursorType.InspectAreaFreehandMinus:
                        Cursor = ((TextBlock)Resources["CursorDragFreehandMinus"]).Cursor;
                        break;
                    case MappingCursorType.InspectAreaMagicWand :
                        Cursor = ((TextBlock)Resources["CursorWand"]).Cursor;
                        break;
                    case MappingCursorType.InspectAreaMagicWandPlus :
                        Cursor = ((TextBlock)Resources["CursorWandPlus"]).Cursor;
                        break;
                    case MappingCursorType.InspectAreaMagicWandMinus :
                        Cursor = ((TextBlock)Resources["CursorWandMinus"]).Cursor;
                        break;
                    case MappingCursorType.PickPoint :
                        Cursor = Cursors.Cross;
                        break;
                    case MappingCursorType.Pencil :
                        Cursor = Cursors.Cross;
                        break;
                    case MappingCursorType.ScrollAll :
                        Cursor = Cursors.ScrollAll;
                        break;
                    case MappingCursorType.SizeAll :
                        Cursor = Cursors.SizeAll;
                        break;
                    case MappingCursorType.EyeDropper :
                        Cursor = ((TextBlock)Resources["CursorEyeDropper"]).Cursor;
                        break;
                    case MappingCursorType.PaintBrush :
                        Cursor = ((TextBlock)Resources["CursorPaintBrush"]).Cursor;
                        break;
                    case MappingCursorType.PaintBucket :
                        Cursor = ((TextBlock)Resources["CursorPaintBucket"]).Cursor;
                        break;
                    case MappingCursorType.Ruler :
                        Cursor = ((TextBlock)Resources["CursorRuler"]).Cursor;
                        break;
                }
            }
        }
        #endregion types of mouse cursors

        #region other properties

        public bool ToggleGrid
        {
            // Every set redraws the view, even when the value is unchanged.
            get { return showGrid; }
            set
            {
                showGrid = value;
                RefreshView();
            }
        }

        public Rect ViewCoords
        {
            // A direct pass-through to ViewCoordinatesReal; the four component properties below
            // all write through this setter.
            get { return ViewCoordinatesReal; }
            set
            {
                ViewCoordinatesReal = value;
            }
        }

        public double ViewCoords_Top
        {
            // Each component setter rebuilds the whole Rect from the current one and changes just
            // one value. For example, with a view of (100,200,50,40), setting ViewCoords_Top to
            // 250 gives (100,250,50,40).
            get { return ViewCoordinatesReal.Y; }
            set
            {
                ViewCoords = new Rect(new Point(ViewCoordinatesReal.X, value), ViewCoordinatesReal.Size);
            }
        }
        public double ViewCoords_Left
        {
            get { return ViewCoordinatesReal.X; }
            set
            {
                ViewCoords = new Rect(new Point(value, ViewCoordinatesReal.Y), ViewCoordinatesReal.Size);
            }
        }
        public double ViewCoords_Width
        {
            get { return ViewCoordinatesReal.Width; }
            set
            {
                // A negative width makes the Size constructor throw ArgumentException, and the
                // view is left unchanged.
                ViewCoords = new Rect(ViewCoordinatesReal.Location, new Size(value, ViewCoordinatesReal.Height));
            }
        }
        public double ViewCoords_Height
        {
            get
            {
                return ViewCoordinatesReal.Height;
            }
            set
            {
                ViewCoords = new Rect(ViewCoordinatesReal.Location, new Size(ViewCoordinatesReal.Width, value));
            }
        }
        #endregion other properties

        #region find da layers

        /// <summary>
        /// return a list of all layer names, raster images above vectors
        /// </summary>
        public List<string> LayerNames
        {
            get
            {
                // Builds a new list on every get, in the fixed order raster, drawing, interactive
                // vector, vector; names repeated across kinds are kept.
                List<String> layerNames = new List<string>();

                layerNames.AddRange(RasterLayerNames);
                layerNames.AddRange(DrawingLayerNames);
                layerNames.AddRange(InteractiveVectorLayerNames);
                layerNames.AddRange(VectorLayerNames);

                return layerNames;
            }
        }
        /// <summary>
        /// return a list of the raster layer names
        /// </summary>
        public List<string> RasterLayerNames
        {
            get
            {
                // Each of these getters copies the names, in the accessor's order, into a fresh
                // list, so callers may change the result without touching the layers.
                List<LayerRaster> rasterLayers = GetAllLayerRaster();
                List<String> layerNames = new List<string>();

                for (int i = 0; i < rasterLayers.Count; i++)
                {
                    layerNames.Add(rasterLayers[i].LayerName);
                }

                return layerNames;
            }
        }
        /// <summary>
        /// return a list of drawing layer names
        /// </summary>
        public List<string> DrawingLayerNames
        {
            get
            {
                List<LayerImageVector> drawingLayers = GetAllLayerImageVector();
                List<String> layerNames = new List<string>();

                for (int i = 0; i < drawingLayers.Count; i++)
                {
                    layerNames.Add(drawingLayers[i].LayerName);
                }

                return layerNames;
            }
        }
        /// <summary>
        /// return a list of interactive vector layer names
        /// </summary>
        public List<string> InteractiveVectorLayerNames
        {
            get
            {
                List<InteractiveVectorLayer> layers = GetAllInteractiveVectorLayers();
                List<String> layerNames = new List<string>();

                for (int i = 0; i < layers.Count; i++)
                {
                    layerNames.Add(layers[i].LayerName);
                }

                return layerNames;
            }
        }
        /// <summary>
        /// return a list of vector layer names
        /// </summary>
        public List<string> VectorLayerNames
        {
            get
            {
                List<VectorLayer> layers = GetAllVectorLayers();
                List<String> layerNames = new List<string>();

                for (int i = 0; i < layers.Count; i++)
                {
                    layerNames.Add(layers[i].LayerName);
                }

                return layerNames;
            }
        }
        #endregion find da layers

        #region UTMZone and UTM NS propertys
        // KML uses UTM values to position the view / image correctly.
        public int UTMZone
        {
            // The exports join the zone number and the hemisphere text into one zone string, for
            // example 33 and "N" give "33N". Neither setter checks its value.
            get { return _uTMZone; }
            set
            {
                _uTMZone = value;
            }
        }
        public string UTMNS
        {
            get { return _uTMNS; }
            set
            {
                _uTMNS = value;
            }
        }
        #endregion UTMZone and UTM NS propertys

        #region border brush property
        public SolidColorBrush MapBorderBrush
        {
            get { return _mapBorderBrush; }
            set
            {
                _mapBorderBrush = value;
                // The brush is pushed straight into the mapBorderBrush element, while the getter
                // returns only the stored field.
                mapBorderBrush.BorderBrush = _mapBorderBrush;
            }
        }
        #endregion border brush property

        #region annotation text
        public string AnnotationText
        {
            get { return _annotationText; }
            set
            {
                // Each annotation setter stores the text and also shows it in its own label, so
                // the label always follows the property.
                _annotationText = value;
                annotationLabel.Content = _annotationText;
            }
        }
        public string AnnotationText2
        {
            get { return _annotationText2; }
            set
            {
                _annotationText2 = value;
                annotationLabel2.Content = _annotationText2;
            }
        }
        public string AnnotationText3
        {
            get { return _annotationText3; }
            set
            {
                _annotationText3 = value;
                annotationLabel3.Content = _annotationText3;
            }
        }
        #endregion annotation text

        #region generate a bitmap - of the entire viewer, or of the data layer only
        /// <summary>
        /// the same bitmap passed to the raster layer, so they can save
        /// time and create only one WriteableBitmap
        /// </summary>
        public WriteableBitmap ViewerBitmap
        {
            get { return viewerBitmap; }
            set { viewerBitmap = value;
            }
        }

        /// <summary>
        /// grab a snapshot of this control:
        /// </summary>
        public BitmapSource SnapShot
        {
            get
            {
                // Trims white edges, so the size of the result depends on what is drawn. The
                // exports call GetSnapShot(false) instead, so their bitmap covers exactly
                // ViewCoordinatesReal.
                return GetSnapShot(true);
            }
        }
        /// <summary>
        /// Renders gridView into a 96-dpi Pbgra32 bitmap at its actual size, one pixel per
        /// device-independent unit, and optionally trims white borders. Returns null when the grid
        /// has no area.
        /// </summary>
        private BitmapSource GetSnapShot(bool trimWhitespace)
        {
            Int32Rect trimmedRect = new Int32Rect();

            // height and width as of now
            int PixelHeight = (int)gridView.ActualHeight;
            int PixelWidth = (int)gridView.ActualWidth;

            // Sizes are truncated to whole pixels, so a width or height below 1 (for example a
            // grid 0.6 units wide) gives zero area and a null result.
            if (PixelHeight * PixelWidth > 0)
            {    // only do sth., if there are pixels in the control
                RenderTargetBitmap bmp = new RenderTargetBitmap(PixelWidth, PixelHeight, 96, 96, PixelFormats.Pbgra32); // dafault dpiX, dpiY for WPF
                //The following lines shows how to take a screenshot of your UIElement.
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    // Painting the grid through a VisualBrush into a rectangle at the origin draws
                    // it at the bitmap's top-left corner, wherever gridView sits in its parent.
                    VisualBrush vb = new VisualBrush(gridView);
                    dc.DrawRectangle(vb, null, new Rect(new Point(0d, 0d), new Point(PixelWidth, PixelHeight)));
                }

                // Render the DrawingVisual
                bmp.Render(dv);

                if (trimWhitespace)
                {
                    // TrimEdges is told to cut away edges of white.
                    return BitmapHelpers.TrimEdges(bmp, Colors.White, out trimmedRect);
                }
                else
                {
                    return bmp;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion generate a bitmap

        #region save images - kmz export
        /// <summary>
        /// save the bitmap to a kmz file (or open it in Google Earth)
        /// </summary>
        public void ExportKmz()
        {
            // Refuses to export when no layer of any of the four kinds is loaded.
            if ((ListOfRasterLayers.Count > 0) || (ListOfDrawingLayers.Count > 0) || (ListOfInteractiveVectorLayers.Count > 0) || (ListOfVectorLayers.Count > 0))
            {
                WindowGoogleExportDialog googleWindow = new WindowGoogleExportDialog();
                googleWindow.ShowInTaskbar = false;
                // The dialog is owned by the window that contains this control, found by walking
                // up the tree.
                googleWindow.Owner = UIHelper.TryFindParent<Window>(this);
                var rslt = googleWindow.ShowDialog();
                // Only an explicit OK (true) continues; cancelling or closing the dialog gives
                // false or null.
                if ((rslt.HasValue) && (rslt.Value == true))
			    {
                    // Untrimmed, so the bitmap's edges line up with bnds when it is placed.
                    var bitmap = GetSnapShot(false);
                    var size = PixelSize;
                    var bnds = ViewCoordinatesReal;
			
                    string entryName = "BralaZa Gateway screen capture";
                    var popupMessage = WindowInput.Show("Name your layer:", "", entryName);
                    if (popupMessage.OK)
                    {
                        string layName = popupMessage.Text;
                        // An empty or all-whitespace name falls back to the suggested default.
                        if (layName.Trim().Length == 0) layName = entryName;
				
				        // Save asks the user for a file, while Open writes a temporary KMZ and
				        // hands it to the shell; any other export type does nothing.
				        if (googleWindow.GoogleExportType == GoogleExportTypes.KmlSave)
				            {
                            SaveImageToKmz(bitmap, bnds, layName);
				            }
				        else if (googleWindow.GoogleExportType == GoogleExportTypes.KmlOpen)
				            {
                            OpenSnapshotInGoogleEarth(bitmap, bnds, layName);
				            }
                    }
			    }
            }
            else MessageBox.Show("Not much point in exporting a blank screen, old chap? Select a layer and try again...");
        }

        /// <summary>
        /// Saves some bitmap as a kmz file.
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="bounds"></param>
        void SaveImageToKmz(BitmapSource bmp, Rect bounds, string layerName)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "KMZ files (*.KMZ)|*.KMZ";
            saveFileDialog.RestoreDirectory = true;
            // The dialog starts in the user's Documents folder.
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            var result = saveFileDialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // The zone passed on is UTMZone followed by UTMNS, which positions the bounds.
                // Nothing is written if the dialog is cancelled.
                KmzRelated.SaveImageAsKmz(saveFileDialog.FileName, layerName, bmp, Colors.White, bounds, UTMZone + UTMNS);
                MessageBox.Show("Layer exported!");
            }
        }

        /// <summary>
        /// Saves some bitmap as a kmz file and opens it in System.Diagnostics.Process.Start()
        /// </summary>
        /// <param name="bmp">image to open in google earth</param>
        /// <param name="bounds">bounds of image</param>
        void OpenSnapshotInGoogleEarth(BitmapSource bmp, Rect bounds, string layerName)
        {
            // Exports go into one fixed subfolder of the temp directory, which is created on first
            // use.
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "WelriTixTemp");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            // A new GUID for each export gives a unique file name, so repeated exports never
            // overwrite one another; the files are not removed here.
            string filename = System.IO.Path.Combine(tempPath, Guid.NewGuid().ToString() + ".kmz");
            KmzRelated.SaveImageAsKmz(filename, layerName, bmp, Colors.White, bounds, UTMZone + UTMNS);
            // UseShellExecute lets the operating system open the .kmz with the program registered
            // for that extension. On .NET Core and later the default is false, which would try to
            // run the file directly.
            Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
        }

        #endregion save images - kmz export

        #region save images - georeferenced

        /// <summary>
        /// save a georefernced image
        /// </summary>
        public string SaveGeoreferencedSnapShot(string name)
        {

            // The method returns this empty string when there are no layers or the save dialog is
            // cancelled; otherwise it returns the chosen path.
            string tempFilename = string.Empty;
            // snapshot
            if ((ListOfRasterLayers.Count > 0) || (ListOfDrawingLayers.Count > 0) || (ListOfInteractiveVectorLayers.Count > 0) || (ListOfVectorLayers.Count > 0))
            {
                BitmapSource bmp = GetSnapShot(false);

                // The dialog's return value is not checked; only its GeographicCoordinateType
                // choice steers what follows.
                WindowUtmOrLlDialog utmLLchoser = new WindowUtmOrLlDialog();
                utmLLchoser.Owner = UIHelper.TryFindParent<Window>(this);
                utmLLchoser.ShowInTaskbar = false;
                utmLLchoser.ShowDialog();

                Size pixelSize = PixelSize;
                Rect bounds = ViewCoordinatesReal;
                StringBuilder worldFile = new StringBuilder();
                BitmapSource redoImage = null;

                // if a GPS world file is wanted:
                if (utmLLchoser.GeographicCoordinateType == CoordinateType.LatLong)
                {

                    PixelFormat format = bmp.Format;
                    // The untrimmed snapshot is Pbgra32, so (32+7)/8 gives 4 bytes per pixel and
                    // the stride is width*4. CopyPixels with Int32Rect.Empty copies the whole
                    // image.
                    int bytesPerPixel = (format.BitsPerPixel + 7) / 8;
                    int stride = bmp.PixelWidth * bytesPerPixel;

                    byte[] backBuffer = new byte[stride * bmp.PixelHeight];
                    bmp.CopyPixels(Int32Rect.Empty, backBuffer, stride, 0);

                    #region world file is created here
                    CoordinateConversion conv = new CoordinateConversion();

                    double TopLat = 0;
                    double LeftLong = 0;
                    double BottomLat = 0;
                    double RightLong = 0;
                    double LeftLat = 0;
                    double LeftLongReal = 0;
                    double RightLat = 0;
                    double RightLongReal = 0;
                    // The bounds are UTM with Y as the southern edge, so Y + Height is the
                    // northern edge. The four conversions below take (northing, easting) for, in
                    // order: the view centre, the centre shifted by one pixel in both directions,
                    // the north-west corner and the south-east corner.
                    double sgfeTop = bounds.Y + bounds.Height;
                    double sgfeLeft = bounds.X;
                    double sgfeRight = bounds.X + bounds.Width / 2;
                    double sgfeBottom = bounds.Y + bounds.Height / 2;
                    double sgfeRightBottom = sgfeRight + pixelSize.Width;
                    double sgfeBottomBottom = sgfeBottom + pixelSize.Height;
                    double sgfeRight2 = bounds.X + bounds.Width;
                    double sgfeLeft2 = bounds.Y;
                    string zone = UTMZone.ToString() + UTMNS;
                    conv.iUTM2LatLon(sgfeBottom, sgfeRight, zone, ref LeftLat, ref LeftLong);
                    conv.iUTM2LatLon(sgfeBottomBottom, sgfeRightBottom, zone, ref RightLat, ref RightLong);
                    conv.iUTM2LatLon(sgfeTop, sgfeLeft, zone, ref TopLat, ref LeftLongReal);
                    conv.iUTM2LatLon(sgfeLeft2, sgfeRight2, zone, ref BottomLat, ref RightLongReal);
                    // The size of one pixel in degrees, measured at the view centre, becomes the
                    // cell size of the output grid in each direction.
                    double latDiff = Math.Abs(RightLat - LeftLat);
                    double longDiff = Math.Abs(RightLong - LeftLong);
                    // numPtsAcross is the row count (latitude span over latDiff) and numPtsUp the
                    // column count (longitude span over longDiff). Ceiling is applied before Abs,
                    // so a ratio of 500.3 gives 501, but a negative one such as -500.3 gives 500.
                    // The bitmap below is numPtsUp wide and numPtsAcross high.
                    int numPtsAcross = (int)(Math.Abs(Math.Ceiling((TopLat - BottomLat) / latDiff)));
                    int numPtsUp = (int)(Math.Abs(Math.Ceiling((LeftLongReal - RightLongReal) / longDiff)));
                    // create a blank image to resample the snapshot into
                    WriteableBitmap bmpNew = new WriteableBitmap(numPtsUp, numPtsAcross, 96, 96, PixelFormats.Pbgra32, null);
                    byte[] backBufferCopy;
                    format = bmpNew.Format;
                    int bytesPerPixelNew = (format.BitsPerPixel + 7) / 8;
                    // strideNew is width*4, so the cells written in sequence by the loop below
                    // fill backBufferCopy exactly row by row.
                    int strideNew = bmpNew.PixelWidth * bytesPerPixelNew;
                    backBufferCopy = new byte[strideNew * bmpNew.PixelHeight];
                    Int32Rect rectNew = new Int32Rect(0, 0, bmpNew.PixelWidth, bmpNew.PixelHeight);
                    // go through and pull the colors of each pixel from the original image and add them to our new image.

                    double width = ViewCoordinatesReal.Width;
                    double height = ViewCoordinatesReal.Height;

                    int index = 0;
                    // The outer loop walks rows from north to south, the inner loop walks columns
                    // from west to east, and index advances four bytes per cell.
                    for (int x = 0; x < numPtsAcross; x++)
                    {
                        // Cell centres sit half a cell inside the top-left corner, so the first
                        // row's latitude is TopLat - latDiff/2.
                        double tempLat = TopLat - (latDiff * x) - (latDiff / 2);
                        for (int y = 0; y < numPtsUp; y++)
                        {
                            double tempLong = LeftLongReal + (longDiff * y) + (longDiff / 2);
                            // Each cell centre is converted back to UTM in the current zone and
                            // mapped to the nearest snapshot pixel, with no blending. The column
                            // comes from the easting's offset from the left edge, the row from the
                            // northing's offset down from the top, both rounded away from zero.
                            Point utmPoint = CoordsConvert.ConvertLlToUtm(new Point(tempLong, tempLat), UTMZone);
                            int pixelX = (int)Math.Round(bmp.PixelWidth * (utmPoint.X - sgfeLeft) / width, 0, MidpointRounding.AwayFromZero);
                            int pixelY = (int)Math.Round(bmp.PixelHeight * (sgfeTop - utmPoint.Y) / height, 0, MidpointRounding.AwayFromZero);
                            // A cell whose centre falls outside the snapshot gets four 255 bytes,
                            // which is opaque white in Pbgra32.
                            if ((pixelX < 0) || (pixelY < 0) || (pixelX >= bmp.PixelWidth) || (pixelY >= bmp.PixelHeight))
                            {
                                // outside of the snapshot => white
                                backBufferCopy[index++] = 255;
                                backBufferCopy[index++] = 255;
                                backBufferCopy[index++] = 255;
                                backBufferCopy[index++] = 255;
                            }
                            else
                            {
                                // get the pixel color at this location of the snapshot
                                backBufferCopy[index++] = backBuffer[pixelY * stride + pixelX * bytesPerPixel];
                                // Together with the line above and the two below, this copies the
                                // source pixel's four B, G, R, A bytes unchanged.
                                backBufferCopy[index++] = backBuffer[pixelY * stride + pixelX * bytesPerPixel + 1];
                                backBufferCopy[index++] = backBuffer[pixelY * stride + pixelX * bytesPerPixel + 2];
                                backBufferCopy[index++] = backBuffer[pixelY * stride + pixelX * bytesPerPixel + 3];
                            }
                        }
                    }
                    bmpNew.WritePixels(rectNew, backBufferCopy, strideNew, 0);
                    redoImage = bmpNew;
                    // Freezing makes the bitmap immutable, so it can be handed to the saver and
                    // used across threads.
                    redoImage.Freeze();

                    #endregion world file is created here

                    // A six-line world file: the x cell size, two rotation terms of zero, then a
                    // negative y cell size because rows run south. The last two lines give the
                    // longitude and latitude of the centre of the top-left cell, which matches the
                    // first cell sampled in the loop.
                    worldFile.AppendLine(longDiff.ToString(CultureInfo.InvariantCulture));
                    worldFile.AppendLine("0");
                    worldFile.AppendLine("0");
                    worldFile.AppendLine((-1 * latDiff).ToString(CultureInfo.InvariantCulture));
                    worldFile.AppendLine((LeftLongReal + longDiff / 2).ToString(CultureInfo.InvariantCulture));
                    worldFile.AppendLine((TopLat - latDiff / 2).ToString(CultureInfo.InvariantCulture));
                }
                else if (utmLLchoser.GeographicCoordinateType == CoordinateType.Utm)
                {
                    // For UTM the snapshot is saved unchanged and the world file uses the view's
                    // pixel size. Its last line is the northern edge minus half a pixel, the
                    // centre of the top-left pixel. Any other coordinate choice saves the plain
                    // snapshot and leaves worldFile empty.
                    redoImage = bmp;
                    worldFile.AppendLine(pixelSize.Width.ToString(CultureInfo.InvariantCulture));
                    worldFile.AppendLine("0");
                    worldFile.AppendLine("0");
                    worldFile.AppendLine((-1 * pixelSize.Height).ToString(CultureInfo.InvariantCulture));
                    worldFile.AppendLine((bounds.X + pixelSize.Width / 2).ToString(CultureInfo.InvariantCulture));
                    worldFile.AppendLine((bounds.Y + (bounds.Height) - pixelSize.Height / 2).ToString(CultureInfo.InvariantCulture));
                }
                else redoImage = bmp;
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                // A non-empty name pre-fills the file name, and FilterIndex 1 selects PNG.
                if (name.Length > 0) saveFileDialog.FileName = name;
                saveFileDialog.Filter = "png files (*.png)|*.png|tif files (*.tif)|*.tif|gif files (*.gif)|*.gif|jpg files (*.jpg)|*.jpg|bmp files (*.bmp)|*.bmp|All files (*.*)|*.*";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;
                //Display the dialog to allow the user to save the image to a local file
                bool? userClickedOK = saveFileDialog.ShowDialog();

                if (userClickedOK == true)
                {
                    tempFilename = saveFileDialog.FileName;
                    // SaveSnapshotImage reports whether it succeeded. The world file is written
                    // beside the image only when the image was saved and there is world-file text,
                    // which the plain-snapshot branch never produces.
                    bool savedImage = SaveSnapshotImage(tempFilename, redoImage);
                    if ((savedImage == true) && (worldFile.Length > 0))
                    {
                        SaveSnapshotWorldfile(tempFilename, worldFile.ToString());
                    }
                }
            }
            else MessageBox.Show("Not much point in snapshotting a blank screen, old chap? Select a layer and try again...");
            // The chosen path is returned even if writing the image failed.
            return tempFilename;
        }

        #endregion save images - georeferenced
    }
}
