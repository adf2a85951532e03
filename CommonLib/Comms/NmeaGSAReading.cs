/*
 * Holds the fields of one GSA reading as plain get/set properties: a computer timestamp, the
 * dimension and fix modes, up to twelve satellite numbers, and the PDOP, HDOP and VDOP values.
 * ToString flattens them into one comma-separated line. In the satellite array, short.MinValue
 * marks an empty slot.
 */
using System;
using System.Linq;
using System.Text;

namespace CommonLib.Comms
{
    /// <summary>
    /// Holder for the GSA NMEA sentence.
    /// </summary>
    public class NmeaGSAReading
    {
        private DateTime _computerTime = new DateTime();
        private string _dimensionMode;
        private int _fixMode = 0;
        private short[] _satellites;
        private double _pdop;
        private double _hdop;
        private double _vdop;

        public NmeaGSAReading()
        { }

        public DateTime ComputerTime
        {
            get { return _computerTime; }
            set { _computerTime = value; }
        }

        public string DimensionMode
        {
            get { return _dimensionMode; }
            set { _dimensionMode = value; }
        }

        public int FixMode
        {
            get { return _fixMode; }
            set { _fixMode = value; }
        }

        public short[] Satellites
        {
            get { return _satellites; }
            set { _satellites = value; }
        }

        public double PDOP
        {
            get { return _pdop; }
            set { _pdop = value; }
        }

        public double HDOP
        {
            get { return _hdop; }
            set { _hdop = value; }
        }

        public double VDOP
        {
            get { return _vdop; }
            set { _vdop = value; }
        }

        /// <summary>
        /// Example.
        /// $GPGSA,A,3,15,13,05,20,,,,,,,,,2.6,2.0,2.0*31
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Unlike the example sentence, the output begins with the computer timestamp rather
            // than a talker tag, and it ends without a checksum.
            sb.Append(ComputerTime.ToString() + ",");
            sb.Append(DimensionMode + ",");
            sb.Append(FixMode + ",");

            // spit out 12 satellites
            for (int i = 0; i < 12; i++)
            {
                // Slots past the array's end print as empty fields, so the line always has twelve
                // satellite columns; a 4-element array gives four numbers and then eight empty
                // fields.
                if (i < Satellites.Length)
                {
                    // short.MinValue is written as an empty field, like the blank satellite
                    // positions in the example sentence.
                    if (Satellites[i] == short.MinValue)
                        sb.Append(",");
                    else
                        sb.Append(Satellites[i].ToString() + ",");
                }
                else
                {
                    sb.Append(",");
                }
            }

            sb.Append(PDOP.ToString() + ",");
            sb.Append(HDOP.ToString() + ",");
            // VDOP comes last with no trailing comma, so the line ends on a value rather than an
            // empty field.
            sb.Append(VDOP.ToString());
            return sb.ToString();
        }
    }
}
