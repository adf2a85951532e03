/*
 * Maps data type codes to byte widths and converts raster library data types to DataTypes; both
 * methods throw for codes they do not handle rather than returning a default.
 */
using System;

namespace ZentaTra.HelperCode
{
    public static class DataTypeHelpers
    {
        #region Methods

        public static int BytesForDataType(DataTypes dataType)
        {
            // Every case below either assigns result or throws, so this starting value of 8 is
            // always replaced.
            int result = 8;
            switch (dataType)
            {
                case DataTypes.Bit:
                    result = 1;
                    break;
                case DataTypes.UnsignedChar:
                case DataTypes.Char:
                case DataTypes.UnsignedShort:
                case DataTypes.Short:
                    result = 2;
                    break;
                case DataTypes.Float:
                    result = 4;
                    break;
                case DataTypes.UnsignedLong:
                case DataTypes.Long:
                case DataTypes.Double:
                    result = 8;
                    break;
                // DisplayOnlyInteger24bit reports 4 bytes, matching the four bytes
                // RasterStoreHelpers copies per pixel for that type.
                case DataTypes.DisplayOnlyInteger24bit:
                    result = 4;
                    break;
                // Any value not listed, including an integer cast to DataTypes outside the named
                // members, throws a general Exception naming the value.
                default:
                    throw new Exception("Hmm. this data type is inavlid - " + dataType.ToString());
            }
            return result;
        }

        /// <summary>
        /// ColorTable maps to Char, while Bit, Byte and any unlisted member throw
        /// NotImplementedException, so callers get no fallback type.
        /// </summary>
        public static DataTypes GetDataTypeForRasterDataType(MapLib.RasterDataTypes rasterDataType)
        {
            switch (rasterDataType)
            {
                case MapLib.RasterDataTypes.Bit:
                    throw new NotImplementedException();
                case MapLib.RasterDataTypes.Byte:
                    throw new NotImplementedException();
                case MapLib.RasterDataTypes.ColorTable:
                    return DataTypes.Char;
                case MapLib.RasterDataTypes.Int16:
                    return DataTypes.Short;
                case MapLib.RasterDataTypes.Int32:
                    return DataTypes.Long;
                case MapLib.RasterDataTypes.Single:
                    return DataTypes.Float;
                case MapLib.RasterDataTypes.Double:
                    return DataTypes.Double;
                case MapLib.RasterDataTypes.UInt16:
                    return DataTypes.UnsignedShort;
                case MapLib.RasterDataTypes.UInt32:
                    return DataTypes.UnsignedLong;
                default:
                    throw new NotImplementedException();
            }
        }

        #endregion Methods
    }
}
