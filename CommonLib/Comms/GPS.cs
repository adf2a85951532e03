/*
 * Turns a stream of text fragments, such as serial-port reads, into NMEA-style sentences and
 * raises an event for each of five recognised sentence types. AddData keeps unfinished text in
 * _cachedData between calls and cuts off whole sentences at line endings or at the next '$'.
 * RetrieveNmeaString then splits them, checks the prefix and the "*HH" checksum with
 * GetNMEAChecksum, and hands valid ones to a per-type Process method. Each Process method parses
 * the fields into a reading object and raises its event synchronously on the thread that called
 * AddData. GetFixQuality is a separate helper that maps a GGA quality number to FixQuality.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CommonLib.HelperCode;
using System.Security.Cryptography;
using System.Windows;
using System.Globalization;

namespace CommonLib.Comms
{
  /// <summary>
  /// This class allows for the processing of NMEA information coming from a GPS reading.
  /// </summary>
  public class GPS
  {
    #region Events

    /// <summary>
    /// This event fires when a Global Positing System Fix Data 
    /// ($GPGGA) NMEA string is received.
    /// </summary>
    public event GGA_NMEAEventHandler GGA_NMEAEvent;

    /// <summary>
    /// This event fires when a GPS DOP ($GPGSA) NMEA string is received.
    /// </summary>
    public event GSA_NMEAEventHandler GSA_NMEAEvent;

    /// <summary>
    /// This event fires when a GPS Position ($JD,GLL2) NMEA string is received.
    /// </summary>
    public event JdGLL2_NMEAEventHandler JdGLL2_NMEAEvent;

    /// <summary>
    /// This event fires when a GPS Position ($JD,BACKALT) NMEA string is received.
    /// </summary>
    public event JdBackalt_NMEAEventHandler JdBackalt_NMEAEvent;

    /// <summary>
    /// This event fires when a Depth+Transducer Offset ($SDDPT) NMEA string is received.
    /// </summary>
    public event SDDPT_NMEAEventHandler SDDPT_NMEAEvent;
        
    #endregion

    #region Private Variables

    /// <summary>
    /// Holds any text not yet handed on as a sentence, carried over from one AddData call to the
    /// next; only AddData changes it.
    /// </summary>
    StringBuilder _cachedData = new StringBuilder();
    /// <summary>
    /// Time fields may have zero to three fractional digits, e.g. "123519" or "123519.00". These
    /// formats have no date part, so ParseExact fills in the current date.
    /// </summary>
    string[] dateTimeFormats = { "HHmmss", "HHmmss.f", "HHmmss.ff", "HHmmss.fff" };
    /// <summary>
    /// The invariant culture makes '.' the decimal separator whatever the machine's regional
    /// settings.
    /// </summary>
    System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="GPS"/> class.
    /// </summary>
    public GPS()
    {

    }

    /// <summary>
    /// This method retrieves the NMEA string from this send string. If any part of the
    /// NMEA string is missing the method will use the internal buffer to save it for the 
    /// next iteration.
    /// </summary>
    /// <param name="data">Send NMEA data points.</param>
    public void AddData(string data)
    {
      // The first steps below work on the whole buffer, so text from earlier calls joins the new
      // fragment first.
      _cachedData.Append(data);

      if (_cachedData.ToString().IndexOf("$") >= 0)
      {
        // Drops anything before the first '$', so the buffer always starts a sentence. E.g.
        // "xx$GPGGA,...*47\r\n$GPG" becomes "$GPGGA,...*47\r\n$GPG".
        _cachedData.Remove(0, _cachedData.ToString().IndexOf("$"));

        if (_cachedData.ToString().IndexOf("\r") >= 0)
        {
          // Takes everything up to the last '\r', which may be several sentences, and leaves the
          // buffer starting at that '\r'. Continuing the example, nmea is "$GPGGA,...*47" and the
          // buffer is "\r\n$GPG".
          string nmea = _cachedData.ToString().Substring(0, _cachedData.ToString().LastIndexOf("\r"));
          _cachedData.Remove(0, _cachedData.ToString().LastIndexOf("\r"));
          RetrieveNmeaString(nmea);
        }

        if (_cachedData.ToString().IndexOf("\n") >= 0)
        {
          // After the '\r' step this often yields just "\r", which RetrieveNmeaString splits into
          // nothing; the buffer becomes "\n$GPG" and is trimmed back to '$' on the next call.
          string nmea = _cachedData.ToString().Substring(0, _cachedData.ToString().LastIndexOf("\n"));
          _cachedData.Remove(0, _cachedData.ToString().LastIndexOf("\n"));
          RetrieveNmeaString(nmea);
        }

        // Runs only when the buffer still starts with '$', which means no line ending was found.
        // Then a second '$' closes the sentences before it, e.g. "$A*41$B" sends "$A*41" and keeps
        // "$B".
        if (_cachedData.ToString().IndexOf("$") == 0 && _cachedData.ToString().IndexOf("$", 1) >= 0)
        {
          string nmea = _cachedData.ToString().Substring(0, _cachedData.ToString().LastIndexOf("$"));
          _cachedData.Remove(0, _cachedData.ToString().LastIndexOf("$"));
          RetrieveNmeaString(nmea);
        }

      }
      else
        _cachedData = new StringBuilder();
    }

    /// <summary>
    /// This method retrieves the individual NMEA string from this read string and 
    /// begins the processing. 
    /// </summary>
    /// <param name="nmeaData">Send NMEA data points.</param>
    private void RetrieveNmeaString(string nmeaData)
    {
      // Collects single sentences, since one chunk may hold several lines or several '$' sentences
      // run together.
      List<String> myNmeaString = new List<string>();

      // RemoveEmptyEntries means a chunk made only of line endings yields no sentences at all.
      string[] nmeaData1 = nmeaData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < nmeaData1.Length; i++)
      {
        string data = nmeaData1[i];

        // Splits at every later '$'; the search starts at index 1 so the leading '$' does not
        // match itself.
        while (data.IndexOf('$', 1) > 0)
        {
          myNmeaString.Add(data.Substring(0, data.IndexOf('$', 1)));
          data = data.Remove(0, data.IndexOf('$', 1));
        }
        myNmeaString.Add(data);
      }

      foreach (string nmeaString in myNmeaString)
      {
        // A sentence must end exactly in '*' plus two checksum characters; anything else, or any
        // other prefix, is dropped without a message. The StartsWith test comes first, which keeps
        // Substring from being reached on strings shorter than three characters.
        if (nmeaString.StartsWith("$GPGGA,") && nmeaString.Substring(nmeaString.Length - 3, 1) == "*")
        {
          //GGA Fix
          if (nmeaString.Substring(nmeaString.Length - 2, 2) == GetNMEAChecksum(nmeaString))
            ProcessNmeaGgaString(nmeaString);
          else
            Console.WriteLine("Bad checksum: " + nmeaString);

        }
        else if (nmeaString.StartsWith("$GPGSA,") && nmeaString.Substring(nmeaString.Length - 3, 1) == "*")
        {
          //GSA Fix/DOP NMEA String
          if (nmeaString.Substring(nmeaString.Length - 2, 2) == GetNMEAChecksum(nmeaString))
            ProcessNmeaGsaString(nmeaString);
          else
            Console.WriteLine("Bad checksum: " + nmeaString);

        }
        else if (nmeaString.StartsWith("$JD,GLL2,") && nmeaString.Substring(nmeaString.Length - 3, 1) == "*")
        {
          //GLL2
          if (nmeaString.Substring(nmeaString.Length - 2, 2) == GetNMEAChecksum(nmeaString))
            ProcessNmeaJdGLL2String(nmeaString);
          else
            Console.WriteLine("Bad checksum: " + nmeaString);
        }
        else if (nmeaString.StartsWith("$JD,BACKALT,") && nmeaString.Substring(nmeaString.Length - 3, 1) == "*")
        {
          //BACKALT
          if (nmeaString.Substring(nmeaString.Length - 2, 2) == GetNMEAChecksum(nmeaString))
            ProcessNmeaJdBackaltString(nmeaString);
          else
            Console.WriteLine("Bad checksum: " + nmeaString);
        }
        else if (nmeaString.StartsWith("$SDDPT,") && nmeaString.Substring(nmeaString.Length - 3, 1) == "*")
        {
          //Depth+Transducer Offset
          if (nmeaString.Substring(nmeaString.Length - 2, 2) == GetNMEAChecksum(nmeaString))
            ProcessNmeaSDDPTString(nmeaString);
          else
            Console.WriteLine("Bad checksum: " + nmeaString);
        }

      }

    }

    /// <summary>
    /// Processes the GGA position reading string completing the necessary error 
    /// and data checking.
    /// </summary>
    /// <param name="sNMEAString">Send GGA NMEA string.</param>
    private void ProcessNmeaGgaString(string sNMEAString)
    {
      // Splits on commas only, so the last field (index 14) still carries "*HH". Fields are: 1
      // time, 2/3 latitude and hemisphere, 4/5 longitude and hemisphere, 6 quality, 7 satellites,
      // 8 DOP, 9/10 altitude and units, 11/12 separation and units, 13 correction age.
      string[] nmeaPositionArrary = sNMEAString.Split(',');

      // With no latitude or longitude there is no fix, so no reading and no event is made.
      if (nmeaPositionArrary[4] == string.Empty || nmeaPositionArrary[2] == string.Empty)
      {
        //No data
        return;
      }
      NmeaGGAReading myReading = new NmeaGGAReading();

      myReading.ComputerTime = System.DateTime.Now;

      // Parse failures here and in the conversions below are not caught, so they pass up through
      // AddData to its caller. A sentence with fewer than 15 fields fails the same way at index
      // 13.
      myReading.UtcTime = System.DateTime.ParseExact(nmeaPositionArrary[1], dateTimeFormats, provider, DateTimeStyles.None);
      
      myReading.LatitudeDDMM = Convert.ToDouble(nmeaPositionArrary[2], provider);
      myReading.NorthDirection = nmeaPositionArrary[3];
      // The raw degrees-minutes value and its hemisphere letter are passed to
      // UnitConversions.DM2DD; the raw value is also kept in LatitudeDDMM.
      myReading.LatitudeDD = UnitConversions.DM2DD(Convert.ToDouble(nmeaPositionArrary[2], provider), nmeaPositionArrary[3]);

      myReading.LongitudeDDMM = Convert.ToDouble(nmeaPositionArrary[4], provider);
      myReading.EastDirection = nmeaPositionArrary[5];
      myReading.LongitudeDD = UnitConversions.DM2DD(Convert.ToDouble(nmeaPositionArrary[4], provider), nmeaPositionArrary[5]);

      // Uses the current culture, not provider; the value can be mapped with GetFixQuality.
      myReading.GpsQuality = Convert.ToInt32(nmeaPositionArrary[6]);
      myReading.NumberOfSatellites = Convert.ToInt32(nmeaPositionArrary[7]);
      myReading.DOP = Convert.ToDouble(nmeaPositionArrary[8], provider);

      myReading.Altitude = Convert.ToDouble(nmeaPositionArrary[9], provider);
      myReading.AltitudeUnits = nmeaPositionArrary[10];

      // Only the separation fields have their errors caught and logged; the reading is still sent
      // without them.
      try
      {
        if (nmeaPositionArrary[11].Length > 0)
          myReading.GeoidalSeparation = Convert.ToDouble(nmeaPositionArrary[11], provider);
        myReading.GeoidalSeparationUnits = nmeaPositionArrary[12];
      }
      catch (Exception e)
      {
        Console.WriteLine("Error reading GeoidalSeparation: " + e.Message);
      }

      // An empty correction age becomes NaN, not 0, so listeners can tell "no corrections" from a
      // zero age.
      if (nmeaPositionArrary[13].Length > 0)
        myReading.DifferentialTime = Convert.ToDouble(nmeaPositionArrary[13], provider);
      else
        myReading.DifferentialTime = double.NaN; //No Age of Diff Corrections

      
      if (GGA_NMEAEvent != null)
        GGA_NMEAEvent(this, myReading);
    }

    /// <summary>
    /// Processes the GPS Fix/DOP string completing the necessary error 
    /// and data checking.
    /// </summary>
    /// <param name="sNMEAString">Send $GPGSA NMEA string.</param>
    private void ProcessNmeaGsaString(string sNMEAString)
    {

      // Splitting on '*' as well puts the checksum in its own field. A full sentence gives 19
      // fields: 0 tag, 1 mode, 2 fix mode, 3–14 twelve satellite slots, 15–17 PDOP/HDOP/VDOP, 18
      // checksum.
      string[] nmeaPositionArrary = sNMEAString.Split(new char[] { ',', '*' });
      // Any other field count drops the sentence silently.
      if (nmeaPositionArrary.Length == 19)
      {
        NmeaGSAReading myReading = new NmeaGSAReading();

        myReading.ComputerTime = System.DateTime.Now;

        myReading.DimensionMode = nmeaPositionArrary[1];
        int fixMode;
        if (int.TryParse(nmeaPositionArrary[2], out fixMode))
        {
          myReading.FixMode = fixMode;
          myReading.Satellites = new short[12];
          // Empty and unparsable satellite slots both become Int16.MinValue, so listeners cannot
          // tell them apart.
          myReading.Satellites[0] = string.IsNullOrWhiteSpace(nmeaPositionArrary[3]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[3]);
          myReading.Satellites[1] = string.IsNullOrWhiteSpace(nmeaPositionArrary[4]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[4]);
          myReading.Satellites[2] = string.IsNullOrWhiteSpace(nmeaPositionArrary[5]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[5]);
          myReading.Satellites[3] = string.IsNullOrWhiteSpace(nmeaPositionArrary[6]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[6]);
          myReading.Satellites[4] = string.IsNullOrWhiteSpace(nmeaPositionArrary[7]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[7]);
          myReading.Satellites[5] = string.IsNullOrWhiteSpace(nmeaPositionArrary[8]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[8]);
          myReading.Satellites[6] = string.IsNullOrWhiteSpace(nmeaPositionArrary[9]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[9]);
          myReading.Satellites[7] = string.IsNullOrWhiteSpace(nmeaPositionArrary[10]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[10]);
          myReading.Satellites[8] = string.IsNullOrWhiteSpace(nmeaPositionArrary[11]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[11]);
          myReading.Satellites[9] = string.IsNullOrWhiteSpace(nmeaPositionArrary[12]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[12]);
          myReading.Satellites[10] = string.IsNullOrWhiteSpace(nmeaPositionArrary[13]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[13]);
          myReading.Satellites[11] = string.IsNullOrWhiteSpace(nmeaPositionArrary[14]) ? Int16.MinValue : ConvertToInt16OrMinValue(nmeaPositionArrary[14]);

          double pdop;
          // The nested TryParse calls mean the event fires only if the fix mode and all three DOP
          // values parse; otherwise nothing is sent and nothing is logged.
          if (double.TryParse(nmeaPositionArrary[15], NumberStyles.Float | NumberStyles.AllowThousands, provider, out pdop))
          {
            myReading.PDOP = pdop;
            double hdop;
            if (double.TryParse(nmeaPositionArrary[16], NumberStyles.Float | NumberStyles.AllowThousands, provider, out hdop))
            {
              myReading.HDOP = hdop;
              double vdop;
              if (double.TryParse(nmeaPositionArrary[17], NumberStyles.Float | NumberStyles.AllowThousands, provider, out vdop))
              {
                myReading.VDOP = vdop;
                if (GSA_NMEAEvent != null)
                  GSA_NMEAEvent(this, myReading);
              }

            }
          }
        }
      }

    }

    /// <summary>
    /// Turns any value short.TryParse rejects, including ones out of range, into Int16.MinValue
    /// instead of throwing.
    /// </summary>
    short ConvertToInt16OrMinValue(string val)
    {
      short shortVal;
      if (short.TryParse(val, out shortVal))
        return shortVal;
      return Int16.MinValue;
    }

    /// <summary>
    /// Processes the GPS Position &quot;$JD,GLL2&quot; string completing the necessary error 
    /// and data checking.
    /// </summary>
    /// <param name="sNMEAString">Send $JD,GLL2 NMEA string.</param>
    private void ProcessNmeaJdGLL2String(string sNMEAString)
    {
      Console.WriteLine("}}}} ProcessNmeaJdGLL2String");
      // Splits on commas only, so if status (index 7) is the last field it keeps the "*HH"
      // checksum text.
      string[] nmeaPositionArrary = sNMEAString.Split(',');

      NmeaJdGLL2Reading myReading = new NmeaJdGLL2Reading();

      myReading.ComputerTime = System.DateTime.Now;

      // This method has no try/catch, so a bad number or time passes up to the caller of AddData.
      myReading.LatitudeDD = UnitConversions.DM2DD(Convert.ToDouble(nmeaPositionArrary[2], provider), nmeaPositionArrary[3]);
      myReading.LongitudeDD = UnitConversions.DM2DD(Convert.ToDouble(nmeaPositionArrary[4], provider), nmeaPositionArrary[5]);

      myReading.UtcTime = System.DateTime.ParseExact(nmeaPositionArrary[6], dateTimeFormats, provider, DateTimeStyles.None);
      
      myReading.Status = nmeaPositionArrary[7].ToString();

      if (JdGLL2_NMEAEvent != null)
        JdGLL2_NMEAEvent(this, myReading);
    }

    /// <summary>
    /// Processes the Transducer Offset string ("$SDDPT,9.34,-1.78") 
    /// completing the necessary error and data checking.
    /// </summary>
    /// <param name="sNMEAString">Send $SDDPT NMEA string.</param>
    private void ProcessNmeaSDDPTString(string sNMEAString)
    {
      try
      {
        // Splitting on '*' keeps the checksum out of the offset field. For "$SDDPT,9.34,-1.78*HH",
        // field 1 is "9.34" and field 2 is "-1.78".
        string[] nmeaPositionArrary = sNMEAString.Split(new char[] { ',', '*' });

        NmeaSDDPTReading myReading = new NmeaSDDPTReading();

        myReading.ComputerTime = DateTime.Now;
        // An empty field gives 0, so a missing depth or offset cannot be told apart from a real
        // zero.
        myReading.DepthInMeters = string.IsNullOrWhiteSpace(nmeaPositionArrary[1]) ? 0 : Convert.ToDouble(nmeaPositionArrary[1], provider);
        myReading.OffsetFromTransducer = string.IsNullOrWhiteSpace(nmeaPositionArrary[2]) ? 0 : Convert.ToDouble(nmeaPositionArrary[2], provider);

        if (SDDPT_NMEAEvent != null && !double.IsNaN(myReading.DepthInMeters) && !double.IsNaN(myReading.OffsetFromTransducer))
          SDDPT_NMEAEvent(this, myReading);
      }
      catch (Exception ex)
      {
        // A parse failure opens a modal WPF message box, which blocks the thread calling AddData
        // until the user closes it.
        MessageBox.Show("There was a problem parsing the $SDDPT string." + Environment.NewLine +
          Environment.NewLine + sNMEAString +
          Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine);
      }
    }

    /// <summary>
    /// Processes Eagle3 $BACKALT string completing the necessary error 
    /// and data checking.
    /// </summary>
    /// <param name="sNMEAString">Send $JD,BACKALT NMEA string.</param>
    private void ProcessNmeaJdBackaltString(string sNMEAString)
    {
      try
      {
        // Splits on commas only; field 7 may end in "*HH".
        string[] nmeaPositionArrary = sNMEAString.Split(',');

        NmeaJdBackaltReading myReading = new NmeaJdBackaltReading();

        myReading.ComputerTime = System.DateTime.Now;

        myReading.LatitudeDD = UnitConversions.DM2DD(Convert.ToDouble(nmeaPositionArrary[2], provider), nmeaPositionArrary[3]);
        myReading.LongitudeDD = UnitConversions.DM2DD(Convert.ToDouble(nmeaPositionArrary[4], provider), nmeaPositionArrary[5]);
        myReading.Altitude = Convert.ToDouble(nmeaPositionArrary[6], provider);
        // StartsWith ignores any checksum suffix on the field, so "1*5C" counts as good and any
        // value not starting with "1" does not.
        myReading.Good = nmeaPositionArrary[7].StartsWith("1");

        if (JdBackalt_NMEAEvent != null)
          JdBackalt_NMEAEvent(this, myReading);
      }
      catch (Exception ex)
      {
        // Like the SDDPT handler, this blocks the calling thread with a modal box for each bad
        // sentence.
        MessageBox.Show("There was a problem parsing the $JD,BACKALT string." + Environment.NewLine +
          Environment.NewLine + sNMEAString +
          Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine +
          "This error is only shown in test version software. Please copy and report this error to Jordan." + ex.Message + Environment.NewLine + Environment.NewLine +
          "If you are getting this message you will probably have to turn off the BACKALT (In the UCC setup for iGrade in the serial port section) or it will quickly become very very annoying....");
      }
    }

    /// <summary>
    /// Gets the NMEA checksum.
    /// </summary>
    /// <param name="sNMEAString">Send NMEA string.</param>
    /// <returns></returns>
    private string GetNMEAChecksum(string sNMEAString)
    {
      //Loop through all chars to get a checksum
      byte cCheckSum = 0;
      // XORs every character after the '$' up to the first '*'; every '$' is skipped, not only the
      // first. For "$A*", 'A' is 0x41, so the result is "41".
      char cByte;
      for (int i = 0; i < sNMEAString.Length; i++)
      {
        cByte = sNMEAString[i];
        if (cByte == '$')
          continue;

        // Stops at '*' so the checksum digits are not part of their own sum. With no '*', the
        // whole string is summed.
        if (cByte == '*')
          break;
        // End of XOR
        cCheckSum ^= Convert.ToByte(cByte);
      }

      // Return the checksum formatted as a two-character hexadecimal
      return cCheckSum.ToString("X2");
    }

    /// <summary>
    /// Gets the fix quality from the GGA fix value.
    /// </summary>
    /// <param name="ggaNmeaFix">GGA fix value.</param>
    /// <returns></returns>
    public FixQuality GetFixQuality(int ggaNmeaFix)
    {
      // Quality values outside 0–8 stay Unknown.
      FixQuality gpsFixQuality = FixQuality.Unknown;
      switch (ggaNmeaFix)
      {
        case 0:
          gpsFixQuality = FixQuality.NoFix;
          break;
        case 1:
          gpsFixQuality = FixQuality.GpsFix;
          break;
        case 2:
          gpsFixQuality = FixQuality.DifferentialGpsFix;
          break;
        case 3:
          gpsFixQuality = FixQuality.PulsePerSecond;
          break;
        case 4:
          gpsFixQuality = FixQuality.FixedRealTimeKinematic;
          break;
        case 5:
          gpsFixQuality = FixQuality.FloatRealTimeKinematic;
          break;
        case 6:
          gpsFixQuality = FixQuality.Estimated;
          break;
        case 7:
          gpsFixQuality = FixQuality.ManualInput;
          break;
        case 8:
          gpsFixQuality = FixQuality.Simulated;
          break;
        default:
          break;
      }
      return gpsFixQuality;
    }

    #region Event Handlers and Delegates

    /// <summary>
    /// Every handler gets the GPS instance that parsed the sentence as sender.
    /// </summary>
    public delegate void GGA_NMEAEventHandler(object sender, NmeaGGAReading nmeaReading);
    public delegate void GSA_NMEAEventHandler(object sender, NmeaGSAReading nmeaReading);
    public delegate void JdGLL2_NMEAEventHandler(object sender, NmeaJdGLL2Reading nmeaReading);
    public delegate void JdBackalt_NMEAEventHandler(object sender, NmeaJdBackaltReading nmeaReading);
    public delegate void SDDPT_NMEAEventHandler(object sender, NmeaSDDPTReading nmeaReading);

    #endregion

  }
}
