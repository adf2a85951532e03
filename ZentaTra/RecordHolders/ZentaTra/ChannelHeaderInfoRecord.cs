/*
 * Wraps one 256-byte channel header and exposes each field as a property at a fixed byte offset.
 * Strings, shorts, ints and doubles go through ByteHelpers, and their setters replace DataArray
 * with the array ByteHelpers returns. Single-byte flags are read and written directly through the
 * array indexer. In order, the fields are: four 32-byte strings, shorts and byte flags at 128 to
 * 143, eight doubles at 144 to 207, shorts and an int at 208 to 217, a 33-byte string, one flag
 * byte at 251, and an int that ends exactly at byte 256.
 */
using System;
using ZentaTra;

namespace RecordHolders.ZentaTra
{
    public class ChannelHeaderInfoRecord
    {
        public ChannelHeaderInfoRecord()
        {
            // A blank record is 256 zero bytes, matching the size DDS_MIFObject reads for a
            // channel header.
            DataArray = new byte[256];
        }

        public ChannelHeaderInfoRecord(byte[] array)
        {
            // The array is kept, not copied, so byte-flag setters change the caller's array in
            // place.
            DataArray = array;
        }

        public byte[] DataArray { get; set; }

        public string NameOfCreatingModule
        {
            // The four 32-byte string slots at offsets 0, 32, 64 and 96 fill bytes 0 to 127.
            get { return ByteHelpers.GetString(DataArray, 0, 32); }
            set { DataArray = ByteHelpers.SetString(DataArray, 0, 32, value); }
        }

        public string DataTypeName
        {
            get { return ByteHelpers.GetString(DataArray, 32, 32); }
            set { DataArray = ByteHelpers.SetString(DataArray, 32, 32, value); }
        }

        public string DataUnits
        {
            get { return ByteHelpers.GetString(DataArray, 64, 32); }
            set { DataArray = ByteHelpers.SetString(DataArray, 64, 32, value); }
        }

        public string DataSourceDescriptor
        {
            get { return ByteHelpers.GetString(DataArray, 96, 32); }
            set { DataArray = ByteHelpers.SetString(DataArray, 96, 32, value); }
        }

        /// <summary>
        /// Returns a binary coded signed integer. Used in channels containing data that is not of type UCHAR
        /// or CHAR; in all other cases this datum is equal to 1.
        /// </summary>
        public short BytesPerPixel
        {
            // WriteLayerGrid uses this value as the byte step between columns and as the number of
            // bytes copied per pixel.
            get { return ByteHelpers.GetInt16(DataArray, 128, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 128, 2, value); }
        }

        /// <summary>
        /// Indicates the type of data the pixels in the channel contain. 
        /// Signifies the range of values the data may contain.
        /// </summary>
        public short DataTypeFlag
        {
            // WriteLayerGrid casts this value to DataTypes to choose how each pixel is encoded.
            get { return ByteHelpers.GetInt16(DataArray, 130, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 130, 2, value); }
        }

        /// <summary>
        /// Indicates what kind of processing has been done to modify the content of the channel
        /// </summary>
        public int ProcessingFlag
        {
            get { return DataArray[132]; }
            // Convert.ToByte throws OverflowException for values outside 0 to 255, and the getter
            // always returns a value in that range.
            set { DataArray[132] = Convert.ToByte(value); }
        }

        /// <summary>
        /// Identifies the origin of the data in the channel, according to survey of data type.
        /// </summary>
        public int DataBaseFlag
        {
            get { return DataArray[133]; }
            set { DataArray[133] = Convert.ToByte(value); }
        }

        /// <summary>
        /// Describes the type of unit applicable to Xworld coordinates, if any.
        /// </summary>
        public int XAxisUnitTypeFlag
        {
            // Bytes 134 to 139 hold X, Y and Z unit-type and units flags in pairs, one byte each.
            get { return DataArray[134]; }
            set { DataArray[134] = Convert.ToByte(value); }
        }

        public int XAxisUnitsFlag
        {
            get { return DataArray[135]; }
            set { DataArray[135] = Convert.ToByte(value); }
        }

        public int YAxisUnitTypeFlag
        {
            get { return DataArray[136]; }
            set { DataArray[136] = Convert.ToByte(value); }
        }

        public int YAxisUnitsFlag
        {
            get { return DataArray[137]; }
            set { DataArray[137] = Convert.ToByte(value); }
        }

        public int ZAxisUnitTypeFlag
        {
            get { return DataArray[138]; }
            set { DataArray[138] = Convert.ToByte(value); }
        }

        public int ZAxisUnitsFlag
        {
            get { return DataArray[139]; }
            set { DataArray[139] = Convert.ToByte(value); }
        }

        public short NotUsed
        {
            // Two bytes at 140 to 141 sit between the last axis flag and ScaleCode.
            get { return ByteHelpers.GetInt16(DataArray, 140, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 140, 2, value); }
        }

        public short ScaleCode
        {
            get { return ByteHelpers.GetInt16(DataArray, 142, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 142, 2, value); }
        }

        public double ScalingCoefficientA0
        {
            // Coefficients A0 to A3 are consecutive 8-byte doubles at bytes 144, 152, 160 and 168.
            get { return ByteHelpers.GetDouble(DataArray, 144, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 144, 8, value); }
        }

        public double ScalingCoefficientA1
        {
            get { return ByteHelpers.GetDouble(DataArray, 152, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 152, 8, value); }
        }

        public double ScalingCoefficientA2
        {
            get { return ByteHelpers.GetDouble(DataArray, 160, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 160, 8, value); }
        }

        public double ScalingCoefficientA3
        {
            get { return ByteHelpers.GetDouble(DataArray, 168, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 168, 8, value); }
        }

        public double MinimumZDataValueInChannel_ColorEnhancement
        {
            // The colour-enhancement minimum and maximum, at bytes 176 and 184, are separate from
            // the channel minimum and maximum at 192 and 200.
            get { return ByteHelpers.GetDouble(DataArray, 176, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 176, 8, value); }
        }

        public double MaximumZDataValueInChannel_ColorEnhancement
        {
            get { return ByteHelpers.GetDouble(DataArray, 184, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 184, 8, value); }
        }

        public double MinimumZDataValueInChannel
        {
            // WriteLayerGrid overwrites this value and MaximumZDataValueInChannel with the min and
            // max it is given before writing the header back.
            get { return ByteHelpers.GetDouble(DataArray, 192, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 192, 8, value); }
        }

        public double MaximumZDataValueInChannel
        {
            get { return ByteHelpers.GetDouble(DataArray, 200, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 200, 8, value); }
        }

        public short FormatFlag
        {
            get { return ByteHelpers.GetInt16(DataArray, 208, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 208, 2, value); }
        }

        public short PrecisionFlag
        {
            get { return ByteHelpers.GetInt16(DataArray, 210, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 210, 2, value); }
        }

        public int NotUsed2
        {
            get { return ByteHelpers.GetInt32(DataArray, 212, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 212, 4, value); }
        }

        public short NumberOfThematicColorEntries
        {
            // Two bytes at 216 to 217.
            get { return ByteHelpers.GetInt16(DataArray, 216, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 216, 2, value); }
        }

        public string NotUsed3
        {
            // 33 bytes covers offsets 218 to 250, which leaves byte 251 for LabelFileFlag.
            get { return ByteHelpers.GetString(DataArray, 218, 33); }
            set { DataArray = ByteHelpers.SetString(DataArray, 218, 33, value); }
        }

        public int LabelFileFlag
        {
            get { return DataArray[251]; }
            set { DataArray[251] = Convert.ToByte(value); }
        }

        public int FileSetKeyGeneratedFromTime
        {
            // The last four bytes of the record, 252 to 255.
            get { return ByteHelpers.GetInt32(DataArray, 252, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 252, 4, value); }
        }
    }
}
