/*
 * Holds the seconds since the last reading, starting at zero.
 */
namespace CommonLib.Comms
{
    public class Data_Status
    {
        private int _secondsSinceLastReading = 0;
        public int SecondsSinceLastReading
        {
            get { return _secondsSinceLastReading; }
            set { _secondsSinceLastReading = value; }
        }
    }
}
