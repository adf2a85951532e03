using System;

namespace CommonLib.Comms
{
    /// <summary>
    /// One DualEm reading: the first $PDLM string gives readings 1 and 2, the second (DualEm42 only) readings 3 and 4.
    /// </summary>
    public class PdlmReading
    {
        private int _dualEmType = 1;
        private DateTime _computerTime = new DateTime();
        private int _messageTime = 0;
        private double _reading1 = 0.0;
        private double _reading1Inphase = 0.0;
        private double _reading2 = 0.0;
        private double _reading2Inphase = 0.0;
        private double _reading3 = 0.0;
        private double _reading3Inphase = 0.0;
        private double _reading4 = 0.0;
        private double _reading4Inphase = 0.0;

        public PdlmReading(int dualEmType)
        {
            _dualEmType = dualEmType;
        }

        public DateTime ComputerTime
        {
            get { return _computerTime; }
            set { _computerTime = value; }
        }

        public int MessageTime
        {
            get { return _messageTime; }
            set { _messageTime = value; }
        }

        public double Reading1
        {
            get { return _reading1; }
            set { _reading1 = value; }
        }

        public double Reading1Inphase
        {
            get { return _reading1Inphase; }
            set { _reading1Inphase = value; }
        }

        public double Reading2
        {
            get { return _reading2; }
            set { _reading2 = value; }
        }

        public double Reading2Inphase
        {
            get { return _reading2Inphase; }
            set { _reading2Inphase = value; }
        }

        public double Reading3
        {
            get { return _reading3; }
            set { _reading3 = value; }
        }

        public double Reading3Inphase
        {
            get { return _reading3Inphase; }
            set { _reading3Inphase = value; }
        }

        public double Reading4
        {
            get { return _reading4; }
            set { _reading4 = value; }
        }

        public double Reading4Inphase
        {
            get { return _reading4Inphase; }
            set { _reading4Inphase = value; }
        }
    }
}
