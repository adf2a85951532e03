using System;

namespace CommonLib.Comms
{
  /// <summary>
  /// Defines an Eagle3 back altitude ($JD,BACKALT) reading
  /// </summary>
  public class NmeaJdBackaltReading
  {
    /// <summary>
    /// Local clock time tied to this reading. No time from the sentence is held here.
    /// </summary>
    private DateTime _computerTime;
    /// <summary>
    /// Already in decimal degrees, so no hemisphere field goes with it.
    /// </summary>
    private double _latitudeDD;
    private double _longitudeDD;
    private double _altitude;
    /// <summary>
    /// Holds whatever validity flag the source reports.
    /// </summary>
    private bool _good;

    /// <summary>
    /// Gets or sets the computer time.
    /// </summary>
    public DateTime ComputerTime
    {
      get { return _computerTime; }
      set { _computerTime = value; }
    }

    /// <summary>
    /// Gets or sets the latitude in decimal degrees.
    /// </summary>
    public double LatitudeDD
    {
      get { return _latitudeDD; }
      set { _latitudeDD = value; }
    }

    /// <summary>
    /// Gets or sets the longitude in decimal degrees.
    /// </summary>
    public double LongitudeDD
    {
      get { return _longitudeDD; }
      set { _longitudeDD = value; }
    }

    /// <summary>
    /// Gets or sets the altitude.
    /// </summary>
    public double Altitude
    {
      get { return _altitude; }
      set { _altitude = value; }
    }

    /// <summary>
    /// Gets or sets whether the reading is good.
    /// </summary>
    public bool Good
    {
      get { return _good; }
      set { _good = value; }
    }
  }
}
