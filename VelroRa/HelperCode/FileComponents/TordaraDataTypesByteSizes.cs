/*
 * Gives the size in bytes of one element of each layer data type, built once on first access and
 * then shared by every caller.
 */
using System;
using System.Collections.Generic;

namespace VelroRa.HelperCode.FileComponents
{
    public class TordaraDataTypesByteSizes
    {
        static Dictionary<TordaraDataTypes, int> _sizes;
        public static Dictionary<TordaraDataTypes, int> Sizes
        {
            get
            {
                // Filled on the first read only. For example, Int16 maps to 2, so 10,000 Int16
                // values take 20,000 bytes, and RGB24bit counts three bytes per element; a lookup
                // of any type not listed here throws KeyNotFoundException through the indexer.
                if (_sizes == null)
                {
                    _sizes = new Dictionary<TordaraDataTypes, int>
                        {
                            { TordaraDataTypes.Sbyte, 1 },
                            { TordaraDataTypes.Byte, 1 },
                            { TordaraDataTypes.Int16, 2 },
                            { TordaraDataTypes.Uint16, 2 },
                            { TordaraDataTypes.Int32, 4 },
                            { TordaraDataTypes.Uint32, 4 },
                            { TordaraDataTypes.Int64, 8 },
                            { TordaraDataTypes.Uint64, 8 },
                            { TordaraDataTypes.Float, 4 },
                            { TordaraDataTypes.Double, 8 },
                            { TordaraDataTypes.RGB24bit, 3 },
                            { TordaraDataTypes.ARGB32bit, 4 }
                        };
                }

                return _sizes;
            }
        }
    }
}
