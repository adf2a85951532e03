/*
 * Holds a control point file name record as raw bytes, 256 by default; Filename reads and writes
 * text over bytes 0 to 255.
 */
using ZentaTra;

namespace RecordHolders.ZentaTra
{
    public class ControlPointFileNameRecord
    {
        public ControlPointFileNameRecord()
        {
            DataArray = new byte[256];
        }

        public ControlPointFileNameRecord(byte[] array)
        {
            DataArray = array;
        }


        public byte[] DataArray { get; set; }


        public string Filename
        {
            get { return ByteHelpers.GetString(DataArray, 0, 256); }
            // DataArray becomes whatever array SetString returns.
            set { DataArray = ByteHelpers.SetString(DataArray, 0, 256, value); }
        }

    }
}
