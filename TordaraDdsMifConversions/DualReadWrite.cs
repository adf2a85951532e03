/*
 * Routes raster layer reads, writes, counts and deletions either to the TORDARA library or to the
 * ZentaTra MIF helpers. It chooses by the runtime type name of an ILayerPreviewInfo or by the
 * file's extension. Layer data moves as a RasterStore: GetRasterStore produces one, and WriteLayer
 * takes one apart into the target format's pieces. Every method throws a plain Exception for an
 * unrecognized type or extension, so callers never get a silent fallback.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;

using MapLib;
using VelroRa.HelperCode;
using VelroRa.HelperCode.FileComponents;

namespace TordaraDdsMifConversions
{
    /// <summary>
    /// A class that lets you read or write from either a TORDARA or a MIF
    /// </summary>
    public class DualReadWrite
    {
        /// <summary>
        /// Gets the RasterStore from a given Layer Preview Information 
        /// </summary>
        public static RasterStore GetRasterStore(ILayerPreviewInfo layerPreviewInfo, out string errorMessage)
        {
            // Matching uses the exact full type name string, so a subclass of either layer type
            // falls through to the exception below. The MIF branch reads by filename and layer
            // index alone, while the TORDARA branch passes the whole preview info object.
            if (layerPreviewInfo.GetType().ToString() == "ZentaTra.MifLayer")
                return ZentaTra.RasterStoreHelpers.GetRasterStoreFromMif(layerPreviewInfo.Filename, layerPreviewInfo.LayerIndex, out errorMessage);
            else if (layerPreviewInfo.GetType().ToString() == "VelroRa.HelperCode.TordaraLayerPreviewInfo")
                return TordaraRead.GetRasterStoreFromTordara(layerPreviewInfo as TordaraLayerPreviewInfo, out errorMessage);
            else
            {
                throw new Exception("The type of layer you are trying to read - '" + layerPreviewInfo.GetType().ToString() + "' - is not recognized.");
            }
        }

        /// <summary>
        /// Gets the count of layers for a given TORDARA or MIF filename
        /// </summary>
        public static int GetLayerCount(string filename)
        {
            int count = -1;

            // Existence is checked before the extension, so a missing file is reported as missing
            // even when its extension is also unrecognized.
            if(File.Exists(filename))
            {
                // The extension is lowercased with the invariant culture, so '.TORDARA' or
                // '.DDS_MIF' match too. A TORDARA count is the number of layers listed, and a MIF
                // count is the main header's channel count.
                if(Path.GetExtension(filename).ToLowerInvariant() == ".tordara")
                    count = TordaraLayerList.GetAllLayers(filename).Count;
                else if (Path.GetExtension(filename).ToLowerInvariant() == ".dds_mif")
                {
                    RecordHolders.ZentaTra.MainHeaderInfoRecord mainHeader = ZentaTra.SelectiveRead.ReadMainHeaderInfoRecord(filename);
                    count = mainHeader.NumberOfChannels;
                }
                else
                    throw new Exception("The extension " + Path.GetExtension(filename) + " is not recognized as a valid image file");
            }
            else
                throw new Exception("The file " + filename + " does not seem to exist so....   ????");
            
            return count;
        }

        /// <summary>
        /// Deletes a single layer from a TORDARA or MIF file.
        /// </summary>
        public static void DeleteLayer(string filename, int layerIndex)
        {
            // Uses the same existence-then-extension dispatch as GetLayerCount, and layerIndex is
            // passed unchanged to whichever deleter is chosen.
            if (File.Exists(filename))
            {
                if (Path.GetExtension(filename).ToLowerInvariant() == ".tordara")
                {
                    TordaraAlter.DeleteLayer(filename, layerIndex);
                }
                else if (Path.GetExtension(filename).ToLowerInvariant() == ".dds_mif")
                {
                    ZentaTra.ChannelDelete.Delete(filename, layerIndex);
                }
                else
                    throw new Exception("The extension " + Path.GetExtension(filename) + " is not recognized as a valid image file");
            }
            else
                throw new Exception("The file " + filename + " does not seem to exist so....   ????");
        }

        /// <summary>
        /// Used to write a given layer to the tordara or mif.
        /// </summary>
        public static void WriteLayer(ILayerPreviewInfo layerPreviewInfo, RasterStore rasterStore)
        {
            string filename = layerPreviewInfo.Filename;
            if (layerPreviewInfo.GetType().ToString() == "ZentaTra.MifLayer")
            {
                // The MIF writer gets the grid together with the store's null value and its Z
                // minimum and maximum, so those statistics travel with the grid being written.
                ZentaTra.SelectiveWrite.WriteLayerGrid(filename, layerPreviewInfo.LayerIndex, rasterStore.GetGrid(), rasterStore.NullValue, rasterStore.ZStatistics.Minimum, rasterStore.ZStatistics.Maximum);
            }
            else if (layerPreviewInfo.GetType().ToString() == "VelroRa.HelperCode.TordaraLayerPreviewInfo")
            {
                // If the TORDARA file does not exist, this branch writes nothing and raises no
                // exception.
                if (File.Exists(filename))
                {
                    BitArray bitmask = RasterStoreToTordara.GetBitmaskFromRasterStore(rasterStore);
                    double[] data = RasterStoreToTordara.GetLayerDataFromRasterStore(rasterStore);
                    TordaraLayerData tordaraLayerData = new TordaraLayerData(bitmask, data);
                    // The preview is read first because its compression method is needed to decode
                    // the document info section. The existing layer info at LayerIndex is then
                    // handed to ReplaceLayer along with the new bitmask and values. An index
                    // beyond DataLayers throws from the indexer.
                    TordaraDocumentPreview docPreview = TordaraRead.ReadTordaraDocumentPreview(filename);
                    TordaraDocumentInfo docInfo = TordaraRead.ReadTordaraDocumentInfoSection(filename, out string messages, docPreview.CompressionMethod);
                    TordaraAlter.ReplaceLayer(filename, layerPreviewInfo.LayerIndex, docInfo.DataLayers[layerPreviewInfo.LayerIndex], tordaraLayerData);
                }
            }
            else
            {
                throw new Exception("The type of layer you are trying to read - '" + layerPreviewInfo.GetType().ToString() + "' - is not recognized.");
            }
        }
    }
}
