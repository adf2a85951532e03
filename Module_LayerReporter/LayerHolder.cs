/*
 * Bundles one map layer's preview info, raster store, rendered bitmap, histogram bins and map
 * statistics into a single object. The constructor stores each argument as given in a settable
 * property, so callers can replace any part later.
 */
using CommonLib.HelperCode;
using MapLib;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Module_LayerReporter
{
    public class LayerHolder
    {
        public LayerHolder(MapLib.ILayerPreviewInfo layerPreviewInfo, MapLib.RasterStore rasterStore, WriteableBitmap wb, ObservableCollection<HistogramBin> hb, ObservableCollection<MapStat> ms)
        {
            LayerPreviewInfo = layerPreviewInfo;
            TheRasterStore = rasterStore;
            TheWriteableBitmap = wb;
            TheHistogramBins = hb;
            TheMapStats = ms;
        }

        public ILayerPreviewInfo LayerPreviewInfo { get; set; }

        public RasterStore TheRasterStore { get; set; }

        public WriteableBitmap TheWriteableBitmap { get; set; }

        /// <summary>
        /// Because these are observable collections, adding or removing items raises change
        /// notifications for any bound view.
        /// </summary>
        public ObservableCollection<HistogramBin> TheHistogramBins { get; set; }

        public ObservableCollection<MapStat> TheMapStats { get; set; }
    }
}
