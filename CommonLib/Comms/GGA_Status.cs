/*
 * Holds the latest GGA fix quality and the seconds since the last GGA reading; the quality starts
 * as Unknown and the count at zero.
 */
namespace CommonLib.Comms
{
    public class GGA_Status
    {
        private FixQuality _fixQuality = FixQuality.Unknown;
        public FixQuality FixQuality
        {
            get { return _fixQuality; }
            set { _fixQuality = value; }
        }

        private int _secondsSinceLastGgaReading = 0;
        public int SecondsSinceLastGgaReading
        {
            get { return _secondsSinceLastGgaReading; }
            set { _secondsSinceLastGgaReading = value; }
        }
    }
}
