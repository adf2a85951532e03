/*
 * Wraps a fixed 256-byte georeference record and exposes each field as a property that decodes or
 * encodes a fixed slice of DataArray through ByteHelpers. Fields are packed end to end with no
 * gaps: two 36-byte strings, an int, a 4-byte string, four ints, sixteen 8-byte doubles, two ints,
 * two doubles and two ints, ending exactly at byte 256. Every setter replaces DataArray with the
 * array the helper returns, so the properties always read the current array.
 */
using System.Text;
using ZentaTra;

namespace RecordHolders.ZentaTra
{
    public class GeoreferenceRecord
    {
        public GeoreferenceRecord()
        {
            // A new record starts as 256 zero bytes, the exact span the property offsets cover
            // (the last field at 252 plus 4).
            DataArray = new byte[256];        
        }

        /// <summary>
        /// The array is kept by reference, not copied, so edits through the setters may show in the
        /// caller's array. Its length is not checked here, and the offsets assume at least 256
        /// bytes.
        /// </summary>
        public GeoreferenceRecord(byte[] array)
        {
            DataArray = array;
        }
        /// <summary>
        /// Replacing DataArray changes what every property below reads and writes.
        /// </summary>
        public byte[] DataArray { get; set; }

        /// <summary>
        /// Bytes 0 to 35. ProjectionName follows at 36, so NumberOfPoints lands at 36 + 36 = 72.
        /// </summary>
        public string CPTSSubfileName
        {
            get { return ByteHelpers.GetString(DataArray, 0, 36); }
            // The setter passes the 36-byte width to ByteHelpers.SetString and stores the array it
            // returns.
            set { DataArray = ByteHelpers.SetString(DataArray, 0, 36, value); }
        }
        public string ProjectionName
        {
            get { return ByteHelpers.GetString(DataArray, 36, 36); }
            set { DataArray = ByteHelpers.SetString(DataArray, 36, 36, value); }
        }
        public int NumberOfPoints
        {
            // The 4 passed with each GetInt32/SetInt32 is the field width, matching the 4-byte
            // step to the next offset.
            get { return ByteHelpers.GetInt32(DataArray, 72, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 72, 4, value); }
        }
        /// <summary>
        /// Four bytes, 76 to 79, read as text rather than as a number like its neighbours.
        /// </summary>
        public string RevisionNumber
        {
            get { return ByteHelpers.GetString(DataArray, 76, 4); }
            set { DataArray = ByteHelpers.SetString(DataArray, 76, 4, value); }
        }
        public int ControlPointTypeFlag
        {
            get { return ByteHelpers.GetInt32(DataArray, 80, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 80, 4, value); }
        }
        public int Zone
        {
            get { return ByteHelpers.GetInt32(DataArray, 84, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 84, 4, value); }
        }
        public int StatePlaneDatum
        {
            get { return ByteHelpers.GetInt32(DataArray, 88, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 88, 4, value); }
        }
        public int ProjectionCode
        {
            get { return ByteHelpers.GetInt32(DataArray, 92, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 92, 4, value); }
        }
        /// <summary>
        /// First of sixteen consecutive doubles. The n-th (counting from 0) sits at 96 + 8n, so
        /// Height, the sixteenth, is at 96 + 8 × 15 = 216 and the run ends at 224.
        /// </summary>
        public double EllipsoidOrRadius
        {
            get { return ByteHelpers.GetDouble(DataArray, 96, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 96, 8, value); }
        }
        public double CentralMeridian
        {
            get { return ByteHelpers.GetDouble(DataArray, 104, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 104, 8, value); }
        }
        public double NorthernmostLatitude
        {
            get { return ByteHelpers.GetDouble(DataArray, 112, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 112, 8, value); }
        }
        public double SouthernmostLatitude
        {
            get { return ByteHelpers.GetDouble(DataArray, 120, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 120, 8, value); }
        }
        public double LatitudeMeridian
        {
            get { return ByteHelpers.GetDouble(DataArray, 128, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 128, 8, value); }
        }
        public double YAxisOrigin
        {
            get { return ByteHelpers.GetDouble(DataArray, 136, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 136, 8, value); }
        }
        public double FirstCentralLineLatitude
        {
            get { return ByteHelpers.GetDouble(DataArray, 144, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 144, 8, value); }
        }
        public double SecondCentralLineLatitude
        {
            get { return ByteHelpers.GetDouble(DataArray, 152, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 152, 8, value); }
        }
        public double FirstCentralLineLongitude
        {
            get { return ByteHelpers.GetDouble(DataArray, 160, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 160, 8, value); }
        }
        public double SecondCentralLineLongitude
        {
            get { return ByteHelpers.GetDouble(DataArray, 168, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 168, 8, value); }
        }
        public double Eccentricity
        {
            get { return ByteHelpers.GetDouble(DataArray, 176, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 176, 8, value); }
        }
        public double HeightOfPerspectivePoint
        {
            get { return ByteHelpers.GetDouble(DataArray, 184, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 184, 8, value); }
        }
        public double HeightOfCenterAboveEllipsoid
        {
            get { return ByteHelpers.GetDouble(DataArray, 192, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 192, 8, value); }
        }
        public double TiltOfPlane
        {
            get { return ByteHelpers.GetDouble(DataArray, 200, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 200, 8, value); }
        }
        public double AzimuthOfUpwardTilt
        {
            get { return ByteHelpers.GetDouble(DataArray, 208, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 208, 8, value); }
        }
        public double Height
        {
            get { return ByteHelpers.GetDouble(DataArray, 216, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 216, 8, value); }
        }
        /// <summary>
        /// Flag and UnknownReserved1 fill bytes 224 to 231 between the two double blocks, so
        /// FalseEasting starts at 232.
        /// </summary>
        public int Flag
        {
            get { return ByteHelpers.GetInt32(DataArray, 224, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 224, 4, value); }
        }
        public int UnknownReserved1
        {
            get { return ByteHelpers.GetInt32(DataArray, 228, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 228, 4, value); }
        }
        public double FalseEasting
        {
            get { return ByteHelpers.GetDouble(DataArray, 232, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 232, 8, value); }
        }
        public double FalseNorthing
        {
            get { return ByteHelpers.GetDouble(DataArray, 240, 8); }
            set { DataArray = ByteHelpers.SetDouble(DataArray, 240, 8, value); }
        }
        public int DatumCode
        {
            get { return ByteHelpers.GetInt32(DataArray, 248, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 248, 4, value); }
        }
        /// <summary>
        /// Last field, bytes 252 to 255. Anything past byte 255 of a longer array is not read by
        /// any property.
        /// </summary>
        public int UnknownReserved2
        {
            get { return ByteHelpers.GetInt32(DataArray, 252, 4); }
            set { DataArray = ByteHelpers.SetInt32(DataArray, 252, 4, value); }
        }
    }
}
