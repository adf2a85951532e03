/*
 * Places shapes and overlay layers on the map and reads them back. Most Set methods follow one
 * pattern: find the named layer, create it on first use, hand it the new data, and redraw it
 * against the shared ViewCoordinatesReal (drawing layers also get gridView's size). When
 * ViewCoordinatesReal is still Rect.Empty, the interactive, vector and draggable-point paths first
 * derive a view rectangle from the new data, so the first data set decides the initial view.
 * Overlay layers are children of dedicated grids. Show flags only delete a layer when switched
 * off, and the Set and Add methods create layers lazily. Several changes raise a matching changed
 * event after the layer is updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using MapLib;
using Mapper.Layers;
using Shapes;
using Mapper.HelperCode;
using System.ComponentModel;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.IO;
using System.Windows.Media.Effects;
using CommonLib.HelperCode;
using System.Timers;
using KmzLib;
using Shapes2DHelper;

namespace Mapper
{
    public partial class MapControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Ensures the named drawing layer exists, replaces its circle list through
        /// LayerImageVector.SetCircles, then redraws at once with the current view rectangle and
        /// gridView's actual pixel size. The sibling polygon, polyline and line setters repeat the
        /// same ensure, set, Update sequence. Before gridView has been laid out, its ActualWidth
        /// and ActualHeight are 0, so Update receives a zero size.
        /// </summary>
        public void SetCircles(string drawingLayerName, List<ShapeCircle> circles)
        {
            if (!DrawingLayerExists(drawingLayerName))
                AddDrawingLayer(drawingLayerName);
            // Fetched after the existence check so that it finds a layer AddDrawingLayer may have
            // just created.
            LayerImageVector vector = GetLayerImageVector(drawingLayerName);
            vector.SetCircles(circles);
            vector.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }
        /// <summary>
        /// Same sequence as SetCircles, for a polygon list.
        /// </summary>
        public void SetPolygons(string drawingLayerName, List<ShapePolygon> polygons)
        {
            if (!DrawingLayerExists(drawingLayerName))
                AddDrawingLayer(drawingLayerName);
            LayerImageVector vector = GetLayerImageVector(drawingLayerName);
            vector.SetPolygons(polygons);
            vector.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }

        
        /// <summary>
        /// Single-polyline form. SetPolylines passes a whole list to SetPolyLines in one call and
        /// so redraws only once.
        /// </summary>
        public void SetPolyline(string drawingLayerName, ShapePolyLine path)
        {
            if (!DrawingLayerExists(drawingLayerName))
                AddDrawingLayer(drawingLayerName);
            LayerImageVector vector = GetLayerImageVector(drawingLayerName);
            vector.SetPolyLine(path);
            vector.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }
        public void SetPolylines(string drawingLayerName, List<ShapePolyLine> paths)
        {
            if (!DrawingLayerExists(drawingLayerName))
                AddDrawingLayer(drawingLayerName);
            LayerImageVector vector = GetLayerImageVector(drawingLayerName);
            vector.SetPolyLines(paths);
            vector.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }
        /// <summary>
        /// Convenience overload that passes filled = false.
        /// </summary>
        public void SetPolygonFromPolyLine(string drawingLayerName, ShapePolyLine polyLine)
        {
            SetPolygonFromPolyLine(drawingLayerName, polyLine, false);
        }
        /// <summary>
        /// The filled flag is forwarded to the layer unchanged, and the layer is redrawn once per
        /// converted polyline.
        /// </summary>
        public void SetPolygonFromPolyLine(string drawingLayerName, ShapePolyLine polyLine, bool filled)
        {
            if (!DrawingLayerExists(drawingLayerName))
                AddDrawingLayer(drawingLayerName);
            LayerImageVector vector = GetLayerImageVector(drawingLayerName);
            vector.SetPolygonFromPolyLine(polyLine, filled);
            vector.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }
        public void SetPolygonsFromPolyLines(string drawingLayerName, List<ShapePolyLine> polyLines)
        {
            SetPolygonsFromPolyLines(drawingLayerName, polyLines, false);
        }
        /// <summary>
        /// Loops through the single-item overload, so the layer check and vector.Update run once
        /// per polyline: three polylines give three redraws. An empty list does nothing and does
        /// not create the layer, and a null list throws on Count.
        /// </summary>
        public void SetPolygonsFromPolyLines(string drawingLayerName, List<ShapePolyLine> polyLines, bool filled)
        {
            for (int i = 0; i < polyLines.Count; i++)
            {
                SetPolygonFromPolyLine(drawingLayerName, polyLines[i], filled);
            }
        }
        /// <summary>
        /// Same per-item loop as SetPolygonsFromPolyLines, each item redrawing the layer through
        /// SetPolygonWithHolesFromPolyLines. An empty list leaves the layer uncreated.
        /// </summary>
        public void SetPolygonsWithHolesFromPolyLines(string drawingLayerName, List<ShapePolyLineWithHoles> polyLines) 
        {
            for (int i = 0; i < polyLines.Count; i++)
            {
                SetPolygonWithHolesFromPolyLines(drawingLayerName, polyLines[i]);
            }
        }
        /// <summary>
        /// Creates the drawing layer if needed, hands over one outline with its holes, and redraws
        /// in the current view.
        /// </summary>
        public void SetPolygonWithHolesFromPolyLines(string drawingLayerName, ShapePolyLineWithHoles polyLine)
        {
            if (!DrawingLayerExists(drawingLayerName))
                AddDrawingLayer(drawingLayerName);
            LayerImageVector vector = GetLayerImageVector(drawingLayerName);
            vector.SetPolygonWithHolesFromPolyLines(polyLine);
            vector.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }

        /// <summary>
        /// Single-line form of SetLines, with the same create, set and redraw steps.
        /// </summary>
        public void SetLine(string drawingLayerName, ShapeLine sl)
        {
            if (!DrawingLayerExists(drawingLayerName))
                AddDrawingLayer(drawingLayerName);
            LayerImageVector vector = GetLayerImageVector(drawingLayerName);
            vector.SetLine(sl);
            vector.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }
        public void SetLines(string drawingLayerName, List<ShapeLine> lines)
        {
            if (!DrawingLayerExists(drawingLayerName))
                AddDrawingLayer(drawingLayerName);
            LayerImageVector vector = GetLayerImageVector(drawingLayerName);
            vector.SetLines(lines);
            vector.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }
        /// <summary>
        /// Applies comma-separated shape records to an existing drawing layer in slMapLayers.
        /// Unlike the other setters it does not create the layer, so an unknown name makes the call
        /// a no-op, and it calls no Update. A CIRCLE record reads as
        /// CIRCLE,id,x,y,radius,red,green,blue. For example, CIRCLE,a,10,20,5,255,0,0 passes a as
        /// the first argument, centre (10,20), radius 5 and a pure red brush to SetCircle.
        /// </summary>
        public void SetShapes(string drawingLayerName, string[] shapeStrings)
        {
            // While _settingShapes is set, any overlapping call returns at once and its records
            // are dropped, not queued.
            if (_settingShapes) //stop multiple threads entering here.
            {
                return;
            }
            _settingShapes = true;
            // The finally block clears the flag even when a record fails to parse; otherwise every
            // later call would return early.
            try
            {
            if (slMapLayers.ContainsKey(drawingLayerName))
            {
                MapLayer mapLayer = (MapLayer)slMapLayers[drawingLayerName];
                DrawingLayer shapesLayer = (DrawingLayer)mapLayer.ObjectStore;
                string[] items;
                foreach (string item in shapeStrings)
                {
                    // Splits on commas only, so fields cannot contain commas. Numeric fields go
                    // through Convert with the current culture. A missing field throws
                    // IndexOutOfRangeException and a colour value above 255 throws
                    // OverflowException, either of which aborts the remaining records.
                    items = item.Split(',');
                    // Records whose first field matches no case are skipped without error.
                    switch (items[0])
                    {
                        case "CIRCLE":
                            // x and y are parsed as float and widened into the Point, so they keep
                            // only single precision, while the radius is parsed as double.
                            shapesLayer.SetCircle(items[1],
                                new Point(Convert.ToSingle(items[2]), Convert.ToSingle(items[3])), Convert.ToDouble(items[4]),
                                new SolidColorBrush(Color.FromRgb(Convert.ToByte(items[5]), Convert.ToByte(items[6]), Convert.ToByte(items[7])))); 
                            break;
                        case "LINE":
                            break;
                    }
                }
                // After the loop, the modified store and its map layer are written back under the
                // same key.
                mapLayer.ObjectStore = shapesLayer;
                slMapLayers[drawingLayerName] = mapLayer;
                shapesLayer = null;
                mapLayer = null;
            }
            }
            finally
            {
                _settingShapes = false;
            }
        }
        /// <summary>
        /// Returns null, not an empty array, when no layer has this name. The ObjectStore cast
        /// throws InvalidCastException if the named layer does not hold a DrawingLayer.
        /// </summary>
        public ShapePolygon[] GetPolygons(string drawingLayerName)
        {
            ShapePolygon[] polys = null;
            if (slMapLayers.ContainsKey(drawingLayerName))
            {
                MapLayer mapLayer = (MapLayer)slMapLayers[drawingLayerName];
                DrawingLayer shapesLayer = (DrawingLayer)mapLayer.ObjectStore;
                polys = shapesLayer.GetPolygons();
            }
            return polys;
        }
        /// <summary>
        /// Wraps each polygon as an IShape, then follows the same first-view branch as
        /// SetInteractiveShapes.
        /// </summary>
        public void SetInteractivePolygons(string layerName, List<ShapePolyLineWithHoles> polygons)
        {
            if (!InteractiveVectorLayerExists(layerName))
                AddInteractiveVectorLayer(layerName);
            InteractiveVectorLayer interacLayer = GetInteractiveVectorLayer(layerName);
            List<Shapes.IShape> shapes = new List<Shapes.IShape>();
            foreach (ShapePolyLineWithHoles poly in polygons)     //mainly just convert from one to the other within list.
            {
                shapes.Add(poly);
            }

            // With no view yet, the shapes are stored before the view is computed so that
            // BoundingCoordsOfAllInteractiveVectorLayers includes them. Reversing these steps
            // would size the view without the new shapes.
            if (ViewCoordinatesReal == Rect.Empty)
            {
                interacLayer.SetShapes(shapes);
                // Fits the bounding box of all interactive layers to the control's actual size and
                // assigns the shared ViewCoordinatesReal that the other Set methods pass to their
                // layers.
                ViewCoordinatesReal = GeoRectangle.MinimumSetDimensionBoundingCoordinates(new Size(ActualWidth, ActualHeight), BoundingCoordsOfAllInteractiveVectorLayers());
                interacLayer.Update( ViewCoordinatesReal);
            }
            else
            { 
                // ViewCoordinatesReal is not recomputed on this branch, so later data leaves the
                // view rectangle as this method found it.
                interacLayer.Update(ViewCoordinatesReal, shapes); 
            }
        }

        /// <summary>
        /// Creates the interactive layer on first use. When the view is still empty the shapes
        /// decide the initial view; otherwise they are handed to the layer's Update with the
        /// existing view.
        /// </summary>
        public void SetInteractiveShapes(string layerName, List<Shapes.IShape> listofShapes)
        {
            if (!InteractiveVectorLayerExists(layerName))
                AddInteractiveVectorLayer(layerName);
            InteractiveVectorLayer interacLayer = GetInteractiveVectorLayer(layerName);
            if (ViewCoordinatesReal == Rect.Empty)
            {
                interacLayer.SetShapes(listofShapes);
                ViewCoordinatesReal = GeoRectangle.MinimumSetDimensionBoundingCoordinates(new Size(ActualWidth, ActualHeight), BoundingCoordsOfAllInteractiveVectorLayers());
                interacLayer.Update(ViewCoordinatesReal);
            }
            else
            {
                interacLayer.Update(ViewCoordinatesReal, listofShapes);
            }
        }

        /// <summary>
        /// Returns null when GetInteractiveVectorLayer finds no layer, so callers must check before
        /// iterating. Otherwise it builds a new list from the Value of each entry in the layer's
        /// Shapes collection.
        /// </summary>
        public List<IShape> GetInteractiveShapes (string layerName)
        {
            List<IShape> shapes = null;
            InteractiveVectorLayer interacLayer = GetInteractiveVectorLayer(layerName);
            if (interacLayer != null)
            {
                shapes = interacLayer.Shapes.Values.Select(k => k.Value).ToList();
            }
            return shapes;
        }

        /// <summary>
        /// Same first-view branch as SetInteractiveShapes, but with an existing view it calls the
        /// layer's Add instead of Update.
        /// </summary>
        public void UpdateInteractiveShapes(string layerName, List<Shapes.IShape> listofShapes)
        {
            if (!InteractiveVectorLayerExists(layerName))
                AddInteractiveVectorLayer(layerName);
            InteractiveVectorLayer interacLayer = GetInteractiveVectorLayer(layerName);
            if (ViewCoordinatesReal == Rect.Empty)
            {
                interacLayer.SetShapes(listofShapes);
                ViewCoordinatesReal = GeoRectangle.MinimumSetDimensionBoundingCoordinates(new Size(ActualWidth, ActualHeight), BoundingCoordsOfAllInteractiveVectorLayers());
                interacLayer.Update( ViewCoordinatesReal);
            }
            else
            {
                interacLayer.Add(ViewCoordinatesReal, listofShapes);
            }
        }

        /// <summary>
        /// Draws the boundaries in black when no colour is given.
        /// </summary>
        public void SetVectorLayer(string layerName, List<List<Point>> boundariesList) 
        {
            SetVectorLayer(layerName, boundariesList, Colors.Black);
        }
        /// <summary>
        /// Vector-layer counterpart of SetInteractiveShapes. With an empty view it stores the path
        /// and colour before calling BoundingCoordsOfAllVectorLayers, so the new boundaries count
        /// toward the initial view.
        /// </summary>
        public void SetVectorLayer(string layerName, List<List<Point>> boundariesList, Color color)
        {
            if (!VectorLayerExists(layerName))
                AddVectorLayer(layerName);            
            VectorLayer vecLayer = GetVectorLayer(layerName);
            if (ViewCoordinatesReal == Rect.Empty)
            {
                vecLayer.DrawPathCoordinatesReal = boundariesList;
                vecLayer.PathColor = color;
                ViewCoordinatesReal = GeoRectangle.MinimumSetDimensionBoundingCoordinates(new Size(ActualWidth, ActualHeight), BoundingCoordsOfAllVectorLayers());
                vecLayer.Update( ViewCoordinatesReal);
            }
            else
            { vecLayer.Update(ViewCoordinatesReal, boundariesList, color); }
            // Raises DrawPathChangedEvent with the vector layer's stored path, so subscribers
            // receive vector-layer changes through the same event as the draw-path layer.
            if (DrawPathChangedEvent != null)
            {
                DrawPathChangedEvent(this, new OnDrawPathChangedEventArgs() { Path = vecLayer.DrawPathCoordinatesReal });
            }
        }

        #region Crosshairs
        /// <summary>
        /// Switching to false removes the crosshairs layer. Switching to true only sets the flag,
        /// since SetCrosshairs creates the layer. Assigning the current value does nothing.
        /// </summary>
        public bool ShowCrosshairs
        {
            get { return _showCrosshairs; }
            set
            {
                if (_showCrosshairs != value)
                {
                    _showCrosshairs = value;
                    if (!_showCrosshairs)
                    {
                        DeleteCrosshairsLayer();
                    }
                }
            }
        }
        /// <summary>
        /// Only stores the flag; nothing among these methods reads it.
        /// </summary>
        public bool HideCrosshairsOnMouseLeave
        {
            get { return _hideCrosshairsOnMouseLeave; }
            set
            {
                _hideCrosshairsOnMouseLeave = value;
            }
        }
        public bool CrosshairsLayerExists()
        {
            if (GetLayerImageCrosshairs() == null)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Removes the layer from gridCrosshairsLayers if present. A missing layer is not an error,
        /// and no event is raised.
        /// </summary>
        public void DeleteCrosshairsLayer()
        {
            CrosshairsLayer layer = GetLayerImageCrosshairs();
            if (layer != null)
            {
                gridCrosshairsLayers.Children.Remove(layer);
                layer = null;
            }
        }
        /// <summary>
        /// Creates the layer on first use and positions it against the current view. It does not
        /// read ShowCrosshairs, so it recreates the layer even after ShowCrosshairs was set to
        /// false.
        /// </summary>
        public void SetCrosshairs(Point location)
        {
            if (!CrosshairsLayerExists())
            {
                SetNewCrosshairsLayer();
            }
            CrosshairsLayer layer = GetLayerImageCrosshairs();
            layer.Update(ViewCoordinatesReal, location);
        }
        #endregion
        #region InspectionArea
        /// <summary>
        /// Same rule as ShowCrosshairs: only switching off has an effect beyond the flag, and it
        /// deletes the layer.
        /// </summary>
        public bool ShowInspectionArea
        {
            get { return _showInspectionArea; }
            set
            {
                if (_showInspectionArea != value)
                {
                    _showInspectionArea = value;
                    if (!_showInspectionArea)
                    {
                        DeleteInspectionAreaLayer();
                    }
                }
            }
        }
        public bool InspectionAreaLayerExists()
        {
            if (GetLayerImageInspectionArea() == null)
                return false;
            else
                return true;
        }
        public void DeleteInspectionAreaLayer()
        {
            InspectionAreaLayer layer = GetLayerImageInspectionArea();
            if (layer != null)
            {
                gridInspectionAreaLayers.Children.Remove(layer);
                layer = null;
            }
        }
        /// <summary>
        /// Creates the inspection-area layer when missing and redraws it from the boundary points
        /// in the current view, raising no event.
        /// </summary>
        public void SetInspectionArea(List<Point> boundaryList)
        {
            if (!InspectionAreaLayerExists())
            {
                SetNewInspectionAreaLayer();
            }
            InspectionAreaLayer layer = GetLayerImageInspectionArea();
            layer.Update(ViewCoordinatesReal, boundaryList);
        }
        #endregion
        #region Selection
        public bool ShowSelectionLayer
        {
            get { return _showSelectionLayer; }
            set
            {
                if (_showSelectionLayer != value)
                {
                    _showSelectionLayer = value;
                    if (!_showSelectionLayer)
                    {
                        DeleteSelectionLayer();
                    }
                }
            }
        }
        /// <summary>
        /// Returns false both when no selection layer exists and when one exists with
        /// SelectionExists false. In either case the set and add methods below therefore call
        /// SetNewSelectionLayer.
        /// </summary>
        public bool SelectionLayerExists()
        {
            SelectionLayer layer = GetSelectionLayer();
            if (layer == null)
                return false;
            else
                return layer.SelectionExists;
        }
        /// <summary>
        /// Raises SelectionChangedEvent with a null sender, even when there was no layer to remove.
        /// </summary>
        public void DeleteSelectionLayer()
        {
            SelectionLayer layer = GetSelectionLayer();
            if (layer != null)
            {
                gridSelectionLayers.Children.Remove(layer);
                layer = null;
            }
            if (SelectionChangedEvent != null)
            {
                SelectionChangedEvent(null, new EventArgs());
            }
        }
        /// <summary>
        /// Passes the boundaries to the layer's Update, then notifies with a null sender.
        /// AddToSelectionLayer notifies with this as sender, so handlers cannot rely on the sender.
        /// </summary>
        public void SetSelectionLayer(List<List<Point>> boundariesList)
        {
            if (!SelectionLayerExists())
            {
                SetNewSelectionLayer();
            }
            SelectionLayer layer = GetSelectionLayer();
            layer.Update(ViewCoordinatesReal, boundariesList);
            if (SelectionChangedEvent != null)
            {
                SelectionChangedEvent(null, new EventArgs());
            }
        }
        /// <summary>
        /// Appends one boundary through the layer's Add, creating the layer first if
        /// SelectionLayerExists reports false.
        /// </summary>
        public void AddToSelectionLayer(List<Point> boundaryList)
        {
            if (!SelectionLayerExists())
            {
                SetNewSelectionLayer();
            }
            SelectionLayer layer = GetSelectionLayer();
            layer.Add(ViewCoordinatesReal, boundaryList);
            if (SelectionChangedEvent != null)
            {
                SelectionChangedEvent(this, new EventArgs());
            }
        }
        /// <summary>
        /// Gives a new empty list when no selection exists, including a layer with no selection.
        /// Otherwise it returns the layer's SelectionCoordinatesReal as held.
        /// </summary>
        public List<List<Point>> GetSelectionBoundaries()
        {
            if (!SelectionLayerExists())
            {
                return new List<List<Point>>();
            }
            SelectionLayer layer = GetSelectionLayer();
            return layer.SelectionCoordinatesReal;
        }
        #endregion    
        #region TemporaryDrawPath
        /// <summary>
        /// Switching off deletes the layer. SetTemporaryDrawPath reads this flag, so path updates
        /// are ignored while it is false.
        /// </summary>
        public bool ShowTemporaryDrawPath
        {
            get { return _showTemporaryDrawPath; }
            set
            {
                if (_showTemporaryDrawPath != value)
                {
                    _showTemporaryDrawPath = value;
                    if (!_showTemporaryDrawPath)
                    {
                        DeleteTemporaryDrawPathLayer();
                    }
                }
            }
        }
        public bool TemporaryDrawPathLayerExists()
        {
            if (GetTemporaryDrawPathLayer() == null)
                return false;
            else
                return true;
        }
        public void DeleteTemporaryDrawPathLayer()
        {
            TemporaryDrawPathLayer layer = GetTemporaryDrawPathLayer();
            if (layer != null)
            {
                gridTemporaryDrawPathLayers.Children.Remove(layer);
                layer = null;
            }
        }
        /// <summary>
        /// Does nothing unless ShowTemporaryDrawPath is true. Unlike the other overlays, this layer
        /// is only created or updated while showing is on.
        /// </summary>
        public void SetTemporaryDrawPath(List<Point> boundaryList)
        {
            if (ShowTemporaryDrawPath)
            {
                if (!TemporaryDrawPathLayerExists())
                {
                    SetNewTemporaryDrawPathLayer();
                }
                TemporaryDrawPathLayer layer = GetTemporaryDrawPathLayer();
                layer.Update(ViewCoordinatesReal, boundaryList);
            }
        }
        #endregion
        #region DrawPath
        /// <summary>
        /// Stored only; none of the methods here read it.
        /// </summary>
        public bool AllowMultiDrawPaths
        {
            get { return _allowMultiDrawPaths; }
            set
            {
                _allowMultiDrawPaths = value;
            }
        }
        /// <summary>
        /// Switching off removes the draw-path layer and, through DeleteDrawPathLayer, raises
        /// DrawPathChangedEvent.
        /// </summary>
        public bool ShowDrawPathLayer
        {
            get { return _showDrawPathLayer; }
            set
            {
                if (_showDrawPathLayer != value)
                {
                    _showDrawPathLayer = value;
                    if (!_showDrawPathLayer)
                    {
                        DeleteDrawPathLayer();
                    }
                }
            }
        }
        public bool DrawPathLayerExists()
        {
            if (GetDrawPathLayer() == null)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Raises DrawPathChangedEvent with Path not assigned, whether or not a layer was removed.
        /// </summary>
        public void DeleteDrawPathLayer()
        {
            DrawPathLayer layer = GetDrawPathLayer();
            if(layer != null)
            {
                gridDrawPathLayers.Children.Remove(layer);
                layer = null;
            }
            if (DrawPathChangedEvent != null)
            {
                DrawPathChangedEvent(this, new OnDrawPathChangedEventArgs());
            }
        }
        /// <summary>
        /// Passes the boundaries to the layer's Update. The event then reports the layer's
        /// DrawPathCoordinatesReal rather than the list passed in, so subscribers see what the
        /// layer holds after Update.
        /// </summary>
        public void SetDrawPathLayer(List<List<Point>> boundariesList)
        {
            if (!DrawPathLayerExists())
            {
                SetNewDrawPathLayer();
            }
            DrawPathLayer layer = GetDrawPathLayer();
            layer.Update(ViewCoordinatesReal, boundariesList);
            if (DrawPathChangedEvent != null)
            {
                DrawPathChangedEvent(this, new OnDrawPathChangedEventArgs() { Path = layer.DrawPathCoordinatesReal });
            }
        }
        /// <summary>
        /// Has no effect when no draw-path layer exists; the value is not stored anywhere else
        /// here.
        /// </summary>
        public void SetDrawPathLayerOpacity(double opacity)
        {
            DrawPathLayer layer = GetDrawPathLayer();
            if (layer != null)
            {
                layer.Opacity = opacity;
            }
        }
        /// <summary>
        /// Appends one boundary through the layer's Add, then reports the layer's full resulting
        /// path list in the event.
        /// </summary>
        public void AddToDrawPathLayer(List<Point> boundaryList)
        {
            if (!DrawPathLayerExists())
            {
                SetNewDrawPathLayer();
            }
            DrawPathLayer layer = GetDrawPathLayer();
            layer.Add(ViewCoordinatesReal, boundaryList);
            if (DrawPathChangedEvent != null)
            {
                DrawPathChangedEvent(this, new OnDrawPathChangedEventArgs() { Path = layer.DrawPathCoordinatesReal });
            }
        }
        /// <summary>
        /// Returns a new empty list when no layer exists, otherwise the layer's list as held.
        /// </summary>
        public List<List<Point>> GetDrawPathBoundaries() 
        {
            if (!DrawPathLayerExists())
            {
                return new List<List<Point>>();
            }
            DrawPathLayer layer = GetDrawPathLayer();
            return layer.DrawPathCoordinatesReal;            
        }
        #endregion
        #region GridLines
        /// <summary>
        /// Switching off removes the grid-lines layer and raises GridLinesChangedEvent.
        /// </summary>
        public bool ShowGridLinesLayer
        {
            get { return _showGridLinesLayer; }
            set
            {
                if (_showGridLinesLayer != value)
                {
                    _showGridLinesLayer = value;
                    if (!_showGridLinesLayer)
                    {
                        DeleteGridLinesLayers();
                    }
                }
            }
        }
        /// <summary>
        /// Proxies the layer's own setting: it reads false and drops writes while no grid-lines
        /// layer exists, so set it after SetGridLinesLayer has created the layer.
        /// </summary>
        public bool ShowGridLineOffsets
        {
            get
            {
                if (GridLinesLayerExists())
                {
                    GridLinesLayer layer = GetGridLinesLayer();
                    return layer.ShowGridLineOffsets;
                }
                return false;
            }
            set
            {
                if (GridLinesLayerExists())
                {
                    GridLinesLayer layer = GetGridLinesLayer();
                    layer.ShowGridLineOffsets = value;
                }
            }
        }
        public bool GridLinesLayerExists()
        {
            if (GetGridLinesLayer() == null)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Raises the event with a null sender, even when nothing was removed.
        /// </summary>
        public void DeleteGridLinesLayers()
        {
            GridLinesLayer layer = GetGridLinesLayer();
            if (layer != null)
            {
                gridGridLinesLayers.Children.Remove(layer);
                layer = null;
            }
            if (GridLinesChangedEvent != null)
            {
                GridLinesChangedEvent(null, new EventArgs());
            }
        }
        /// <summary>
        /// Colours are used only when the layer is first created. Later calls pass only origin,
        /// bearing and width to Update, so changing foreground or background needs
        /// DeleteGridLinesLayers first.
        /// </summary>
        public void SetGridLinesLayer(Point gridOrigin, double bearing, double width, Color foreground, Color background)
        {
            if (!GridLinesLayerExists())
            {
                SetNewGridLinesLayer(foreground, background);
            }
            GridLinesLayer layer = GetGridLinesLayer();
            layer.Update(ViewCoordinatesReal, gridOrigin, bearing, width);
            if (GridLinesChangedEvent != null)
            {
                GridLinesChangedEvent(null, new EventArgs());
            }
        }
        #endregion
        #region AB Lines
        /// <summary>
        /// Switching off removes every AB lines layer, not just the default one.
        /// </summary>
        public bool ShowABLinesLayer
        {
            get { return _showABLinesLayer; }
            set
            {
                if (_showABLinesLayer != value)
                {
                    _showABLinesLayer = value;
                    if (!_showABLinesLayer)
                    {
                        DeleteABLinesLayers();
                    }
                }
            }
        }
        /// <summary>
        /// The getter reads the value from the first AB lines layer only. The setter writes it to
        /// every existing layer, and writes are dropped when none exist.
        /// </summary>
        public bool ShowABLineOffsets
        {
            get
            {
                if (ABLinesLayersExist())
                {
                    foreach(ABLinesLayer layer in GetABLinesLayers())
                    {
                        return layer.ShowABLineOffsets;
                    }
                    return false;
                }
                return false;
            }
            set
            {
                if (ABLinesLayersExist())
                {
                    foreach (ABLinesLayer layer in GetABLinesLayers())
                    {
                        layer.ShowABLineOffsets = value;
                    }
                }
            }
        }
        /// <summary>
        /// True when gridABLinesLayers holds at least one ABLinesLayer child; children of other
        /// types are ignored.
        /// </summary>
        public bool ABLinesLayersExist()
        {
            return gridABLinesLayers.Children.OfType<ABLinesLayer>().Count() > 0;
        }
        public bool ABLinesLayerExists(string name)
        {
            if (GetABLinesLayer(name) == null)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Removes one named layer. ABLinesChangedEvent fires even when no layer had that name.
        /// </summary>
        public void DeleteABLinesLayer(string name)
        {
            ABLinesLayer layer = GetABLinesLayer(name);
            if (layer != null)
            {
                gridABLinesLayers.Children.Remove(layer);
                layer = null;
            }
            if (ABLinesChangedEvent != null)
            {
                ABLinesChangedEvent(null, new EventArgs());
            }
        }
        /// <summary>
        /// Removes every layer returned by GetABLinesLayers. Setting list entries to null changes
        /// only that list, and the event fires even when the list is null or empty.
        /// </summary>
        public void DeleteABLinesLayers()
        {
            List<ABLinesLayer> layers = GetABLinesLayers();
            if (layers != null)
            {
                for (int i = 0; i < layers.Count; i++)
                {
                    if (layers[i] != null)
                    {
                        gridABLinesLayers.Children.Remove(layers[i]);
                        layers[i] = null;
                    }
                }
            }
            if (ABLinesChangedEvent != null)
            {
                ABLinesChangedEvent(null, new EventArgs());
            }
        }
        /// <summary>
        /// Uses _abLinesDefaultLayerName, so this overload and the parameterless ABLinesParameters
        /// address the same layer.
        /// </summary>
        public void SetABLinesLayer(KeyValuePair<Point[], double> aBParameters) 
        {
            SetABLinesLayer(_abLinesDefaultLayerName, aBParameters);
        }
        /// <summary>
        /// The pair carries a point array as its key and a double as its value. The layer is
        /// created on first use and redrawn in the current view before the event fires.
        /// </summary>
        public void SetABLinesLayer(string name, KeyValuePair<Point[], double> aBParameters)
        {
            if (!ABLinesLayerExists(name))
            {
                SetNewABLinesLayer(name);
            }
            ABLinesLayer layer = GetABLinesLayer(name);
            layer.Update(ViewCoordinatesReal, aBParameters);
            if (ABLinesChangedEvent != null)
            {
                ABLinesChangedEvent(null, new EventArgs());
            }
        }
        public KeyValuePair<Point[], double> ABLinesParameters() 
        {
            return ABLinesParameters(_abLinesDefaultLayerName);
        }
        /// <summary>
        /// For a missing layer it returns the default pair, whose Key is null and Value is 0, so
        /// callers must null-check the array before use.
        /// </summary>
        public KeyValuePair<Point[], double> ABLinesParameters(string name)
        {
            if (ABLinesLayerExists(name))
            {
                return GetABLinesLayer(name).ABParameters;
            }
            else
            {
                return new KeyValuePair<Point[], double>();
            }
        }
        
        #endregion
        #region TestStrips
        /// <summary>
        /// Switching off removes the test-strips layer and raises TestStripsChangedEvent.
        /// </summary>
        public bool ShowTestStripsLayer
        {
            get { return _showTestStripsLayer; }
            set
            {
                if (_showTestStripsLayer != value)
                {
                    _showTestStripsLayer = value;
                    if (!_showTestStripsLayer)
                    {
                        DeleteTestStripsLayers();
                    }
                }
            }
        }
        public bool TestStripsLayerExists()
        {
            if (GetTestStripsLayer() == null)
                return false;
            else
                return true;
        }
        public void DeleteTestStripsLayers()
        {
            TestStripsLayer layer = GetTestStripsLayer();
            if (layer != null)
            {
                gridTestStripsLayers.Children.Remove(layer);
                layer = null;
            }
            if (TestStripsChangedEvent != null)
            {
                TestStripsChangedEvent(null, new EventArgs());
            }
        }
        /// <summary>
        /// Creates the layer if needed, redraws it with the given parameters, and raises
        /// TestStripsChangedEvent with a null sender.
        /// </summary>
        public void SetTestStripsLayer(TestStrips testStripsParameters)
        {
            if (!TestStripsLayerExists())
            {
                SetNewTestStripsLayer();
            }
            TestStripsLayer layer = GetTestStripsLayer();
            layer.Update(ViewCoordinatesReal, testStripsParameters);
            if (TestStripsChangedEvent != null)
            {
                TestStripsChangedEvent(null, new EventArgs());
            }
        }
        /// <summary>
        /// Returns a newly constructed TestStrips when no layer exists, otherwise the layer's
        /// TestStripsLayerParameters.
        /// </summary>
        public TestStrips TestStripsParameters() 
        {
            if (!TestStripsLayerExists())
            {
                return new TestStrips();
            }
            TestStripsLayer layer = GetTestStripsLayer();
            return layer.TestStripsLayerParameters;
        }
        #endregion
        #region DraggablePoints
        /// <summary>
        /// Switching off clears all draggable-point layers at once through
        /// DeleteAllDraggablePointsLayers.
        /// </summary>
        public bool ShowDraggablePointsLayer
        {
            get { return _showDraggablePointsLayer; }
            set
            {
                if (_showDraggablePointsLayer != value)
                {
                    _showDraggablePointsLayer = value;
                    if (!_showDraggablePointsLayer)
                    {
                        DeleteAllDraggablePointsLayers();
                    }
                }
            }
        }
        public bool DraggablePointsLayerExists(string name)
        {
            if (GetDraggablePointsLayer(name) == null)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Clears every child of gridDraggablePointsLayers, whatever its type. Unlike removing a
        /// single named layer, it raises no DraggablePointsChangedEvent.
        /// </summary>
        public void DeleteAllDraggablePointsLayers()
        {
            gridDraggablePointsLayers.Children.Clear();
        }
        public void DeleteDraggablePointsLayers(string name)
        {
            DraggablePointsLayer layer = GetDraggablePointsLayer(name);
            if (layer != null)
            {
                gridDraggablePointsLayers.Children.Remove(layer);
                layer = null;
            }
            if (DraggablePointsChangedEvent != null)
            {
                DraggablePointsChangedEvent(null, new EventArgs());
            }
        }
        /// <summary>
        /// Passes movePointWhenDragged true and layerOpacityDuringDrag 1.0.
        /// </summary>
        public void SetDraggablePointsLayer(string name, List<DraggablePoint> draggablePoints, bool pointsAreDraggable)
        {
            SetDraggablePointsLayer(name, draggablePoints, pointsAreDraggable, true, 1.0);
        }
        /// <summary>
        /// Applies the three drag options to the layer before its points are updated.
        /// </summary>
        public void SetDraggablePointsLayer(string name, List<DraggablePoint> draggablePoints, bool pointsAreDraggable, bool movePointWhenDragged, double layerOpacityDuringDrag)
        {
            if (!DraggablePointsLayerExists(name))
            {
                SetNewDraggablePointsLayer(name);
            }
            DraggablePointsLayer layer = GetDraggablePointsLayer(name);
            layer.PointsAreDraggable = pointsAreDraggable;
            layer.MovePointWhenDragged = movePointWhenDragged;
            layer.LayerOpacityDuringDrag = layerOpacityDuringDrag;
            // A view is derived from the points only when no view exists and at least one point is
            // given. An empty list with an empty view leaves ViewCoordinatesReal empty.
            if (ViewCoordinatesReal == Rect.Empty && draggablePoints.Count > 0)
            {
                // Min and max start at the first point, so the loop can begin at index 1.
                double xmin = draggablePoints[0].CenterUtm.X;
                double xmax = draggablePoints[0].CenterUtm.X;
                double ymin = draggablePoints[0].CenterUtm.Y;
                double ymax = draggablePoints[0].CenterUtm.Y;
                if (draggablePoints.Count > 1)
                {
                    for (int i = 1; i < draggablePoints.Count; i++)
                    {
                        xmin = Math.Min(xmin, draggablePoints[i].CenterUtm.X);
                        xmax = Math.Max(xmax, draggablePoints[i].CenterUtm.X);
                        ymin = Math.Min(ymin, draggablePoints[i].CenterUtm.Y);
                        ymax = Math.Max(ymax, draggablePoints[i].CenterUtm.Y);
                    }
                }
                // Pads the box by 10 units on every side. Points at (100,200) and (150,260) give a
                // rectangle from (90,190) sized 70 by 80, and a single point gives a 20 by 20 box
                // around it, so the size is never zero.
                ScaleAndSetViewCoordinatesReal(new Rect(new Point(xmin - 10, ymin - 10), new Size(xmax - xmin + 20, ymax - ymin + 20)));
            }
            layer.Update(ViewCoordinatesReal, draggablePoints);
            if (DraggablePointsChangedEvent != null)
            {
                DraggablePointsChangedEvent(null, new EventArgs());
            }
        }
        /// <summary>
        /// Falls back to the full set path when the layer is missing. Otherwise it applies the drag
        /// options and passes the points to UpdatePointPosition instead of Update, and it never
        /// derives a view.
        /// </summary>
        public void UpdateDraggablePointsLayer(string name, List<DraggablePoint> draggablePoints, bool pointsAreDraggable, bool movePointWhenDragged, double layerOpacityDuringDrag)
        {
            if (!DraggablePointsLayerExists(name))
            {
                SetDraggablePointsLayer(name, draggablePoints, pointsAreDraggable, movePointWhenDragged, layerOpacityDuringDrag);
                return;
            }
            DraggablePointsLayer layer = GetDraggablePointsLayer(name);
            layer.PointsAreDraggable = pointsAreDraggable;
            layer.MovePointWhenDragged = movePointWhenDragged;
            layer.LayerOpacityDuringDrag = layerOpacityDuringDrag;            
            layer.UpdatePointPosition(ViewCoordinatesReal, draggablePoints);
            if (DraggablePointsChangedEvent != null)
            {
                DraggablePointsChangedEvent(null, new EventArgs());
            }
        }
        /// <summary>
        /// Returns an empty list when the named layer is missing, otherwise the layer's
        /// DraggablePoints.
        /// </summary>
        public List<DraggablePoint> DraggablePoints(string name)
        {
            if (!DraggablePointsLayerExists(name))
            {
                return new List<DraggablePoint>();
            }
            DraggablePointsLayer layer = GetDraggablePointsLayer(name);
            return layer.DraggablePoints;
        }
        #endregion
        #region Measurement
        /// <summary>
        /// Switching off removes the measurement layer and raises MeasurementChangedEvent.
        /// </summary>
        public bool ShowMeasurementLayer
        {
            get { return _showMeasurementLayer; }
            set
            {
                if (_showMeasurementLayer != value)
                {
                    _showMeasurementLayer = value;
                    if (!_showMeasurementLayer)
                    {
                        DeleteMeasurementLayer();
                    }
                }
            }
        }        
        public bool MeasurementLayerExists()
        {
            if (GetMeasurementLayer() == null)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Creates the layer on first use, redraws it from the coordinates in the current view, and
        /// raises MeasurementChangedEvent with this as sender.
        /// </summary>
        public void SetMeasurementLayer(List<Point> measurementCoordinatesReal)
        {
            if (!MeasurementLayerExists())
            {
                SetNewMeasurementLayer();
            }
            MeasurementLayer layer = GetMeasurementLayer();
            layer.Update(ViewCoordinatesReal, measurementCoordinatesReal);
            if (MeasurementChangedEvent != null)
            {
                MeasurementChangedEvent(this, new EventArgs());
            }
        }
        /// <summary>
        /// Raises MeasurementChangedEvent even when no layer was present.
        /// </summary>
        public void DeleteMeasurementLayer()
        {
            MeasurementLayer layer = GetMeasurementLayer();
            if (layer != null)
            {
                gridMeasurementLayers.Children.Remove(layer);
                layer = null;
            }
            if (MeasurementChangedEvent != null)
            {
                MeasurementChangedEvent(this, new EventArgs());
            }
        }
        #endregion
    }
}
