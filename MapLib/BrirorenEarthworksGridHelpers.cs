/*
 * Writes elevation, plane-of-best-fit and cut/fill grid layers into one XML file, and adds or
 * subtracts pairs of grid layers over their shared area. The dialog-based export checks that at
 * most one of the three layers is null, asks for a path, then hands over to the filename-based
 * export. That export rounds each present layer to three decimals, stores it in a
 * BrirorenEarthworksGrid and serializes it with XmlSerializer, reporting the outcome in a message
 * box and as a bool. The add and subtract methods crop both inputs to the overlap of their extents
 * and combine cells only where neither input holds its null value.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Win32;
using CommonLib.HelperCode;


namespace MapLib
{
    public class BrirorenEarthworksGridHelpers
    {
        /// <summary>
        /// This function creates the XML that is saved to a file.
        /// </summary>
        public static bool ExportBrirorenEarthworksGrid(string outputFolder, SerializableGridLayer elevationGrid, SerializableGridLayer cutFillGrid)
        {
            // Two-grid form: passing null for the plane-of-best-fit layer means both given layers
            // must be non-null to pass the null-count check.
            return ExportBrirorenEarthworksGrid(outputFolder, elevationGrid, null, cutFillGrid);
        }

        public static bool ExportBrirorenEarthworksGrid(string outputFolder, SerializableGridLayer elevationGrid, SerializableGridLayer planeOfBestFitGrid, SerializableGridLayer cutFillGrid)
        {
            bool retVal = false;
            // The list always has three entries, so the count here is 0 to 3 and never -1.
            int countOfGridsThatAreNull = GridIsNullCount(new List<SerializableGridLayer> { elevationGrid, planeOfBestFitGrid, cutFillGrid });

            //Only one or less layers can be null
            if (countOfGridsThatAreNull > 1)
            {
                MessageBox.Show("There are insufficient layers available to create a BRIROREN Earthworks Grid file!");
                return false;
            }

            // Configure save file dialog box 
            SaveFileDialog dlg = new SaveFileDialog();
            // The suggested name carries the same extension as the filter, and RestoreDirectory
            // puts the process's current directory back after the dialog closes.
            string filename = "BRIROREN Earthworks.BrirorenEarthworksGrid";
            dlg.Filter = "BRIROREN Earthworks grid (*.BrirorenEarthworksGrid)|*.BrirorenEarthworksGrid";
            dlg.RestoreDirectory = true;
            dlg.InitialDirectory = outputFolder;
            dlg.FileName = filename;
            // ShowDialog returns a nullable bool; only an explicit true (a path was confirmed)
            // continues, so cancelling returns false without writing anything.
            if (dlg.ShowDialog() == true)
            {
                return ExportBrirorenEarthworksGridUsingFilename(dlg.FileName, elevationGrid, planeOfBestFitGrid, cutFillGrid);
            }
            return retVal;
        }

        public static bool ExportBrirorenEarthworksGridUsingFilename(string filename, SerializableGridLayer elevationGrid, SerializableGridLayer cutFillGrid)
        {
            return ExportBrirorenEarthworksGridUsingFilename(filename, elevationGrid, null, cutFillGrid);
        }
       
        public static bool ExportBrirorenEarthworksGridUsingFilename(string filename, SerializableGridLayer elevationGrid, SerializableGridLayer planeOfBestFitGrid, SerializableGridLayer cutFillGrid)
        {
            bool retVal = false;
            int countOfGridsThatAreNull = GridIsNullCount(new List<SerializableGridLayer> { elevationGrid, planeOfBestFitGrid, cutFillGrid });

            //Only one or less layers can be null
            if (countOfGridsThatAreNull > 1)
            {
                MessageBox.Show("There are insufficient layers available to create a BRIROREN Earthworks Grid file!");
                return false;
            }
            try
            {
                // The existing file is removed before writing; if the delete or any later step
                // throws, the catch shows the message and returns false, and by then the old file
                // may already be gone.
                if (File.Exists(filename))
                    File.Delete(filename);

                BrirorenEarthworksGrid briroren = new BrirorenEarthworksGrid();

                // The null-count check leaves at most one null layer, so each branch names the
                // single missing one and the other two are known to be non-null; the property for
                // the missing layer is left unassigned.
                if (elevationGrid == null)
                {
                    // RoundGridValues replaces the Grid of the layer it receives and returns that
                    // same object, so the caller's layers end up rounded to three decimals too.
                    briroren.PlaneOfBestFitGrid = RoundGridValues(planeOfBestFitGrid, 3);
                    briroren.CutFillGrid = RoundGridValues(cutFillGrid, 3);
                }
                else if (planeOfBestFitGrid == null)
                {
                    briroren.ElevationGrid = RoundGridValues(elevationGrid, 3);
                    briroren.CutFillGrid = RoundGridValues(cutFillGrid, 3);
                }
                else if (cutFillGrid == null)
                {
                    briroren.ElevationGrid = RoundGridValues(elevationGrid, 3);
                    briroren.PlaneOfBestFitGrid = RoundGridValues(planeOfBestFitGrid, 3);
                }
                else
                {
                    briroren.ElevationGrid = RoundGridValues(elevationGrid, 3);
                    briroren.PlaneOfBestFitGrid = RoundGridValues(planeOfBestFitGrid, 3);
                    briroren.CutFillGrid = RoundGridValues(cutFillGrid, 3);
                }
                
                // SerializableGridLayer keeps its Grid array out of the XML and carries the cells
                // as text through GridString.
                XmlSerializer ser = new XmlSerializer(typeof(BrirorenEarthworksGrid));
                using (TextWriter writer = new StreamWriter(filename))
                {
                    ser.Serialize(writer, briroren);
                }
                MessageBox.Show("BRIROREN Earthworks grid saved to " + filename + ".");
                retVal = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem: " + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// This function checks to see how many grids are null in the list.
        /// </summary>
        /// <returns>
        /// -1 if no list was provided.
        /// 0 if none of the grids are null.
        /// 1 if only one grid is null.
        /// 2+ if two or more grids are null.
        /// </returns>
        public static int GridIsNullCount(List<SerializableGridLayer> gridList)
        {
            // -1 marks an absent or empty list; it is lower than any real count, so a test such as
            // count > 1 passes for it.
            if (gridList == null || gridList.Count == 0)
                return -1;

            int nullCount = 0;
            foreach (SerializableGridLayer sgl in gridList)
                if (sgl == null)
                    nullCount++;

            return nullCount;
        }

        public static SerializableGridLayer AddSerializableGridLayers(SerializableGridLayer layer1, SerializableGridLayer layer2)
        {
            // Each check compares exact values, the double pixel size included; the result takes
            // layer1's hemisphere, zone, null value and pixel size.
            if (layer1.PixelSize != layer2.PixelSize)
                throw new Exception("Error. Serializable Grid Layers must have the same pixel size!");

            if (layer1.UtmNS != layer2.UtmNS)
                throw new Exception("Error. Serializable Grid Layers must have the same UTM Hemisphere values!");

            if (layer1.UtmZone != layer2.UtmZone)
                throw new Exception("Error. Serializable Grid Layers must have the same UTM Zone values!");

            SerializableGridLayer retLayer = null;

            // minPoint is the overlap's corner with the smallest coordinates: the larger origin on
            // each axis. Example with pixel size 1: layer1 at (0,0) and layer2 at (5,3), both
            // 10x10 grids, give minPoint (5,3).
            Point minPoint = new Point(Math.Max(layer1.Origin.X, layer2.Origin.X), Math.Max(layer1.Origin.Y, layer2.Origin.Y));

            // Each overlap extent is the nearer far edge minus minPoint; in the example width =
            // min(10-5, 15-5) = 5 and height = min(10-3, 13-3) = 7.
            double layerOverlapWidth = Math.Min(layer1.Origin.X + (layer1.Grid.GetLength(0) * layer1.PixelSize) - minPoint.X, layer2.Origin.X + (layer2.Grid.GetLength(0) * layer2.PixelSize) - minPoint.X);
            double layerOverlapHeight = Math.Min(layer1.Origin.Y + (layer1.Grid.GetLength(1) * layer1.PixelSize) - minPoint.Y, layer2.Origin.Y + (layer2.Grid.GetLength(1) * layer2.PixelSize) - minPoint.Y);

            // Convert.ToInt32 rounds to the nearest integer with ties to even, so extents that are
            // not whole multiples of the pixel size are rounded, not truncated; the example gives
            // a 5x7 result.
            int newWidth = Convert.ToInt32(layerOverlapWidth / layer1.PixelSize);
            int newHeight = Convert.ToInt32(layerOverlapHeight / layer1.PixelSize);

            //For layer1:
            int layersOffsetX = Convert.ToInt32((minPoint.X - layer1.Origin.X) / layer1.PixelSize);
            // Column offsets count from each layer's left edge, but row offsets count down from
            // its top edge (Origin.Y plus grid height) to the top of the overlap, so row 0 is the
            // highest row. Example: layer1 offsets are (5, 10-10=0), layer2 offsets are (0,
            // 13-10=3).
            int layersOffsetY = Convert.ToInt32((layer1.Origin.Y + (layer1.Grid.GetLength(1) * layer1.PixelSize) - (minPoint.Y + layerOverlapHeight)) / layer1.PixelSize);
            //for layer2:
            int layer2OffsetX = Convert.ToInt32((minPoint.X - layer2.Origin.X) / layer2.PixelSize);
            int layer2OffsetY = Convert.ToInt32((layer2.Origin.Y + (layer2.Grid.GetLength(1) * layer2.PixelSize) - (minPoint.Y + layerOverlapHeight)) / layer2.PixelSize);

            if (layer1 != null && layer2 != null)
            {
                retLayer = new SerializableGridLayer()
                {
                    UtmNS = layer1.UtmNS,
                    UtmZone = layer1.UtmZone,
                    NullValue = layer1.NullValue,
                    PixelSize = layer1.PixelSize,
                    Origin = minPoint
                };

                // Every result cell starts as layer1's null value and is overwritten only where
                // both inputs are non-null, so a null in either layer gives a null in the sum.
                double[,] retGrid = GridHelpers.InitializeGridWithValue(newWidth, newHeight, retLayer.NullValue);

                for (int i = 0; i < newWidth; i++)
                {
                    for (int j = 0; j < newHeight; j++)
                    {
                        // Each input is tested against its own null value, while the result uses
                        // layer1's.
                        if (layer1.Grid[i + layersOffsetX, j + layersOffsetY] != layer1.NullValue && layer2.Grid[i + layer2OffsetX, j + layer2OffsetY] != layer2.NullValue)
                            retGrid[i, j] = layer1.Grid[i + layersOffsetX, j + layersOffsetY] + layer2.Grid[i + layer2OffsetX, j + layer2OffsetY];
                    }
                }
                retLayer.Grid = retGrid;
            }
            return retLayer;
        }

	    /// <summary>
	    /// The cropping, offset and null rules match AddSerializableGridLayers, with each
	    /// overlapping cell set to layer1 minus layerToSubtract; the example traced there applies
	    /// here too.
	    /// </summary>
	    public static SerializableGridLayer SubtractSerializableGridLayers(SerializableGridLayer layer1, SerializableGridLayer layerToSubtract)
        {
            if (layer1.PixelSize != layerToSubtract.PixelSize)
                throw new Exception("Error. Serializable Grid Layers must have the same pixel size!");

            if (layer1.UtmNS != layerToSubtract.UtmNS)
                throw new Exception("Error. Serializable Grid Layers must have the same UTM Hemisphere values!");

            if (layer1.UtmZone != layerToSubtract.UtmZone)
                throw new Exception("Error. Serializable Grid Layers must have the same UTM Zone values!");

            SerializableGridLayer retLayer = null;

            Point minPoint = new Point(Math.Max(layer1.Origin.X, layerToSubtract.Origin.X), Math.Max(layer1.Origin.Y, layerToSubtract.Origin.Y));

            double layerOverlapWidth = Math.Min(layer1.Origin.X + (layer1.Grid.GetLength(0) * layer1.PixelSize) - minPoint.X, layerToSubtract.Origin.X + (layerToSubtract.Grid.GetLength(0) * layerToSubtract.PixelSize) - minPoint.X);
            double layerOverlapHeight = Math.Min(layer1.Origin.Y + (layer1.Grid.GetLength(1) * layer1.PixelSize) - minPoint.Y, layerToSubtract.Origin.Y + (layerToSubtract.Grid.GetLength(1) * layerToSubtract.PixelSize) - minPoint.Y);

            int newWidth = Convert.ToInt32(layerOverlapWidth / layer1.PixelSize);
            int newHeight = Convert.ToInt32(layerOverlapHeight / layer1.PixelSize);

            //For layer1:
            int layersOffsetX = Convert.ToInt32((minPoint.X - layer1.Origin.X) / layer1.PixelSize);
            int layersOffsetY = Convert.ToInt32((layer1.Origin.Y + (layer1.Grid.GetLength(1) * layer1.PixelSize) - (minPoint.Y + layerOverlapHeight)) / layer1.PixelSize);
            //for layerToSubtract:
            int layer2OffsetX = Convert.ToInt32((minPoint.X - layerToSubtract.Origin.X) / layerToSubtract.PixelSize);
            int layer2OffsetY = Convert.ToInt32((layerToSubtract.Origin.Y + (layerToSubtract.Grid.GetLength(1) * layer1.PixelSize) - (minPoint.Y + layerOverlapHeight)) / layerToSubtract.PixelSize);

            if (layer1 != null && layerToSubtract != null)
            {
                retLayer = new SerializableGridLayer()
                {
                    UtmNS = layer1.UtmNS,
                    UtmZone = layer1.UtmZone,
                    NullValue = layer1.NullValue,
                    PixelSize = layer1.PixelSize,
                    Origin = minPoint
                };

                double[,] retGrid = GridHelpers.InitializeGridWithValue(newWidth, newHeight, retLayer.NullValue);

                for (int i = 0; i < newWidth; i++)
                {
                    for (int j = 0; j < newHeight; j++)
                    {
                        if (layer1.Grid[i + layersOffsetX, j + layersOffsetY] != layer1.NullValue && layerToSubtract.Grid[i + layer2OffsetX, j + layer2OffsetY] != layerToSubtract.NullValue)
                            retGrid[i, j] = layer1.Grid[i + layersOffsetX, j + layersOffsetY] - layerToSubtract.Grid[i + layer2OffsetX, j + layer2OffsetY];
                    }
                }
                retLayer.Grid = retGrid;
            }
            return retLayer;
        }

        /// <summary>
        /// Rounds through GridHelpers with the layer's null value passed along, writes the result
        /// back into the given layer (which clears its cached Stats) and returns that same instance
        /// rather than a copy.
        /// </summary>
        public static SerializableGridLayer RoundGridValues(SerializableGridLayer serializableGridLayer, int decimalPlaces)
        {
            serializableGridLayer.Grid = GridHelpers.RoundGridValues(serializableGridLayer.Grid, decimalPlaces, serializableGridLayer.NullValue);
            return serializableGridLayer;
        }
    }
}
