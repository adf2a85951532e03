/*
 * Holds a calibration record as raw bytes: 256 zero bytes by default, or the given array kept as
 * is.
 */
namespace RecordHolders.ZentaTra
{
    public class CalibrationRecord
    {
        public CalibrationRecord()
        {
            DataArray = new byte[256];
        }

        public CalibrationRecord(byte[] array)
        {
            DataArray = array;
        }


        public byte[] DataArray { get; set; }

    }
}
