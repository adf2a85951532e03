/*
 * Keeps the map control's layers: finds them by name, redraws them against the current view
 * rectangle, changes that rectangle by zooming, and adds, deletes, reorders and draws shapes on
 * them. Raster, drawing and vector layers live in the ListOf… collections, while crosshairs,
 * selection, measurement, grid-line, AB-line, test-strip and draggable-point layers are children
 * of dedicated grids. Lookups return null when nothing matches, so callers either check an …Exists
 * method first or test for null. Changes to a collection raise OnPropertyChanged with that
 * collection's name. The shape setters create a missing drawing layer, then redraw it with
 * ViewCoordinatesReal and the gridView size.
 */
using Mapper.HelperCode;
using Mapper.Layers;
using MapLib;
using Microsoft.Win32;
using Shapes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mapper
{
    public partial class MapControl : UserControl, INotifyPropertyChanged
    {
        #region Get the proper layers
        /// <summary>
        /// Copies ListOfVectorLayers into a new list, so a loop over the result is unaffected if
        /// the original collection changes during the loop.
        /// </summary>
        private List<VectorLayer> GetAllVectorLayers()
        {
            List<VectorLayer> lret = new List<VectorLayer>();

            var vectorLayers = from i in ListOfVectorLayers
                               select i;
            foreach (VectorLayer il in vectorLayers)
            {
                lret.Add(il);
            }
            return lret;
        }

        /// <summary>
        /// Returns the first drawing layer whose LayerName matches exactly (case-sensitive), or
        /// null if none does; the check inside the loop repeats the where filter.
        /// </summary>
        private LayerImageVector GetLayerImageVector(string name)
        {
            var drawingLayers = from i in ListOfDrawingLayers
                                where i.LayerName == name
                                select i;
            foreach (LayerImageVector il in drawingLayers)
            {
                if (il.LayerName == name) { return il; }
            }
            return null;
        }

        private List<LayerImageVector> GetAllLayerImageVector()
        {
            List<LayerImageVector> lret = new List<LayerImageVector>();

            var drawingLayers = from i in ListOfDrawingLayers
                                select i;
            foreach (LayerImageVector il in drawingLayers)
            {
                lret.Add(il);
            }
            return lret;
        }

        private LayerRaster GetLayerRaster(string name)
        {
            var rasterLayers = from i in ListOfRasterLayers
                               where i.LayerName == name
                               select i;
            foreach (LayerRaster il in rasterLayers)
            {
                if (il.LayerName == name) { return il; }
            }
            return null;
        }

        /// <summary>
        /// Counts positions in ListOfRasterLayers until the first layer named name; for layers A,
        /// B, C and name "C" it returns 2, and for an unknown name it returns -1.
        /// </summary>
        private int GetLayerRasterIndex(string name)
        {
            int ret = 0;

            foreach (LayerRaster il in ListOfRasterLayers)
            {
                if (il.LayerName == name) { return ret; }
                ret++;
            }
            return -1;
        }

        /// <summary>
        /// Snapshot of the raster layers, used by RedrawAllRasterLayers.
        /// </summary>
        private List<LayerRaster> GetAllLayerRaster()
        {
            List<LayerRaster> lret = new List<LayerRaster>();

            var rasterLayers = from i in ListOfRasterLayers
                               select i;
            foreach (LayerRaster il in rasterLayers)
            {
                lret.Add(il);
            }
            return lret;
        }

        /// <summary>
        /// Matches on the Name property rather than LayerName, so only a child of
        /// gridCrosshairsLayers named exactly "CrosshairsLayer" is found; the single-layer getters
        /// below follow the same pattern with their own grid and name.
        /// </summary>
        private CrosshairsLayer GetLayerImageCrosshairs()
        {
            string sLayerName = "CrosshairsLayer";
            var crosshairsLayers = from i in gridCrosshairsLayers.Children.OfType<CrosshairsLayer>()
                                   where i.Name == sLayerName
                                   select i;
            foreach (CrosshairsLayer il in crosshairsLayers)
            {
                if (il.Name == sLayerName) { return il; }
            }
            return null;
        }

        private InspectionAreaLayer GetLayerImageInspectionArea()
        {
            string sLayerName = "InspectionAreaLayer";
            var inspectionAreaLayers = from i in gridInspectionAreaLayers.Children.OfType<InspectionAreaLayer>()
                                       where i.Name == sLayerName
                                       select i;
            foreach (InspectionAreaLayer il in inspectionAreaLayers)
            {
                if (il.Name == sLayerName) { return il; }
            }
            return null;
        }

        private SelectionLayer GetSelectionLayer()
        {
            string sLayerName = "SelectionLayer";
            var selectionLayers = from i in gridSelectionLayers.Children.OfType<SelectionLayer>()
                                  where i.Name == sLayerName
                                  select i;
            foreach (SelectionLayer il in selectionLayers)
            {
                if (il.Name == sLayerName) { return il; }
            }
            return null;
        }

        private TemporaryDrawPathLayer GetTemporaryDrawPathLayer()
        {
            string sLayerName = "TemporaryDrawPathLayer";
            var temporaryDrawPathLayers = from i in gridTemporaryDrawPathLayers.Children.OfType<TemporaryDrawPathLayer>()
                                          where i.Name == sLayerName
                                          select i;
            foreach (TemporaryDrawPathLayer il in temporaryDrawPathLayers)
            {
                if (il.Name == sLayerName) { return il; }
            }
            return null;
        }

        private DrawPathLayer GetDrawPathLayer()
        {
            string sLayerName = "DrawPathLayer";
            var drawPathLayers = from i in gridDrawPathLayers.Children.OfType<DrawPathLayer>()
                                 where i.Name == sLayerName
                                 select i;
            foreach (DrawPathLayer il in drawPathLayers)
            {
                if (il.Name == sLayerName) { return il; }
            }
            return null;
        }

        private MeasurementLayer GetMeasurementLayer()
        {
            string sLayerName = "MeasurementLayer";
            var measurementLayers = from i in gridMeasurementLayers.Children.OfType<MeasurementLayer>()
                                    where i.Name == sLayerName
                                    select i;
            foreach (MeasurementLayer il in measurementLayers)
            {
                if (il.Name == sLayerName) { return il; }
            }
            return null;
        }

        private GridLinesLayer GetGridLinesLayer()
        {
            string sLayerName = "GridLinesLayer";
            var gridLayers = from i in gridGridLinesLayers.Children.OfType<GridLinesLayer>()
                             where i.Name == sLayerName
                             select i;
            foreach (GridLinesLayer il in gridLayers)
            {
                if (il.Name == sLayerName) { return il; }
            }
            return null;
        }

        /// <summary>
        /// Uses _abLinesDefaultLayerName when no name is given.
        /// </summary>
        private ABLinesLayer GetABLinesLayer()
        {
            return GetABLinesLayer(_abLinesDefaultLayerName);
        }

        /// <summary>
        /// Compares upper-invariant forms, so "abc" finds a layer named "ABC"; because each
        /// candidate's LayerName and name are uppercased, neither may be null when any ABLinesLayer
        /// is present.
        /// </summary>
        private ABLinesLayer GetABLinesLayer(string name)
        {
            var gridLayers = from i in gridABLinesLayers.Children.OfType<ABLinesLayer>()
                             where i.LayerName.ToUpperInvariant() == name.ToUpperInvariant()
                             select i;
            foreach (ABLinesLayer il in gridLayers)
            {
                if (il.LayerName.ToUpperInvariant() == name.ToUpperInvariant()) { return il; }
            }
            return null;
        }

        /// <summary>
        /// Unlike the single getters, returns every ABLinesLayer child, with no name filter.
        /// </summary>
        private List<ABLinesLayer> GetABLinesLayers()
        {
            return gridABLinesLayers.Children.OfType<ABLinesLayer>().ToList();
        }

        private TestStripsLayer GetTestStripsLayer()
        {
            string sLayerName = "TestStripsLayer";
            var gridLayers = from i in gridTestStripsLayers.Children.OfType<TestStripsLayer>()
                             where i.Name == sLayerName
                             select i;
            foreach (TestStripsLayer il in gridLayers)
            {
                if (il.Name == sLayerName) { return il; }
            }
            return null;
        }

        /// <summary>
        /// Matches LayerName case-sensitively, unlike the AB-lines lookup.
        /// </summary>
        private DraggablePointsLayer GetDraggablePointsLayer(string name)
        {
            var gridLayers = from i in gridDraggablePointsLayers.Children.OfType<DraggablePointsLayer>()
                             where i.LayerName == name
                             select i;
            foreach (DraggablePointsLayer il in gridLayers)
            {
                if (il.LayerName == name) { return il; }
            }
            return null;
        }


        #endregion

        #region Update various layers

        /// <summary>
        /// Redraws every kind of layer against the current ViewCoordinatesReal; callers that change
        /// the view extent use this to bring all layers in line.
        /// </summary>
        private void RedrawAllLayers()
        {
            RedrawAllImageVectorLayers();
            RedrawAllInteractiveVectorLayers();
            RedrawAllVectorLayers();
            RedrawAllRasterLayers();
            RedrawAllSelectionLayers();
            RedrawAllMeasurementLayers();
            RedrawAllGridLinesLayers();
            RedrawAllABLinesLayers();
            RedrawAllDrawPathLayers();
            RedrawAllTestStripsLayers();
            RedrawAllDraggablePointsLayers();
        }

        private void RedrawAllImageVectorLayers()
        {
            List<LayerImageVector> layerImageVectors = GetAllLayerImageVector();
            // Image-vector layers also receive the control's own ActualWidth and ActualHeight and
            // a true flag, whereas the shape setters below pass the gridView size and no flag.
            foreach (LayerImageVector i in layerImageVectors) { i.Update(ViewCoordinatesReal, new Size(ActualWidth, ActualHeight), true); }
        }

        private void RedrawAllInteractiveVectorLayers()
        {
            List<InteractiveVectorLayer> layers = GetAllInteractiveVectorLayers();
            foreach (InteractiveVectorLayer i in layers) { i.Update(ViewCoordinatesReal); }
        }

        private void RedrawAllVectorLayers()
        {
            List<VectorLayer> layers = GetAllVectorLayers();
            foreach (VectorLayer i in layers) { i.Update(ViewCoordinatesReal); }
        }

        private void RedrawAllRasterLayers()
        {
            List<LayerRaster> layerRasters = GetAllLayerRaster();
            foreach (LayerRaster i in layerRasters) { i.Update(ViewCoordinatesReal); }
        }

        private void RedrawAllSelectionLayers()
        {
            // The guard keeps the redraw from calling Update on the null that GetSelectionLayer
            // returns when the layer is absent; the other single-layer redraws below use the same
            // guard.
            if (SelectionLayerExists())
            {
                SelectionLayer layer = GetSelectionLayer();
                layer.Update(ViewCoordinatesReal);
            }
        }

        private void RedrawAllMeasurementLayers()
        {
            if (MeasurementLayerExists())
            {
                MeasurementLayer layer = GetMeasurementLayer();
                layer.Update(ViewCoordinatesReal);
            }
        }

        private void RedrawAllGridLinesLayers()
        {
            if (GridLinesLayerExists())
            {
                GridLinesLayer layer = GetGridLinesLayer();
                layer.Update(ViewCoordinatesReal);
            }
        }

        private void RedrawAllABLinesLayers()
        {
            // All AB-lines layers are redrawn, not only the default one.
            if (ABLinesLayersExist())
            {
                List<ABLinesLayer> layers = GetABLinesLayers();
                foreach (ABLinesLayer i in layers) { i.Update(ViewCoordinatesReal); }
            }
        }

        private void RedrawAllDrawPathLayers()
        {
            if (DrawPathLayerExists())
            {
                DrawPathLayer layer = GetDrawPathLayer();
                layer.Update(ViewCoordinatesReal);
            }
        }

        private void RedrawAllTestStripsLayers()
        {
            if (TestStripsLayerExists())
            {
                TestStripsLayer layer = GetTestStripsLayer();
                layer.Update(ViewCoordinatesReal);
            }
        }

        private void RedrawAllDraggablePointsLayers()
        {
            // Needs no existence check, because looping over an empty set of children does
            // nothing.
            var gridLayers = from i in gridDraggablePointsLayers.Children.OfType<DraggablePointsLayer>()
                             select i;
            foreach (DraggablePointsLayer il in gridLayers)
            {
                il.Update(ViewCoordinatesReal);
            }
        }
        #endregion

        #region Parameter Imports and Exports

        public void ZoomToFullExtent()
        {
            // Forces a layout pass before the bounding rectangle of all layers is computed and
            // assigned to the view; the extent is then written to the console.
            UpdateLayout();
            ViewCoordinatesReal = BoundingCoordsOfAllLayers();
            Console.WriteLine("ZoomToFullExtent() 2 " + ViewCoordinatesReal.ToString());
        }

        public void ZoomToFullExtent(string name)
        {
            // Fits the view to a single named layer; here the layout pass runs after the view is
            // set.
            ViewCoordinatesReal = BoundingCoordsOfLayer(name);
            UpdateLayout();
        }

        public void ZoomToFullExtentWild(string sLayerNameKeyStart)
        {
            // Unlike the other overloads, no layout pass is forced here.
            ViewCoordinatesReal = BoundingCoordsOfLayersWild(sLayerNameKeyStart);
        }

        /// <summary>
        /// Halves or doubles the view rectangle while keeping currPointD at the same relative
        /// position. Zooming in from X=0, Width=1000 at point X=400 gives X = 400 - 400/2 = 200 and
        /// Width = 500, and the point stays at 40% across. Only the width-per-pixel ratio limits
        /// the zoom, never the height.
        /// </summary>
        public void ZoomMapWindowIn(Point currPointD, bool zoomIn)
        {
            bool zoomInCode = true;
            Rect viewLimits = new Rect(ViewCoordinatesReal.Location, ViewCoordinatesReal.Size);

            if (!zoomIn)
            {
                // Zoom out stops once the view spans 100 or more map units per pixel; if
                // ActualWidth is 0 the ratio is infinite and zoom out is skipped.
                if ((viewLimits.Width / (double)ActualWidth) < 100)
                {
                    viewLimits.X = currPointD.X - (currPointD.X - viewLimits.X) * 2;
                    // Same as X with the sign rearranged: Y = p - (p - Y) * 2.
                    viewLimits.Y = currPointD.Y + (viewLimits.Y - currPointD.Y) * 2;
                    viewLimits.Width = viewLimits.Width * 2;
                    viewLimits.Height = viewLimits.Height * 2;
                }
            }
            else
            {
                // In this branch zoomIn is true, so this comparison with zoomInCode always holds.
                if (zoomIn == zoomInCode)
                {
                    // Zoom in stops at 0.0025 map units per pixel or below; with ActualWidth 0 the
                    // infinite ratio still lets it proceed.
                    if ((viewLimits.Width / (double)ActualWidth) > 0.0025)
                    {
                        viewLimits.X = currPointD.X - (currPointD.X - viewLimits.X) / 2;
                        viewLimits.Y = currPointD.Y - (currPointD.Y - viewLimits.Y) / 2;
                        viewLimits.Width = viewLimits.Width / 2;
                        viewLimits.Height = viewLimits.Height / 2;
                    }
                }
            }
            // set the new limits 
            ViewCoordinatesReal = viewLimits;
        }

        #endregion

        #region Layers
        /// <summary>
        /// Clears the raster, drawing, selection, vector, grid-line, AB-line, test-strip and
        /// draggable-point layers, then forces a garbage collection. Measurement, draw-path,
        /// crosshairs and inspection-area layers are not among those removed here.
        /// </summary>
        public void DeleteAllLayers()
        {
            // delete all raster layers
            DeleteAllRasterLayers();
            // delete the drawing layers
            DeleteAllDrawingLayers();
            // delete the selection layer
            DeleteSelectionLayer();
            // delete the interactive vector layers
            DeleteAllInteractiveVectorLayers();
            // delete the vector layers
            DeleteAllVectorLayers();
            // delete the gridlines layer
            DeleteGridLinesLayers();
            // delete the ablines layer
            DeleteABLinesLayers();
            // delete the testline layer
            DeleteTestStripsLayers();
            DeleteAllDraggablePointsLayers();
            GC.Collect();
        }

        /// <summary>
        /// Checks for the name among the drawing layers, then sets the hidden flag on the entry
        /// with the same key in slMapLayers, writes it back and refreshes the view; an unknown name
        /// does nothing.
        /// </summary>
        public void HideLayer(string sLayerNameKey, bool hide)
        {
            if (DrawingLayerExists(sLayerNameKey))
            {
                MapLayer mapLayer = (MapLayer)slMapLayers[sLayerNameKey];
                mapLayer.IsHidden = hide;
                slMapLayers[sLayerNameKey] = mapLayer;
                RefreshView();
                mapLayer = null;
            }
        }

        public void SelectBackgroundImage()
        {
            // Configure open file dialog box
            var dlg = new OpenFileDialog();
            dlg.InitialDirectory = ".";
            // Only .jpg files are offered, and the chosen path is lowercased before it is loaded.
            dlg.Filter = "jpg files (*.jpg)|*.jpg";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            // Configure the dialog box
            dlg.Title = "Load background image";
            // Show open file dialog box
            bool? result = dlg.ShowDialog();
            // Process open file dialog box results
            if (result.GetValueOrDefault() && result.HasValue)
            {
                // Open document
                SetBackgroundImageFile(dlg.FileName.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Returns the status string from SetBackgroundImageFile, then recomputes the map window
        /// coordinates.
        /// </summary>
        public string SetBackgroundImage(string sFileName)
        {
            string rc = SetBackgroundImageFile(sFileName);
            UpdateMapWindowCoords();
            return rc;
        }

        /// <summary>
        /// Searches raster, then drawing, then interactive-vector, then vector layers and stops at
        /// the first match, so a name used in several kinds changes only the earliest; an unknown
        /// name changes nothing.
        /// </summary>
        public void SetLayerOpacity(string name, double opacity)
        {
            LayerRaster lr = GetLayerRaster(name);
            if (lr != null) { lr.Opacity = opacity; return; }
            LayerImageVector lv = GetLayerImageVector(name);
            if (lv != null) { lv.Opacity = opacity; return; }
            InteractiveVectorLayer iv = GetInteractiveVectorLayer(name);
            if (iv != null) { iv.Opacity = opacity; return; }
            VectorLayer vl = GetVectorLayer(name);
            if (vl != null) { vl.Opacity = opacity; return; }
        }

        public void SetGridLinesLayerOpacity(double opacity)
        {
            if (GridLinesLayerExists())
            {
                GridLinesLayer gl = GetGridLinesLayer();
                gl.Opacity = opacity;
            }
        }

        /// <summary>
        /// Looks the name up case-insensitively through GetABLinesLayer; does nothing if no layer
        /// matches.
        /// </summary>
        public void SetABLinesLayerOpacity(string name, double opacity)
        {
            if (ABLinesLayerExists(name))
            {
                ABLinesLayer gl = GetABLinesLayer(name);
                gl.Opacity = opacity;
            }
        }

        /// <summary>
        /// Applies one opacity to every AB-lines layer.
        /// </summary>
        public void SetABLinesLayerOpacity(double opacity)
        {
            if (ABLinesLayersExist())
            {
                List<ABLinesLayer> gls = GetABLinesLayers();
                foreach (ABLinesLayer gl in gls)
                {
                    gl.Opacity = opacity;
                }
            }
        }

        #endregion

        #region RasterLayer
        public string AddRasterLayer(string name)
        {
            // Passes 999999 as the insertion index to SetNewRasterLayer, the same value the
            // three-argument AddRasterData uses.
            return AddRasterLayer(name, 999999);
        }

        public string AddRasterLayer(string name, int insertIndex)
        {
            return SetNewRasterLayer(name, insertIndex);
        }

        public bool RasterLayerExists(string name)
        {
            return (GetLayerRaster(name) != null);
        }

        /// <summary>
        /// Removes only the first layer with this name, and raises the change notification only
        /// when one was found.
        /// </summary>
        public void DeleteRasterLayer(string name)
        {
            LayerRaster lr = GetLayerRaster(name);
            if (lr != null)
            {
                ListOfRasterLayers.Remove(lr);
                OnPropertyChanged("ListOfRasterLayers");
            }
        }

        public void DeleteAllRasterLayers()
        {
            ListOfRasterLayers.Clear();
            OnPropertyChanged("ListOfRasterLayers");
        }

        /// <summary>
        /// An existing layer keeps its current position and only gets new data and a redraw; a new
        /// layer goes through the indexed overload with 999999.
        /// </summary>
        public void AddRasterData(string name, Rect coordsReal, ImageSource bitmap)
        {
            if (RasterLayerExists(name))
            {
                int currentRasterLayerIndex = GetLayerRasterIndex(name);
                LayerRaster rasterLayer = GetLayerRaster(name);
                rasterLayer.SetRasterData(coordsReal, bitmap);
                rasterLayer.Update(ViewCoordinatesReal);
            }
            else
            {
                AddRasterData(name, coordsReal, bitmap, 999999);
            }
        }


        /// <summary>
        /// Creates the layer at insertIndex if it is missing; otherwise it moves the layer when its
        /// index differs, so the layer's data is always set on a layer at the requested position.
        /// </summary>
        public void AddRasterData(string name, Rect coordsReal, ImageSource bitmap, int insertIndex)
        {
            int currentInsertIndex;
            // if the layer dones't exist, add it
            if (!RasterLayerExists(name))
            {
                AddRasterLayer(name, insertIndex);
            }
            else
            {
                // if the layer exists, make sure it's in the correct order
                currentInsertIndex = GetLayerRasterIndex(name);
                if (currentInsertIndex != insertIndex) { MoveRasterLayerByIndex(name, insertIndex); }
            }
            LayerRaster rasterLayer = GetLayerRaster(name);

            rasterLayer.SetRasterData(coordsReal, bitmap);
            rasterLayer.Update(ViewCoordinatesReal);
        }

        /// <summary>
        /// Always deletes and re-adds the layer, so its position comes only from the priority. Top
        /// uses the count taken after deletion and Bottom uses 0. Otherwise an empty list gives 0,
        /// a single layer gives 1 (the same as Top), and three layers give 2 rather than Top's 3.
        /// </summary>
        public void AddRasterData(string name, Rect coordsReal, ImageSource bitmap, LayerPriorities layerPriority)
        {
            if (RasterLayerExists(name))
            {
                DeleteRasterLayer(name);
            }

            int nOfLayers = ListOfRasterLayers.Count;
            switch (layerPriority)
            {
                case LayerPriorities.Top:
                    AddRasterLayer(name, nOfLayers);
                    break;

                case LayerPriorities.Bottom:
                    AddRasterLayer(name, 0);
                    break;

                default:
                    if (nOfLayers == 0)
                    {
                        AddRasterLayer(name, 0);
                    }
                    else if (nOfLayers == 1)
                    {
                        AddRasterLayer(name, 1);
                    }
                    else
                    {
                        AddRasterLayer(name, nOfLayers - 1);
                    }
                    break;
            }
            // 
            LayerRaster rasterLayer = GetLayerRaster(name);

            rasterLayer.SetRasterData(coordsReal, bitmap);
            rasterLayer.Update(ViewCoordinatesReal);
        }

        public void AddRasterStore(RasterStore rasterStore)
        {
            // The UTM zone values on the control are overwritten by those of each store added.
            UTMNS = rasterStore.UTMNS;
            UTMZone = rasterStore.UTMZone;
            // Thematic colors are used when the discrete color tables check passes for this store,
            // and continuous colors otherwise; the envelope becomes the raster's map rectangle.
            if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore))
            {
                AddRasterData(rasterStore.RasterName, rasterStore.Envelope, BitmapHelpers.CreateBitmapUsingThematicColors(rasterStore));
            }
            else
            {
                AddRasterData(rasterStore.RasterName, rasterStore.Envelope, BitmapHelpers.CreateBitmapUsingContinuousColors(rasterStore));
            }
        }

        /// <summary>
        /// Returns the index unchanged when the layer is missing (-1) or already last. For four
        /// layers with the name at index 1, it is removed, leaving three, reinserted at index 3,
        /// and 3 is returned.
        /// </summary>
        public int MoveRasterLayerToTop(string name)
        {
            int currentRasterLayerIndex = GetLayerRasterIndex(name);
            if (currentRasterLayerIndex < 0 ||
                currentRasterLayerIndex >= (ListOfRasterLayers.Count - 1)) { return currentRasterLayerIndex; }
            LayerRaster rasterLayer = ListOfRasterLayers[currentRasterLayerIndex];
            ListOfRasterLayers.Remove(rasterLayer);
            SetNewRasterLayer(rasterLayer, ListOfRasterLayers.Count);
            return (ListOfRasterLayers.Count - 1);
        }

        #endregion

        #region InteractiveVectorLayer
        public string AddInteractiveVectorLayer(string layerName)
        {
            return SetNewInteractiveVectorLayer(layerName);
        }

        /// <summary>
        /// True when GetInteractiveVectorLayer finds a layer with this name.
        /// </summary>
        public bool InteractiveVectorLayerExists(string layerName)
        {
            return (GetInteractiveVectorLayer(layerName) != null);
        }

        /// <summary>
        /// Removes the matching layer if present and notifies bindings of
        /// ListOfInteractiveVectorLayers.
        /// </summary>
        public void DeleteInteractiveVectorLayer(string layerName)
        {
            InteractiveVectorLayer ivl = GetInteractiveVectorLayer(layerName);
            if (ivl != null)
            {
                ListOfInteractiveVectorLayers.Remove(ivl);
                OnPropertyChanged("ListOfInteractiveVectorLayers");
            }
        }

        public void DeleteAllInteractiveVectorLayers()
        {
            ListOfInteractiveVectorLayers.Clear();
            OnPropertyChanged("ListOfInteractiveVectorLayers");
        }
        #endregion

        #region VectorLayer
        /// <summary>
        /// Returns the string produced by SetNewVectorLayer.
        /// </summary>
        public string AddVectorLayer(string layerName)
        {
            return SetNewVectorLayer(layerName);
        }

        public bool VectorLayerExists(string layerName)
        {
            return (GetVectorLayer(layerName) != null);
        }

        /// <summary>
        /// Removes the matching vector layer if present; an unknown name raises no notification.
        /// </summary>
        public void DeleteVectorLayer(string layerName)
        {
            VectorLayer vl = GetVectorLayer(layerName);
            if (vl != null)
            {
                ListOfVectorLayers.Remove(vl);
                OnPropertyChanged("ListOfVectorLayers");
            }
        }

        public void DeleteAllVectorLayers()
        {
            ListOfVectorLayers.Clear();
            OnPropertyChanged("ListOfVectorLayers");
        }
        #endregion

        #region Image Vectors Layers
        /// <summary>
        /// Returns the string produced by SetNewDrawingLayer.
        /// </summary>
        public string AddDrawingLayer(string drawingLayerName)
        {
            string rc = SetNewDrawingLayer(drawingLayerName);
            return rc;
        }

        public bool DrawingLayerExists(string name)
        {
            return (GetLayerImageVector(name) != null);
        }

        /// <summary>
        /// Removes the first drawing layer with this name and notifies bindings of
        /// ListOfDrawingLayers.
        /// </summary>
        public void DeleteDrawingLayer(string drawingLayerName)
        {
            LayerImageVector li = GetLayerImageVector(drawingLayerName);
            if (li != null)
            {
                ListOfDrawingLayers.Remove(li);
                OnPropertyChanged("ListOfDrawingLayers");
            }
        }

        public void DeleteAllDrawingLayers()
        {
            ListOfDrawingLayers.Clear();
            OnPropertyChanged("ListOfDrawingLayers");
        }

        /// <summary>
        /// A missing layer makes this a no-op through the null-conditional call; unlike
        /// DeleteShape, nothing is redrawn after clearing.
        /// </summary>
        public void ClearDrawingLayer(string drawingLayerName)
        {
            LayerImageVector li = GetLayerImageVector(drawingLayerName);
            li?.DeleteAllShapes();
        }

        /// <summary>
        /// Redraws only when a shape was actually removed, using the gridView size rather than the
        /// control's.
        /// </summary>
        public void DeleteShape(string drawingLayerName, string name)
        {
            if (DrawingLayerExists(drawingLayerName))
            {
                LayerImageVector li = GetLayerImageVector(drawingLayerName);
                if (li.ShapeExists(name))
                {
                    li.DeleteShape(name);
                    li.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
                }
            }
        }

        /// <summary>
        /// False when either the layer or the shape is missing.
        /// </summary>
        public bool ShapeExists(string drawingLayerName, string name)
        {
            if (DrawingLayerExists(drawingLayerName))
            {
                LayerImageVector li = GetLayerImageVector(drawingLayerName);
                return (li.ShapeExists(name));
            }
            return false;
        }

        /// <summary>
        /// The layer is created first if missing, so the lookup that follows is expected to find
        /// it; the text is then set and the layer redrawn at the current view.
        /// </summary>
        public void SetText(string drawingLayerName, string name, Point location, string text, Color color)
        {
            // check if the layer exists & add if it doesn't 
            if (!DrawingLayerExists(drawingLayerName))
            {
                AddDrawingLayer(drawingLayerName);
            }
            LayerImageVector li = GetLayerImageVector(drawingLayerName);
            li.SetText(name, location, text, color);
            li.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }

        /// <summary>
        /// Same create-then-draw sequence as SetText, adding a list of texts in one call before a
        /// single redraw.
        /// </summary>
        public void SetTexts(string drawingLayerName, List<ShapeText> texts)
        {
            // check if the layer exists & add if it doesn't 
            if (!DrawingLayerExists(drawingLayerName))
            {
                AddDrawingLayer(drawingLayerName);
            }
            LayerImageVector li = GetLayerImageVector(drawingLayerName);
            li.SetTexts(texts);
            li.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }

        /// <summary>
        /// Same create-then-draw sequence for a box shape.
        /// </summary>
        public void SetBox(string drawingLayerName, ShapeBox box)
        {
            // check if the layer exists & add if it doesn't 
            if (!DrawingLayerExists(drawingLayerName))
            {
                AddDrawingLayer(drawingLayerName);
            }
            LayerImageVector li = GetLayerImageVector(drawingLayerName);
            li.SetBox(box);
            li.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }

        public void SetCircle(string drawingLayerName, string name, Point center, double radius, Color color)
        {
            // check if the layer exists & add if it doesn't 
            if (!DrawingLayerExists(drawingLayerName))
            {
                AddDrawingLayer(drawingLayerName);
            }
            LayerImageVector li = GetLayerImageVector(drawingLayerName);

            // Wraps the color in a new SolidColorBrush and the parts in a ShapeCircle carrying the
            // given name.
            li.SetCircle(new ShapeCircle(center, radius, new SolidColorBrush(color), name));
            li.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }

        public void SetCircle(string drawingLayerName, ShapeCircle shapeCircle)
        {
            // check if the layer exists & add if it doesn't 
            if (!DrawingLayerExists(drawingLayerName))
            {
                AddDrawingLayer(drawingLayerName);
            }
            LayerImageVector li = GetLayerImageVector(drawingLayerName);

            li.SetCircle(shapeCircle);
            // Only this overload forces a gridView layout pass before reading its ActualWidth and
            // ActualHeight for the redraw.
            gridView.UpdateLayout();
            li.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }

        /// <summary>
        /// Same create-then-draw sequence for a circle arc, without the extra layout pass.
        /// </summary>
        public void SetCircleArc(string drawingLayerName, ShapeCircleArc shapeCircleArc)
        {
            // check if the layer exists & add if it doesn't 
            if (!DrawingLayerExists(drawingLayerName))
            {
                AddDrawingLayer(drawingLayerName);
            }
            LayerImageVector li = GetLayerImageVector(drawingLayerName);

            li.SetCircleArc(shapeCircleArc);
            li.Update(ViewCoordinatesReal, new Size(gridView.ActualWidth, gridView.ActualHeight));
        }

        #endregion

    }
}
