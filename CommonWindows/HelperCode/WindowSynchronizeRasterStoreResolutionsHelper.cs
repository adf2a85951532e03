using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MapLib;

namespace CommonWindows.HelperCode
{
    /// <summary>
    /// Brings layers of different resolutions to one cell size (chosen by the user) so that they can be joined.
    /// </summary>
    public static class WindowSynchronizeRasterStoreResolutionsHelper
    {
        /// <summary>
        /// Asks which of the joined layers' cell sizes to use and resamples every other joined layer to it.
        /// </summary>
        /// <param name="owner">the window, or the control in it, that asks</param>
        public static Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> SynchronizeRasterStoresResolution(Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> rasterStores, JointLayerInfo jointLayerInfo, DependencyObject owner)
        {
            List<double> cellSizes = rasterStores.Where(kv => jointLayerInfo.LayerKeys.Contains(kv.Key)).Select(kv => kv.Value.Value.CellWidth).Distinct().OrderBy(c => c).ToList();
            List<string> choices = cellSizes.Select(c => c.ToString()).ToList();

            WindowSelectSingleItemFromList window = new WindowSelectSingleItemFromList(choices)
            {
                Owner = Window.GetWindow(owner),
                Title = "Resolution",
                SelectionWindowTitle = "The layers have different resolutions. Choose the cell size to bring them all to:"
            };
            window.ShowDialog();
            double cellSize = window.IsCancelled ? cellSizes[0] : cellSizes[choices.IndexOf(window.ListSelection)];

            Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> synchronized = new Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>>(rasterStores.Count);
            foreach (KeyValuePair<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> keyVal in rasterStores)
            {
                RasterStore rasterStore = keyVal.Value.Value;
                if (jointLayerInfo.LayerKeys.Contains(keyVal.Key) && (rasterStore.CellWidth != cellSize || rasterStore.CellHeight != cellSize))
                {
                    rasterStore = ResampleRasterStore(rasterStore, cellSize);
                }
                synchronized.Add(keyVal.Key, new KeyValuePair<ILayerPreviewInfo, RasterStore>(keyVal.Value.Key, rasterStore));
            }
            jointLayerInfo.PixelArea = cellSize * cellSize;
            return synchronized;
        }

        /// <summary>
        /// A copy of the raster over the same area (kept at its top left corner) with square cells of the given size, each taking the value under its centre.
        /// </summary>
        public static RasterStore ResampleRasterStore(RasterStore rasterStore, double cellSize)
        {
            Rect envelope = rasterStore.Envelope;
            int columnCount = Math.Max(1, (int)Math.Round(envelope.Width / cellSize));
            int rowCount = Math.Max(1, (int)Math.Round(envelope.Height / cellSize));
            Rect newEnvelope = new Rect(envelope.X, envelope.Y + envelope.Height - rowCount * cellSize, columnCount * cellSize, rowCount * cellSize);

            double[,] grid = rasterStore.GetGrid();
            double[,] newGrid = new double[columnCount, rowCount];
            for (int i = 0; i < columnCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    Point location = RasterMorphs.GetRasterLocation(newGrid, newEnvelope, i, j);
                    newGrid[i, j] = RasterMorphs.GetRasterValue(grid, envelope, rasterStore.NullValue, location.X, location.Y);
                }
            }

            RasterStore newRasterStore = RasterMorphs.CloneRasterStore(rasterStore);
            newRasterStore.Envelope = newEnvelope;
            newRasterStore.SetGrid(newGrid);
            return newRasterStore;
        }
    }
}
