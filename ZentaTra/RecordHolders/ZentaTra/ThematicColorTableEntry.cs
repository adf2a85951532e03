using System;
using ZentaTra;

namespace RecordHolders.ZentaTra
{
    /// <summary>
    /// One 24-byte entry of a channel's thematic colour table: a value range and its colour.
    /// </summary>
    public class ThematicColorTableEntry
    {
        /// <summary>
        /// Starts as 24 zero bytes: two doubles at 0 and 8, then three Int16 colour values at 16,
        /// 18 and 20.
        /// </summary>
        public ThematicColorTableEntry()
        {
            DataArray = new byte[24];
        }

        /// <summary>
        /// Keeps the caller's array without copying it. The properties read bytes 0 to 21, and
        /// bytes 22 and 23 have no property.
        /// </summary>
        public ThematicColorTableEntry(byte[] array)
        {
            DataArray = array;
        }

        public byte[] DataArray { get; set; }

        public double MinimumValue
        {
            get { return ByteHelpers.GetDouble(DataArray, 0); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 0, 8, value); }
        }

        public double MaximumValue
        {
            get { return ByteHelpers.GetDouble(DataArray, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 8, 8, value); }
        }

        public Int16 RedIntensity
        {
            get { return ByteHelpers.GetInt16(DataArray, 16, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 16, 2, value); }
        }

        public Int16 GreenIntensity
        {
            get { return ByteHelpers.GetInt16(DataArray, 18, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 18, 2, value); }
        }

        public Int16 BlueIntensity
        {
            get { return ByteHelpers.GetInt16(DataArray, 20, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 20, 2, value); }
        }
    }
}
