using System;
using ZentaTra;

namespace RecordHolders.ZentaTra
{
    /// <summary>
    /// The last two records (512 bytes) of a channel header: the farm data of the layer.
    /// </summary>
    public class FarmProductData
    {
        #region Constructors

        /// <summary>
        /// Starts as 512 zero bytes, the size of the two records it covers.
        /// </summary>
        public FarmProductData()
        {
            DataArray = new byte[512];
        }

        /// <summary>
        /// Keeps the caller's array itself, not a copy, so later property sets change that array.
        /// The properties address bytes 0 to 219.
        /// </summary>
        public FarmProductData(byte[] array)
        {
            DataArray = array;
        }

        #endregion Constructors

        #region Properties

        public byte[] DataArray { get; set; }

        /// <summary>
        /// The text fields lie back to back: 16, 64, 32, 64 and 32 bytes at offsets 0, 16, 80, 112
        /// and 176, ending at byte 208.
        /// </summary>
        public string ProductIdentificationString
        {
            get { return ByteHelpers.GetString(DataArray, 0, 16); }
            set { DataArray = ByteHelpers.SetString(DataArray, 0, 16, value); }
        }

        public string FieldName
        {
            get { return ByteHelpers.GetString(DataArray, 16, 64); }
            set { DataArray = ByteHelpers.SetString(DataArray, 16, 64, value); }
        }

        public string SeasonName
        {
            get { return ByteHelpers.GetString(DataArray, 80, 32); }
            set { DataArray = ByteHelpers.SetString(DataArray, 80, 32, value); }
        }

        public string LayerName
        {
            get { return ByteHelpers.GetString(DataArray, 112, 64); }
            set { DataArray = ByteHelpers.SetString(DataArray, 112, 64, value); }
        }

        public string CropType
        {
            get { return ByteHelpers.GetString(DataArray, 176, 32); }
            set { DataArray = ByteHelpers.SetString(DataArray, 176, 32, value); }
        }

        /// <summary>
        /// Six two-byte values follow, from byte 208 to 219; bytes 220 to 511 have no property.
        /// </summary>
        public Int16 SeasonStartYear
        {
            get { return ByteHelpers.GetInt16(DataArray, 208, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 208, 2, value); }
        }

        public Int16 SeasonStartMonth
        {
            get { return ByteHelpers.GetInt16(DataArray, 210, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 210, 2, value); }
        }

        public Int16 SeasonStartDay
        {
            get { return ByteHelpers.GetInt16(DataArray, 212, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 212, 2, value); }
        }

        public Int16 SeasonStopYear
        {
            get { return ByteHelpers.GetInt16(DataArray, 214, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 214, 2, value); }
        }

        public Int16 SeasonStopMonth
        {
            get { return ByteHelpers.GetInt16(DataArray, 216, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 216, 2, value); }
        }

        public Int16 SeasonStopDay
        {
            get { return ByteHelpers.GetInt16(DataArray, 218, 2); }
            set { DataArray = ByteHelpers.SetInt16(DataArray, 218, 2, value); }
        }

        #endregion Properties
    }
}
