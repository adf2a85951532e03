/*
 * Wraps a header byte array and exposes each field as a property at a fixed byte offset and width,
 * reading and writing through ByteHelpers. Fields run from a 16-byte identifier at offset 0,
 * through four 32-byte descriptor strings, to seven 4-byte integers ending at offset 248; offsets
 * 89 to 91 and 248 to 255 are not mapped by any property. RasterStoreHelpers reads the extent,
 * channel, pixel size and offset fields from this record to locate and place pixel data.
 */
using System;
using System.Text;
using ZentaTra;

namespace RecordHolders.ZentaTra
{
    public class MainHeaderInfoRecord
    {
        #region Constructors

        /// <summary>
        /// A new record starts as 256 zero bytes, enough for every property offset below.
        /// </summary>
        public MainHeaderInfoRecord()
        {
            DataArray = new byte[256];
        }

        /// <summary>
        /// Stores the caller's array reference as is, so later changes through either side are seen
        /// by both; no length check is made here.
        /// </summary>
        public MainHeaderInfoRecord(byte[] headerArray)
        {
            DataArray = headerArray;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Every setter below reassigns this property to the array ByteHelpers returns, so keep
        /// reading DataArray after a set rather than an earlier reference.
        /// </summary>
        public byte[] DataArray { get; set; }

        public string FileID
        {
            get { return ByteHelpers.GetString(DataArray, 0, 16); }
            set { DataArray = ByteHelpers.SetString(DataArray, 0, 16, value); }
        }

        public string FileRevisionLevel
        {
            get { return ByteHelpers.GetString(DataArray, 16, 8); }
            set { DataArray = ByteHelpers.SetString(DataArray, 16, 8, value); }
        }

        public string HostID
        {
            get { return ByteHelpers.GetString(DataArray, 24, 8); }
            set { DataArray = ByteHelpers.SetString(DataArray, 24, 8, value); }
        }

        /// <summary>
        /// Initial and last element bound the columns inclusively; RasterStoreHelpers computes
        /// columns as last minus initial plus one, and uses the initial element for the envelope's
        /// left edge.
        /// </summary>
        public int InitialElementOfFile
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 32, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 32, 4, value); }
        }

        public int LastElementOfFile
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 36, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 36, 4, value); }
        }

        /// <summary>
        /// Initial and last line bound the rows the same way, and the last line also sets the
        /// envelope's bottom edge.
        /// </summary>
        public int InitialLineOfFile
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 40, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 40, 4, value); }
        }

        public int LastLineOfFile
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 44, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 44, 4, value); }
        }

        public int NumberOfChannels
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 48, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 48, 4, value); }
        }

        public Int16 MaximumBytesPerPixel
        {
            get { return (Int16)ByteHelpers.GetInt16(DataArray, 52, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 52, 2, value); }
        }

        public Int16 DefaultDataTypeFlag
        {
            get { return (Int16)ByteHelpers.GetInt16(DataArray, 54, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 54, 2, value); }
        }

        /// <summary>
        /// Offsets and pixel sizes are 8-byte doubles at offsets 56 to 87; the loader derives the
        /// envelope corners from them together with the element and line bounds.
        /// </summary>
        public double XAxisOffset
        {
            get { return (double)ByteHelpers.GetDouble(DataArray, 56, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 56, 8, value); }
        }

        public double YAxisOffset
        {
            get { return (double)ByteHelpers.GetDouble(DataArray, 64, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 64, 8, value); }
        }

        public double XAxisPixelSize
        {
            get { return (double)ByteHelpers.GetDouble(DataArray, 72, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 72, 8, value); }
        }

        public double YAxisPixelSize
        {
            get { return (double)ByteHelpers.GetDouble(DataArray, 80, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 80, 8, value); }
        }

        /// <summary>
        /// Only the single byte at offset 88 is used: the getter returns 0 to 255, and
        /// Convert.ToByte in the setter throws OverflowException for values outside that range.
        /// </summary>
        public Int32 ProjectionFlag
        {
            get { return DataArray[88]; }
            set { DataArray[88] = Convert.ToByte(value); }
        }
        
        public string XCoordinateDescriptor
        {
            get { return ByteHelpers.GetString(DataArray, 92, 32); }
            set { DataArray = ByteHelpers.SetString(DataArray, 92, 32, value); }
        }

        public string YCoordinateDescriptor
        {
            get { return ByteHelpers.GetString(DataArray, 124, 32); }
            set { DataArray = ByteHelpers.SetString(DataArray, 124, 32, value); }
        }

        public string XCoordinateUnits
        {
            get { return ByteHelpers.GetString(DataArray, 156, 32); }
            set { DataArray = ByteHelpers.SetString(DataArray, 156, 32, value); }
        }

        public string YCoordinateUnits
        {
            get { return ByteHelpers.GetString(DataArray, 188, 32); }
            set { DataArray = ByteHelpers.SetString(DataArray, 188, 32, value); }
        }

        /// <summary>
        /// RasterStoreHelpers uses BytesInHeader as the offset where pixel data starts.
        /// </summary>
        public int BytesInHeader
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 220, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 220, 4, value); }
        }

        /// <summary>
        /// BytesPerDataRecord is the size of one channel's record for one line, and a whole line
        /// spans NumberOfChannels of them.
        /// </summary>
        public int BytesPerDataRecord
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 224, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 224, 4, value); }
        }

        public int BytesInFileHeader
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 228, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 228, 4, value); }
        }

        public int BytesPerChannelHeader
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 232, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 232, 4, value); }
        }

        public int ByteOffsetForComments
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 236, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 236, 4, value); }
        }

        public int ByteOffsetForGeoreferenceRecords
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 240, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 240, 4, value); }
        }

        public int ByteOffsetForCalibrationRecord
        {
            get { return (int)ByteHelpers.GetInt32(DataArray, 244, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 244, 4, value); }
        }

        #endregion Properties
    }
}
