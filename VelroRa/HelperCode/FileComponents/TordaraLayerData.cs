/*
 * Holds one layer's raster as a bit mask that marks which cells have values, plus a packed array
 * of only those values in mask order. GetDataBytes encodes the values as a chosen numeric type.
 * GetAllBytes puts the mask bytes in front of them. GetDataAsGrid expands the values back into a
 * full column-by-row grid, reading one value per set bit and filling unset cells with a
 * caller-given null value.
 */
namespace VelroRa.HelperCode.FileComponents
{
    using CommonLib.HelperCode.Extensions;
    using System;
    using System.Collections;
    using System.Linq;

    public class TordaraLayerData
    {
        public TordaraLayerData(BitArray bitMask, double[] data)
        {
            this.BitMask = bitMask;
            this.Data = data;
        }

        public BitArray BitMask { get; set; }

        public double[] Data { get; set; }

        public byte[] BitMaskBytes
        {
            get
            {
                return BitMask.GetInternalByteArray();
            }
        }

        public byte[] GetDataBytes(TordaraDataTypes layerDataType)
        {
            // The output length is the per-type size times Data.Length; with a size of 4, ten
            // values give 40 bytes.
            int byteCount = TordaraDataTypesByteSizes.Sizes[layerDataType];
            // nullCount holds the number of stored values, which is Data.Length.
            int nullCount = this.Data.Length;

            int sumByteCount = byteCount * nullCount;
            byte[] byteArray = new byte[sumByteCount];
            int index = 0;
            // index moves forward by one element width per value, so element i starts at byte i ×
            // byteCount.
            for (int i = 0; i < nullCount; index += byteCount, i++)
            {
                switch (layerDataType)
                {
                    case TordaraDataTypes.String:
                        throw new NotImplementedException();

                    case TordaraDataTypes.Bit:
                        throw new NotImplementedException();

                    case TordaraDataTypes.Sbyte:
                        // Convert.ToSByte rounds to the nearest integer and throws
                        // OverflowException outside -128..127; the cast to byte keeps the bit
                        // pattern, so -1 is stored as 0xFF.
                        byteArray[index] = (byte)Convert.ToSByte(this.Data[i]);
                        break;

                    case TordaraDataTypes.Byte:
                        byteArray[index] = Convert.ToByte(this.Data[i]);
                        break;

                    case TordaraDataTypes.Int16:
                        // Copying byteCount bytes from BitConverter output requires the size table
                        // entry to equal the type's width; bytes come out in the machine's byte
                        // order.
                        Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToInt16(this.Data[i])), 0, byteArray, index, byteCount);
                        break;

                    case TordaraDataTypes.Uint16:
                        Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToUInt16(this.Data[i])), 0, byteArray, index, byteCount);
                        break;

                    case TordaraDataTypes.Int32:
                        Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToInt32(this.Data[i])), 0, byteArray, index, byteCount);
                        break;

                    case TordaraDataTypes.Uint32:
                        Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToUInt32(this.Data[i])), 0, byteArray, index, byteCount);
                        break;

                    case TordaraDataTypes.Int64:
                        Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToInt64(this.Data[i])), 0, byteArray, index, byteCount);
                        break;

                    case TordaraDataTypes.Uint64:
                        Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToUInt64(this.Data[i])), 0, byteArray, index, byteCount);
                        break;

                    case TordaraDataTypes.Float:
                        Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToSingle(this.Data[i])), 0, byteArray, index, byteCount);
                        break;

                    case TordaraDataTypes.Double:
                        Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToDouble(this.Data[i])), 0, byteArray, index, byteCount);
                        break;

                    case TordaraDataTypes.RGB24bit:
                        throw new NotImplementedException();

                    case TordaraDataTypes.ARGB32bit:
                        // ARGB colours are stored as a rounded Int32, so each double must already
                        // hold the packed colour within Int32 range.
                        Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToInt32(this.Data[i])), 0, byteArray, index, byteCount);
                        break;
                }
            }
            return byteArray;
        }

        public byte[] GetAllBytes(TordaraDataTypes layerDataType)
        {
            byte[] byteBitMask = this.BitMaskBytes;
            byte[] byteData = GetDataBytes(layerDataType);

            // The layout is the mask bytes first, then the encoded values, with no length field
            // between them.
            byte[] fullArray = new byte[byteBitMask.Length + byteData.Length];
            Buffer.BlockCopy(byteBitMask, 0, fullArray, 0, byteBitMask.Length);
            Buffer.BlockCopy(byteData, 0, fullArray, byteBitMask.Length, byteData.Length);

            return fullArray;
        }

        public int NumberOfNonNullPixels 
        {
            get 
            {
                // Counts set bits by enumerating every bit in the mask.
                return this.BitMask.Cast<bool>().Where(m=> m == true).Count();
            } 
        }

        /// <summary>
        /// The grid is indexed [column, row]. Cells beyond the end of BitMask are never visited, so
        /// they keep the default 0 rather than nullValue.
        /// </summary>
        public double[,] GetDataAsGrid(int columnCount, int rowCount, double nullValue)
        {
            // Create the empty output grid
            double[,] gridOutput = new double[columnCount, rowCount];

            // We use an index to keep track of what
            // value in 'Data' we are handling.
            int dataIndex = 0;

            // Now, loop over all cells in the full 'BitMask'.
            // Those cells are always equal, or larger than the
            // actual number of cells in the output grid.
            for (int i = 0; i < this.BitMask.Length && i < columnCount * rowCount; i++)
            {
                // Calculate the grid position of each position in 'BitMask'
                int rowIndex = (int)Math.Floor((i / (double)columnCount));
                // With columnCount 4 and i = 9, rowIndex is 2 and columnIndex is 9 − 8 = 1, so the
                // mask is laid out row by row.
                int columnIndex = i - rowIndex * columnCount;

                // Check if this position has a value
                if (this.BitMask[i] == true)
                {
                    // Data is consumed only on set bits, so value k belongs to the k-th set bit in
                    // row-major order.
                    gridOutput[columnIndex, rowIndex] = this.Data[dataIndex];
                    dataIndex += 1;
                }
                else
                {
                    // Unset bits take no value from Data, so dataIndex does not advance.
                    gridOutput[columnIndex, rowIndex] = nullValue;
                }
            }
            return gridOutput;
        }
    }
}
