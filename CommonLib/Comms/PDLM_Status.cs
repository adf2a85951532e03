/*
 * Turns a seconds-since-last-reading count into a lost-signal message once it reaches five
 * seconds.
 */
namespace CommonLib.Comms
{
    public class PDLM_Status
    {
        private int _lostSignalTimeInSeconds = 5;

        private int _secondsSinceLastReading = 0;
        public int SecondsSinceLastReading
        {
            get { return _secondsSinceLastReading; }
            set
            {
                _secondsSinceLastReading = value;

                // The check runs only on set: 5 or more gives the message and 4 clears it, and a
                // value written straight to Status is replaced on the next set.
                if (_lostSignalTimeInSeconds <= _secondsSinceLastReading)
                    Status = "Signal lost!";
                else
                    Status = string.Empty;
            }
        }

        private string _status = string.Empty;
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }
    }
}
