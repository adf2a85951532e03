/*
 * Maps between raster and TORDARA data types, guesses layer tags, units and derivative types from
 * words in a layer name, and builds TORDARA layer descriptions and files from RasterStores. Create
 * ties these together. It takes the grid size, origin, cell size and UTM zone from the first
 * raster, encodes each raster as a bitmask of filled cells followed by their values, and stores
 * each layer's byte offsets in its TordaraLayerInfo. It then writes the preview, the document XML
 * and the data section to disk. All methods are static and keep no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using CommonLib.HelperCode;
using CommonLib.HelperCode.IO;

using MapLib;

using VelroRa.HelperCode.FileComponents;

namespace VelroRa.HelperCode
{
    /// <summary>
    /// Turns RasterStores into TORDARA layers and files.
    /// </summary>
    public class RasterStoreToTordara
    {
        #region Public Methods

        /// <summary>
        /// Both RGB24bit and ARGB32bit map to ARGBByte, and the reverse map sends ARGBByte to
        /// ARGB32bit, so an RGB24bit layer comes back as ARGB32bit after a round trip.
        /// </summary>
        public static RasterDataTypes ConvertTordaraDataTypeToRasterDataType(TordaraDataTypes tordaraDataType)
        {
            switch (tordaraDataType)
            {
                case TordaraDataTypes.Bit:
                    return RasterDataTypes.Boolean;
                case TordaraDataTypes.Sbyte:
                    return RasterDataTypes.SByte;
                case TordaraDataTypes.Byte:
                    return RasterDataTypes.Byte;
                case TordaraDataTypes.Int16:
                    return RasterDataTypes.Int16;
                case TordaraDataTypes.Uint16:
                    return RasterDataTypes.UInt16;
                case TordaraDataTypes.Int32:
                    return RasterDataTypes.Int32;
                case TordaraDataTypes.Uint32:
                    return RasterDataTypes.UInt32;
                case TordaraDataTypes.Int64:
                    return RasterDataTypes.Int64;
                case TordaraDataTypes.Uint64:
                    return RasterDataTypes.UInt64;
                case TordaraDataTypes.Float:
                    return RasterDataTypes.Single;
                case TordaraDataTypes.Double:
                    return RasterDataTypes.Double;
                case TordaraDataTypes.RGB24bit:
                case TordaraDataTypes.ARGB32bit:
                    return RasterDataTypes.ARGBByte;
                default:
                    // Any TORDARA type not listed above, for example String, throws instead of
                    // getting a default.
                    throw new NotSupportedException("The TORDARA data type " + tordaraDataType + " has no raster data type.");
            }
        }

        /// <summary>
        /// Char and Decimal have no TORDARA type of their own: Char is written as Sbyte and Decimal
        /// as Double, and they come back as SByte and Double.
        /// </summary>
        public static TordaraDataTypes ConvertRasterDataTypeToTordaraDataType(RasterDataTypes rasterDataType)
        {
            switch (rasterDataType)
            {
                case RasterDataTypes.Boolean:
                    return TordaraDataTypes.Bit;
                case RasterDataTypes.SByte:
                case RasterDataTypes.Char:
                    return TordaraDataTypes.Sbyte;
                case RasterDataTypes.Byte:
                    return TordaraDataTypes.Byte;
                case RasterDataTypes.Int16:
                    return TordaraDataTypes.Int16;
                case RasterDataTypes.UInt16:
                    return TordaraDataTypes.Uint16;
                case RasterDataTypes.Int32:
                    return TordaraDataTypes.Int32;
                case RasterDataTypes.UInt32:
                    return TordaraDataTypes.Uint32;
                case RasterDataTypes.Int64:
                    return TordaraDataTypes.Int64;
                case RasterDataTypes.UInt64:
                    return TordaraDataTypes.Uint64;
                case RasterDataTypes.Single:
                    return TordaraDataTypes.Float;
                case RasterDataTypes.Double:
                case RasterDataTypes.Decimal:
                    return TordaraDataTypes.Double;
                case RasterDataTypes.ARGBByte:
                    return TordaraDataTypes.ARGB32bit;
                default:
                    // Raster types not listed above throw, and so does every caller that converts
                    // the raster's type, such as GetTordaraLayerInfoFromRasterStore.
                    throw new NotSupportedException("The raster data type " + rasterDataType + " has no TORDARA data type.");
            }
        }

        /// <summary>
        /// Matches are case-insensitive substrings of the upper-cased name, and one name can
        /// collect several tags: "Yield elevation 2020" gives Yield and Elevation. A null or empty
        /// name gives an empty list.
        /// </summary>
        public static List<string> GuessLayerTagsFromLayerName(string layerName)
        {
            string name = (layerName ?? string.Empty).ToUpperInvariant();
            List<string> layerTags = new List<string>();
            if (name.Contains("YIELD"))
                layerTags.Add("Yield");
            if (name.Contains("ELEV"))
                layerTags.Add("Elevation");
            // "ERROR FROM PLANE" is matched as a phrase and counts as topography, like SLOPE.
            if (name.Contains("SLOPE") || name.Contains("ERROR FROM PLANE"))
                layerTags.Add("Topography");
            if (name.Contains("DUALEM") || name.Contains("DUAL EM") || name.Contains("EM38") || name.Contains("EM 38") || name.Contains("EM31") || name.Contains("EM 31") || name.Contains("VERIS"))
                layerTags.Add("Soil EC");
            if (name.Contains("NDVI") || name.Contains("PCD") || name.Contains("IMAGERY"))
                layerTags.Add("Imagery");
            if (name.Contains("ZONES") || name.Contains("CLASSES"))
                layerTags.Add("Zones");
            return layerTags;
        }

        /// <summary>
        /// A null or blank name returns a season with nothing set. A name that is a whole year, for
        /// example "2019", covers 1 Jan 2019 00:00:00 to 31 Dec 2019 23:59:59. Other names, such as
        /// "Winter 2019", keep only the trimmed name, and their dates are not set here.
        /// </summary>
        public static TordaraSeason TordaraGetSeason(string seasonName)
        {
            TordaraSeason season = new TordaraSeason();
            if (string.IsNullOrWhiteSpace(seasonName))
                return season;

            season.Name = seasonName.Trim();
            int year;
            // The 1 to 9999 check keeps the DateTime constructors below from throwing on years
            // such as "0" or "12000".
            if (int.TryParse(season.Name, out year) && year >= 1 && year <= 9999)
            {
                season.StartDate = new DateTime(year, 1, 1);
                season.EndDate = new DateTime(year, 12, 31, 23, 59, 59);
            }
            return season;
        }

        /// <summary>
        /// The first match in the order listed wins, so "Yield elevation" gets the yield unit.
        /// Metric units are chosen only when utmNS is exactly "S"; "N", null or any other value
        /// gives the imperial ones. Example: "ELEV 2m" with "S" gives "Meters", and with "N" gives
        /// "Feet".
        /// </summary>
        public static string GuessDataUnitFromLayerName(string layerName, string utmNS)
        {
            string name = (layerName ?? string.Empty).ToUpperInvariant();
            bool metric = utmNS == "S";
            if (name.Contains("YIELD"))
                return metric ? "t/ha" : "bu/ac";
            if (name.Contains("ELEV"))
                return metric ? "Meters" : "Feet";
            if (name.Contains("SLOPE"))
                return "Percent";
            if (name.Contains("DUALEM") || name.Contains("DUAL EM") || name.Contains("EM38") || name.Contains("EM 38") || name.Contains("EM31") || name.Contains("EM 31") || name.Contains("VERIS"))
                return "mS/m";
            return "Unknown";
        }

        /// <summary>
        /// An ARGBByte raster is imagery whatever its name. The name checks then run in order: "Raw
        /// NDVI" gives Imagery, "Raw zones" gives SurfacedAndZoned, "Raw yield" gives Raw, and
        /// anything else gives Surfaced.
        /// </summary>
        public static DataDerivativeTypes GuessDataDerivativeTypeFromLayerName(string layerName, RasterDataTypes rasterDataType)
        {
            string name = (layerName ?? string.Empty).ToUpperInvariant();
            if (rasterDataType == RasterDataTypes.ARGBByte || name.Contains("NDVI") || name.Contains("PCD") || name.Contains("IMAGERY"))
                return DataDerivativeTypes.Imagery;
            if (name.Contains("ZONES") || name.Contains("CLASSES"))
                return DataDerivativeTypes.SurfacedAndZoned;
            if (name.Contains("RAW"))
                return DataDerivativeTypes.Raw;
            return DataDerivativeTypes.Surfaced;
        }

        /// <summary>
        /// The continuous table keeps the raster's 255 data colours (the raster's entry 0 is its null colour);
        /// the discrete table is kept when the raster has one.
        /// </summary>
        public static TordaraColorTables CreateTordaraColorTablesFromRasterStore(RasterStore rasterStore)
        {
            TordaraColorTables colorTables = new TordaraColorTables();
            colorTables.Continuous = new TordaraColorTablesContinuous();
            for (int i = 0; i < 256; i++)
            {
                // The index is shifted by one to skip the raster's null entry: i = 0 reads entry 1
                // and i = 254 reads entry 255. The raster has no entry 256, so i = 255 is clamped
                // and reads entry 255 again, which makes the last colour appear twice.
                int rasterIndex = Math.Min(i + 1, 255);
                colorTables.Continuous.RedIntensity[i] = rasterStore.ContinuousColorTable.ColorTableRed[rasterIndex];
                colorTables.Continuous.GreenIntensity[i] = rasterStore.ContinuousColorTable.ColorTableGreen[rasterIndex];
                colorTables.Continuous.BlueIntensity[i] = rasterStore.ContinuousColorTable.ColorTableBlue[rasterIndex];
            }

            // Discrete stays unset unless ColorTablesLib reports values in ColorTableList; each
            // entry is then copied with its range, colour and opacity.
            if (ColorTablesLib.DiscreteColorTablesContainValues(rasterStore.ColorTableList))
            {
                colorTables.Discrete = new TordaraColorTablesDiscrete();
                colorTables.Discrete.ColorTableEntries = rasterStore.ColorTableList.Select(entry => new TordaraColorTableEntry
                {
                    MinimumValue = entry.Minimum,
                    MaximumValue = entry.Maximum,
                    RedIntensity = entry.Red,
                    GreenIntensity = entry.Green,
                    BlueIntensity = entry.Blue,
                    Opacity = entry.Opacity
                }).ToList();
            }
            return colorTables;
        }

        /// <summary>
        /// One bit per cell, row by row (i = row * columns + column), set where the cell holds a value.
        /// </summary>
        public static BitArray GetBitmaskFromRasterStore(RasterStore rasterStore)
        {
            // The grid is indexed [column, row], while the bitmask is filled row by row: with 3
            // columns, the cell at column 2, row 1 is bit 1 * 3 + 2 = 5.
            double[,] grid = rasterStore.GetGrid();
            double nullValue = rasterStore.NullValue;
            int columnCount = rasterStore.ColumnCount;
            int rowCount = rasterStore.RowCount;

            BitArray bitmask = new BitArray(columnCount * rowCount);
            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    // The test is exact inequality with NullValue; a NaN NullValue would match no
                    // cell, because NaN compares unequal to everything.
                    bitmask[row * columnCount + column] = grid[column, row] != nullValue;
                }
            }
            return bitmask;
        }

        /// <summary>
        /// The values of the cells that are not null, row by row.
        /// </summary>
        public static double[] GetLayerDataFromRasterStore(RasterStore rasterStore)
        {
            double[,] grid = rasterStore.GetGrid();
            double nullValue = rasterStore.NullValue;
            int columnCount = rasterStore.ColumnCount;
            int rowCount = rasterStore.RowCount;

            // Capacity is the full cell count, but only filled cells are added, in the bitmask's
            // order, so the n-th set bit matches the n-th value. Example: row [5, null, 7] gives
            // bits 1, 0, 1 and values [5, 7].
            List<double> data = new List<double>(columnCount * rowCount);
            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    if (grid[column, row] != nullValue)
                        data.Add(grid[column, row]);
                }
            }
            return data.ToArray();
        }

        public static byte[] GetLayerDataFromRasterStore(RasterStore rasterStore, TordaraDataTypes tordaraDataType)
        {
            // Both parts are built, but only what TordaraLayerData.GetDataBytes returns for the
            // given type is passed back.
            TordaraLayerData layerData = new TordaraLayerData(GetBitmaskFromRasterStore(rasterStore), GetLayerDataFromRasterStore(rasterStore));
            return layerData.GetDataBytes(tordaraDataType);
        }

        public static TordaraLayerInfo GetTordaraLayerInfoFromRasterStore(RasterStore rasterStore, string layerName, List<string> layerTags, string dataUnit,
                                                                    DataDerivativeTypes dataDerivativeType, TordaraSeason season,
                                                                    List<TordaraExtendedData> customData, string customXml, int dataDisplayPrecision)
        {
            // The TORDARA type comes from the raster's own type, so an unsupported raster type
            // throws here before anything else is set.
            TordaraLayerInfo layerInfo = new TordaraLayerInfo(ConvertRasterDataTypeToTordaraDataType(rasterStore.RasterDataType));
            layerInfo.LayerName = layerName;
            // A null tag list and a null season become empty ones; customData and customXml are
            // stored exactly as given, including null.
            layerInfo.LayerTags = layerTags ?? new List<string>();
            layerInfo.DataUnit = dataUnit;
            layerInfo.DataDerivativeType = dataDerivativeType;
            layerInfo.Season = season ?? new TordaraSeason();
            layerInfo.Comments = rasterStore.Comments;
            layerInfo.CustomData = customData;
            layerInfo.CustomXml = customXml;
            layerInfo.DataDisplayPrecision = dataDisplayPrecision;
            layerInfo.ColorTable = CreateTordaraColorTablesFromRasterStore(rasterStore);
            // The layer has no index unless the raster's DataIndex has at least one entry.
            layerInfo.DataIndex = new TordaraDataIndex() { IndexType = IndexTypes.NoIndex };
            if (rasterStore.DataIndex != null && rasterStore.DataIndex.Count > 0)
            {
                // a string index: each cell value stands for the name it is keyed with
                layerInfo.DataIndex.IndexType = IndexTypes.Single;
                layerInfo.DataIndex.IndexNames.Add(layerName);
                layerInfo.DataIndex.IndexDataType.Add(TordaraDataTypes.String);
                // Each pair is turned round: the raster's number becomes the key and its name the
                // single value, so {"Clay", 3} gives Key 3, Value ["Clay"]. The value is cast to
                // int.
                layerInfo.DataIndex.Index = rasterStore.DataIndex.Select(entry => new TordaraDataIndexEntry
                {
                    Key = (int)entry.Value,
                    Value = new List<string> { entry.Key }
                }).ToList();
            }
            return layerInfo;
        }

        /// <summary>
        /// Writes the layers as one TORDARA file. The rasters share the grid of the first one.
        /// </summary>
        public static void Create(string filename, string grower, string farm, string field, string comments, string pedigree,
                                  List<TordaraExtendedData> customData, string customXml, List<TordaraLayerInfo> layerInfos,
                                  List<RasterStore> rasterStores, TordaraCompressionMethods compressionMethod)
        {
            // rasterStores needs at least one element, or this throws. Only the first raster sets
            // the grid size, origin, cell size and SRID, so the other rasters are assumed to match
            // it.
            RasterStore firstRasterStore = rasterStores[0];
            TordaraDocumentInfo documentInfo = new TordaraDocumentInfo();
            documentInfo.CompressionMethod = compressionMethod;
            documentInfo.Grower = grower;
            documentInfo.Farm = farm;
            documentInfo.Field = field;
            documentInfo.Comments = comments;
            documentInfo.Pedigree = pedigree;
            documentInfo.CustomData = customData;
            documentInfo.CustomXml = customXml;
            documentInfo.LayerCombination = LayerCombinations.SingleLayer;
            documentInfo.GeoreferenceInfo = new TordaraGeoreferenceInfo()
            {
                NumberOfColumns = firstRasterStore.ColumnCount,
                NumberOfRows = firstRasterStore.RowCount,
                Origin = new System.Windows.Point(firstRasterStore.Envelope.X, firstRasterStore.Envelope.Y),
                PixelSize = firstRasterStore.CellWidth,
                SRID = UnitConversions.GetWGS84UtmSRID(firstRasterStore.UTMZone, firstRasterStore.UTMNS),
                WKTProj = String.Empty,
            };
            documentInfo.DataLayers = layerInfos;

            // each layer is its bitmask followed by its values
            List<byte[]> layerBytes = new List<byte[]>(rasterStores.Count);
            // Running total over all layers: each layer's bitmask starts at offset, and its data
            // starts after its bitmask bytes. Example: if layer 0 is 10 bytes with a 2-byte
            // bitmask, it gets 0 and 2, and layer 1 starts at 10.
            long offset = 0;
            for (int i = 0; i < rasterStores.Count; i++)
            {
                TordaraLayerData layerData = new TordaraLayerData(GetBitmaskFromRasterStore(rasterStores[i]), GetLayerDataFromRasterStore(rasterStores[i]));
                // The bytes are encoded with the layer info's DataType, not the raster's, and
                // layerInfos needs an entry at every raster index.
                byte[] bytes = layerData.GetAllBytes(layerInfos[i].DataType);
                // This changes the caller's TordaraLayerInfo objects. documentInfo.DataLayers is
                // the same list and is serialized only after this loop, so the XML carries these
                // offsets.
                layerInfos[i].BitmaskStartByteOffset = offset;
                layerInfos[i].DataStartByteOffset = offset + layerData.BitMaskBytes.Length;
                layerBytes.Add(bytes);
                offset += bytes.Length;
            }

            // The total of all layer lengths is the exact size, so the copy below fills the
            // section with no gaps.
            byte[] dataSection = new byte[offset];
            int dataIndex = 0;
            foreach (byte[] bytes in layerBytes)
            {
                Buffer.BlockCopy(bytes, 0, dataSection, dataIndex, bytes.Length);
                dataIndex += bytes.Length;
            }

            // Serialization must come after the offset loop; earlier, the XML would lack the
            // offsets.
            string documentInfoXml = SerializeToAndFromString.Serialize(documentInfo);
            byte[] previewBytes = TordaraRead.GetTordaraDocumentPreviewSection(documentInfo, "BRIROREN Image", 1);
            // The buffer gets one slot for each character of the XML string.
            byte[] documentInfoBytes = TordaraByteHelpers.SetString(new byte[documentInfoXml.Length], 0, documentInfoXml.Length, documentInfoXml);

            // The same compressionMethod that is recorded in documentInfo is applied when the byte
            // array is assembled.
            byte[] tordaraByteArray = TordaraWrite.CreateTordaraByteArray(previewBytes, documentInfoBytes, dataSection, compressionMethod);
            FileIoHelpers.WriteByteArrayToDisk(tordaraByteArray, filename);
        }

        #endregion
    }
}
