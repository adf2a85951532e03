/*
 * Holds a label file name record as raw bytes, 256 zero bytes unless an array is given, with
 * Filename mapping the first 256 bytes to text.
 */
using ZentaTra;

namespace RecordHolders.ZentaTra
{
    public class LabelFileNameRecord
    {
        public LabelFileNameRecord()
        {
            DataArray =  new byte[256];
        }

        public LabelFileNameRecord(byte[] array)
        {
            DataArray = array;
        }


        public byte[] DataArray { get; set; }


        public string Filename
        {
            get { return ByteHelpers.GetString(DataArray, 0, 256); }
            set { DataArray = ByteHelpers.SetString(DataArray, 0, 256, value); }
        }

    }
}
