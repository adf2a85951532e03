using System;
using System.Globalization;
using System.Text;

namespace CommonLib.Comms
{
    /// <summary>
    /// This class turns the text coming from a DualEm conductivity sensor into PdlmStrings.
    /// Example: "$PDLM1,183735.0,15.21,0.52,14.61,0.08*76"
    /// ($PDLM1 or $PDLM2, time hhmmss.s, reading 1, reading 1 inphase, reading 2, reading 2 inphase, checksum)
    /// </summary>
    public class DualEm21
    {
        #region Events

        public delegate void PDLM_EventHandler(object sender, PdlmString pdlmString);

        /// <summary>
        /// This event fires when a $PDLM1 or $PDLM2 string with a good checksum is received.
        /// </summary>
        public event PDLM_EventHandler PdlmStringEvent;

        #endregion Events

        #region Members
        /// <summary>
        /// Holds the text after the last line break until the rest of that line arrives.
        /// </summary>
        private StringBuilder _cachedData = new StringBuilder();
        private CultureInfo _provider = CultureInfo.InvariantCulture;
        #endregion Members

        /// <summary>
        /// Adds the text received so far. Complete lines are parsed, the rest is kept for the next call.
        /// </summary>
        public void AddData(string data)
        {
            _cachedData.Append(data);

            string cachedData = _cachedData.ToString();
            // Example: for the buffer "A\r\nB" this gives 2, so "A\r" is parsed and "B" is kept.
            // Until a CR or LF arrives, nothing is parsed and all text stays buffered.
            int endOfLastLine = cachedData.LastIndexOfAny(new char[] { '\r', '\n' });
            if (endOfLastLine < 0)
                return;

            _cachedData.Remove(0, endOfLastLine + 1);

            // RemoveEmptyEntries drops the empty pieces between CR and LF.
            foreach (string line in cachedData.Substring(0, endOfLastLine).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Text before "$PDLM" on a line is dropped, and lines without it are ignored.
                int start = line.IndexOf("$PDLM");
                if (start >= 0)
                    ProcessPdlmString(line.Substring(start));
            }
        }

        /// <summary>
        /// Checks one $PDLM string and raises PdlmStringEvent with its readings.
        /// </summary>
        private void ProcessPdlmString(string pdlmString)
        {
            int checksumIndex = pdlmString.IndexOf('*');
            // Two characters must follow '*'. Anything after them is ignored.
            if (checksumIndex < 0 || pdlmString.Length < checksumIndex + 3)
                return;

            // GetChecksum returns uppercase hex, so the received digits are upper-cased before
            // comparing.
            if (pdlmString.Substring(checksumIndex + 1, 2).ToUpperInvariant() != GetChecksum(pdlmString))
            {
                Console.WriteLine("Bad checksum: " + pdlmString);
                return;
            }

            string[] fields = pdlmString.Substring(0, checksumIndex).Split(',');
            if (fields.Length < 6)
                return;

            int stringIndex;
            if (fields[0] == "$PDLM1")
                stringIndex = 1;
            else if (fields[0] == "$PDLM2")
                stringIndex = 2;
            else
                return;

            double messageTime, reading1, reading1Inphase, reading2, reading2Inphase;
            if (!double.TryParse(fields[1], NumberStyles.Float, _provider, out messageTime) ||
                !double.TryParse(fields[2], NumberStyles.Float, _provider, out reading1) ||
                !double.TryParse(fields[3], NumberStyles.Float, _provider, out reading1Inphase) ||
                !double.TryParse(fields[4], NumberStyles.Float, _provider, out reading2) ||
                !double.TryParse(fields[5], NumberStyles.Float, _provider, out reading2Inphase))
                return;

            PdlmString reading = new PdlmString()
            {
                ComputerTime = DateTime.Now,
                MessageTime = (int)Math.Floor(messageTime),
                Reading1 = reading1,
                Reading1Inphase = reading1Inphase,
                Reading2 = reading2,
                Reading2Inphase = reading2Inphase,
                StringIndex = stringIndex
            };

            if (PdlmStringEvent != null)
                PdlmStringEvent(this, reading);
        }

        /// <summary>
        /// XOR of the characters between '$' and '*', as two hexadecimal characters.
        /// </summary>
        private string GetChecksum(string pdlmString)
        {
            // Starts at index 1 to skip the '$'. Example: "$AB*" gives 0x41 ^ 0x42 = "03". A
            // character above 255 makes Convert.ToByte throw.
            byte checksum = 0;
            for (int i = 1; i < pdlmString.Length && pdlmString[i] != '*'; i++)
                checksum ^= Convert.ToByte(pdlmString[i]);

            return checksum.ToString("X2");
        }
    }
}
