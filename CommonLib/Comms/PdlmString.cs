/*
 * Holds one reading record as plain get/set properties with no checks: the computer time it was
 * taken, a message time, two readings each paired with an in-phase value, and a string index.
 */
using System;

namespace CommonLib.Comms
{
    public class PdlmString
    {
        /// <summary>
        /// new DateTime() equals DateTime.MinValue, so an unset ComputerTime reads as midnight, 1
        /// January of year 1.
        /// </summary>
        private DateTime _computerTime = new DateTime();
        /// <summary>
        /// MessageTime is an int kept apart from ComputerTime; nothing here ties the two together.
        /// </summary>
        private int _messageTime = 0;
        private double _reading1 = 0;
        private double _reading1Inphase = 0.0;
        private double _reading2 = 0;
        private double _reading2Inphase = 0.0;
        private int _stringIndex = 0;

        public PdlmString()
        { }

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

        public int StringIndex
        {
            get { return _stringIndex; }
            set { _stringIndex = value; }
        }
    }
}
