/*
 * Converts channels of a DDS_MIF file into a TORDARA document held in memory.
 * CreateTordaraByteArray drives the work: it builds the document info from the layers, then builds
 * the data section. Building the data section rewrites each layer's bitmask and data offsets
 * inside that document info, and only after that is the info serialized beside a preview section.
 * Each channel is reopened as a RasterStore by filename and channel index at more than one step,
 * and grower and farm names come from the folder layout around the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CommonLib.HelperCode;
using CommonLib.HelperCode.Extensions;

using MapLib;

using VelroRa.HelperCode;
using VelroRa.HelperCode.FileComponents;

using ZentaTra;

namespace TordaraDdsMifConversions
{
    public class Mif2Tordara
    {
        public static byte[] CreateTordaraByteArray(List<ZentaTra.MifLayer> mifLayers, out string processingMessages, TordaraCompressionMethods compressionMethod = TordaraCompressionMethods.Deflate)
        {
            processingMessages = string.Empty;

            TordaraDocumentInfo di = GetTordaraDocumentInfoFromMifLayers(mifLayers, out processingMessages, compressionMethod);

            byte[] tordaraDataSectionByteArray = GetTordaraDataSectionFromMifLayers(di, mifLayers);
            // Serializing after the data section is built matters, because that step overwrote
            // BitmaskStartByteOffset and DataStartByteOffset on each layer. Those values must be
            // in the text that gets written.
            string diText = SerializeToAndFromString.Serialize(di);
            byte[] tordaraPrviewSectionByteArray = TordaraRead.GetTordaraDocumentPreviewSection(di, "BRIROREN Image", 1);
            byte[] tordaraDocumentInfoSectionByteArray = TordaraByteHelpers.SetString(new byte[diText.Length], 0, diText.Length, diText);

            return TordaraWrite.CreateTordaraByteArray(tordaraPrviewSectionByteArray, tordaraDocumentInfoSectionByteArray, tordaraDataSectionByteArray, compressionMethod);
        }

        /// <summary>
        /// Single-channel variant. Georeference comes from this channel's raster, and grower and
        /// farm are set only when the path yields them. The pedigree names the channel, DataLayers
        /// holds exactly one entry and Comments is left empty. processingMessages ends up holding
        /// only the layer-info step's message.
        /// </summary>
        public static TordaraDocumentInfo GetTordaraDocumentInfoFromMifLayer(MifLayer mifLayer, out string processingMessages, TordaraCompressionMethods compressionMethod = TordaraCompressionMethods.Deflate)
        {
            processingMessages = string.Empty;
            
            RasterStore rs = RasterStoreHelpers.GetRasterStoreFromMif(mifLayer.Filename, mifLayer.LayerIndex, out processingMessages);
            string grower = GuessGrowerNameFromPath(mifLayer.Filename);
            string farm = GuessFarmNameFromPath(mifLayer.Filename);

            TordaraDocumentInfo di = new TordaraDocumentInfo();
            di.CompressionMethod = compressionMethod;
            if (grower.Length > 0)
                di.Grower = grower;
            if (farm.Length > 0)
                di.Farm = farm;
            di.Field = mifLayer.FieldName;
            di.Comments = string.Empty;
            di.Pedigree = "Created from DDS_MIF: " + mifLayer.Filename + " Channel: " + mifLayer.LayerIndex;
            di.LayerCombination = LayerCombinations.SingleLayer;
            di.GeoreferenceInfo = new TordaraGeoreferenceInfo()
            {
                NumberOfColumns = rs.ColumnCount,
                NumberOfRows = rs.RowCount,
                Origin = new System.Windows.Point(rs.Envelope.X, rs.Envelope.Y),
                PixelSize = rs.CellWidth,
                SRID = UnitConversions.GetWGS84UtmSRID(rs.UTMZone, rs.UTMNS),
                WKTProj = String.Empty,
            };
            di.DataLayers = new List<TordaraLayerInfo>() { GetTordaraLayerInfoFromMifLayer(mifLayer, out processingMessages) };
            
            return di;
        }

        /// <summary>
        /// All layers must come from the same file, compared by exact string. Grid size, origin,
        /// pixel size and UTM SRID are taken from the first layer alone. It returns null, with
        /// processingMessages set by the failing step, when the list is empty, the first raster
        /// cannot be read or any layer's info cannot be built.
        /// </summary>
        public static TordaraDocumentInfo GetTordaraDocumentInfoFromMifLayers(List<ZentaTra.MifLayer> mifLayers, out string processingMessages, TordaraCompressionMethods compressionMethod = TordaraCompressionMethods.Deflate)
        {
            processingMessages = string.Empty;

            if (mifLayers.Count > 0)
            {
                string mif = mifLayers[0].Filename;
                foreach (ZentaTra.MifLayer ml in mifLayers)
                {
                    if (ml.Filename != mif)
                        throw new Exception("You can't create TordaraDocumentInfo from layers that aren't from the same MIF file!");
                }

                RasterStore rs = RasterStoreHelpers.GetRasterStoreFromMif(mif, mifLayers[0].LayerIndex, out processingMessages);
                if (rs is null)
                    return null;
                string grower = GuessGrowerNameFromPath(mif);
                string farm = GuessFarmNameFromPath(mif);

                TordaraDocumentInfo di = new TordaraDocumentInfo();
                di.CompressionMethod = compressionMethod;
                if (grower.Length > 0)
                    di.Grower = grower;
                if (farm.Length > 0)
                    di.Farm = farm;
                di.Field = mifLayers[0].FieldName;
                di.Comments = SelectiveRead.ReadMainHeaderComments(mif).Comments;
                di.Pedigree = "Created from DDS_MIF: " + mif;
                di.LayerCombination = LayerCombinations.SingleLayer;
                di.GeoreferenceInfo = new TordaraGeoreferenceInfo()
                {
                    NumberOfColumns = rs.ColumnCount,
                    NumberOfRows = rs.RowCount,
                    Origin = new System.Windows.Point(rs.Envelope.X, rs.Envelope.Y),
                    PixelSize = rs.CellWidth,
                    SRID = UnitConversions.GetWGS84UtmSRID(rs.UTMZone, rs.UTMNS),
                    WKTProj = String.Empty,
                };
                // Layer infos are added in list order, so DataLayers[i] pairs with mifLayers[i],
                // and GetTordaraDataSectionFromMifLayers relies on that pairing. A null for any
                // one layer abandons the whole document.
                di.DataLayers = new List<TordaraLayerInfo>(mifLayers.Count);
                foreach (ZentaTra.MifLayer ml in mifLayers)
                {
                    TordaraLayerInfo pli = GetTordaraLayerInfoFromMifLayer(ml, out processingMessages);
                    if (pli is null)
                        return null;
                    di.DataLayers.Add(pli);
                }

                return di;
            }
            else
            {
                processingMessages = "There were no mif layers available.";
                return null;
            }
        }

        /// <summary>
        /// Builds one layer description from the channel's raster and returns null if that raster
        /// cannot be read. The name 'EFP', or 'error from plane' in any casing, is rewritten before
        /// tags, unit and derivative type are guessed, so those guesses see the new name.
        /// </summary>
        public static TordaraLayerInfo GetTordaraLayerInfoFromMifLayer(MifLayer mifLayer, out string processingMessages)
        {
            processingMessages = string.Empty;
            TordaraLayerInfo pli = null;
            RasterStore rs = RasterStoreHelpers.GetRasterStoreFromMif(mifLayer.Filename, mifLayer.LayerIndex, out processingMessages);
            if (!(rs is null))
            {
                pli = new TordaraLayerInfo(RasterStoreToTordara.ConvertRasterDataTypeToTordaraDataType(rs.RasterDataType));
                pli.LayerName = rs.RasterName;
                if ((pli.LayerName == "EFP") || (pli.LayerName.ToLowerInvariant() == "error from plane"))
                    pli.LayerName = "Directional Error From Plane";
                pli.LayerTags = RasterStoreToTordara.GuessLayerTagsFromLayerName(pli.LayerName);
                pli.Season = RasterStoreToTordara.TordaraGetSeason(mifLayer.SeasonName);
                pli.DataUnit = RasterStoreToTordara.GuessDataUnitFromLayerName(pli.LayerName, rs.UTMNS);

                // The channel header's units override the guessed unit only when they read 'deg'
                // in any casing and the layer name contains 'SLOPE' in any casing. For example, a
                // 'Slope' channel with units 'DEG' gets 'Degrees'.
                if ((SelectiveRead.ReadChannelHeaderInfoRecord(mifLayer.Filename, mifLayer.LayerIndex).DataUnits.ToLowerInvariant() == "deg") && pli.LayerName.ToUpperInvariant().Contains("SLOPE"))
                    pli.DataUnit = "Degrees";

                pli.DataDerivativeType = RasterStoreToTordara.GuessDataDerivativeTypeFromLayerName(pli.LayerName, rs.RasterDataType);
                pli.Comments = rs.Comments;
                pli.CustomData = null;
                pli.CustomXml = string.Empty;
                pli.DataDisplayPrecision = 0;
                pli.ColorTable = RasterStoreToTordara.CreateTordaraColorTablesFromRasterStore(rs);
                pli.DataIndex = new TordaraDataIndex() { IndexType = IndexTypes.NoIndex };
                // These offsets place the layer alone at the start of a data section, with its
                // bitmask at 0 and its values right after it. GetTordaraDataSectionFromMifLayers
                // replaces both with the real positions when a full file is built.
                pli.BitmaskStartByteOffset = 0L;
                int gridLength = rs.ColumnCount * rs.RowCount;
                pli.DataStartByteOffset = pli.BitmaskStartByteOffset + 4 * TordaraRead.GetArrayLength(gridLength, 32);
            }
            return pli;
        }

        /// <summary>
        /// The directory is split on backslashes and needs at least five parts, the last being
        /// exactly 'IMAGE'; the grower is the part two above IMAGE. For
        /// 'C:\Data\GrowerA\FarmB\IMAGE\x.dds_mif' the parts are C:, Data, GrowerA, FarmB and
        /// IMAGE, which gives 'GrowerA'. Any other path gives an empty string.
        /// </summary>
        public static string GuessGrowerNameFromPath(string filename)
        {
            string[] parts = Path.GetDirectoryName(filename).Split(new char[] { '\\' });
            if ((parts.Length < 5) || (parts[parts.Length - 1] != "IMAGE"))
                return string.Empty;
            return parts[parts.Length - 3];
        }

        /// <summary>
        /// Follows the same rule as GuessGrowerNameFromPath but takes the part just above IMAGE, so
        /// the example path there gives 'FarmB'.
        /// </summary>
        public static string GuessFarmNameFromPath(string filename)
        {
            string[] parts = Path.GetDirectoryName(filename).Split(new char[] { '\\' });
            if ((parts.Length < 5) || (parts[parts.Length - 1] != "IMAGE"))
                return string.Empty;
            return parts[parts.Length - 2];
        }

        /// <summary>
        /// Lays out each layer in document order as its bitmask followed by its packed values, and
        /// records both start offsets back into the matching TordaraLayerInfo. mifLayers is indexed
        /// in step with DataLayers, so it needs the same order and at least as many entries.
        /// </summary>
        public static byte[] GetTordaraDataSectionFromMifLayers(TordaraDocumentInfo tordaraDocumentInfo, List<ZentaTra.MifLayer> mifLayers)
        {
            int numLayers = tordaraDocumentInfo.DataLayers.Count;
            int numCols = tordaraDocumentInfo.GeoreferenceInfo.NumberOfColumns;
            int numRows = tordaraDocumentInfo.GeoreferenceInfo.NumberOfRows;
            int gridLength = numCols * numRows;
            int bitmaskSectionByteLength = 4 * TordaraRead.GetArrayLength(gridLength, 32);
            // The buffer is sized first for every cell being stored, then trimmed to what was
            // used. For example, take two 4-byte layers on a 100×50 grid: gridLength is 5000, and
            // the maximum is two bitmasks plus 2×5000×4 = 40000 bytes. If the layers have 3000 and
            // 4500 set bits, the minimum is two bitmasks plus 30000 bytes.
            int minimumByteSize = bitmaskSectionByteLength * numLayers;
            int maximumByteSize = bitmaskSectionByteLength * numLayers;
            for (int i = 0; i < tordaraDocumentInfo.DataLayers.Count; i++)
            {
                // Binary layers are rejected before the buffer is allocated or any raster is read.
                if (tordaraDocumentInfo.DataLayers[i].DataType == TordaraDataTypes.BINARY)
                    throw new NotSupportedException("Binary layers are not supported.");
                else
                    maximumByteSize += gridLength * TordaraDataTypesByteSizes.Sizes[tordaraDocumentInfo.DataLayers[i].DataType];
            }
            byte[] dataSection = new byte[maximumByteSize];
            int bitarrayByteCounter = 0;
            for (int m = 0; m < tordaraDocumentInfo.DataLayers.Count; m++)
            {
                string processingMessages;
                RasterStore rs = RasterStoreHelpers.GetRasterStoreFromMif(mifLayers[m].Filename, mifLayers[m].LayerIndex, out processingMessages);
                double ndv = rs.NullValue;
                double[,] grid = rs.GetGrid();
                TordaraDataTypes dt = tordaraDocumentInfo.DataLayers[m].DataType;
                BitArray ba = RasterStoreToTordara.GetBitmaskFromRasterStore(rs);
                tordaraDocumentInfo.DataLayers[m].BitmaskStartByteOffset = bitarrayByteCounter;
                System.Buffer.BlockCopy(ba.GetInternalByteArray(), 0, dataSection, bitarrayByteCounter, bitmaskSectionByteLength);
                bitarrayByteCounter += (bitmaskSectionByteLength);
                tordaraDocumentInfo.DataLayers[m].DataStartByteOffset = bitarrayByteCounter;
                // Only cells whose bitmask bit is set have stored values, so the copied byte count
                // is the number of set bits times the data type's size.
                int viableValues = ba.Cast<bool>().Where(x => x == true).Count();
                int typeMemoryFootprint = TordaraDataTypesByteSizes.Sizes[dt];
                minimumByteSize += viableValues * typeMemoryFootprint;
                byte[] buffer = RasterStoreToTordara.GetLayerDataFromRasterStore(rs, RasterStoreToTordara.ConvertRasterDataTypeToTordaraDataType(rs.RasterDataType));
                System.Buffer.BlockCopy(buffer, 0, dataSection, bitarrayByteCounter, viableValues * typeMemoryFootprint);
                bitarrayByteCounter += buffer.Length;
            }

            // Returns the first minimumByteSize bytes when some cell was left out, or the
            // untouched buffer when every cell was stored.
            if (minimumByteSize < maximumByteSize)
            {
                byte[] trimmed = new byte[minimumByteSize];
                System.Buffer.BlockCopy(dataSection, 0, trimmed, 0, minimumByteSize);
                return trimmed;
            }
            else
                return dataSection;
        }
    }
}
