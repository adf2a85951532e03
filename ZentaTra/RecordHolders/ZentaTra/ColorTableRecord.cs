/*
 * Holds a color table record as raw bytes, 512 by default, read and written as 16-bit values per
 * level.
 */
using System;
using ZentaTra;

namespace RecordHolders.ZentaTra
{
    public class ColorTableRecord
    {
        public ColorTableRecord()
        {
            DataArray = new byte[512];
        }

        public ColorTableRecord(byte[] array)
        {
            DataArray = array;
        }

        public byte[] DataArray { get; set; }

        /// <summary>
        /// Each level takes two bytes, so level 3 maps to bytes 6 and 7.
        /// </summary>
        public Int16 GetColorValue(int level)
        {
            return (Int16)ByteHelpers.GetInt16(DataArray, level * 2, 2);
        }

        public void SetColorValue(int level, Int16 val)
        {
            ByteHelpers.SetInt16(DataArray, level * 2, 2, val);
        }
    }
}
