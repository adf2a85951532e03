using System;

namespace CommonLib.Comms
{
  /// <summary>
  /// Defines a GPS Position ($JD,GLL2) reading
  /// </summary>
  public class NmeaJdGLL2Reading
  {
    /// <summary>
    /// Local clock time, kept apart from UtcTime, which comes from the sentence.
    /// </summary>
    private DateTime _computerTime;
    private DateTime _utcTime;
    /// <summary>
    /// Already in decimal degrees, so no hemisphere field goes with it.
    /// </summary>
    private double _latitudeDD;
    private double _longitudeDD;
    /// <summary>
    /// Kept as the raw text of the field. It is not mapped to any enum.
    /// </summary>
    private string _status;

    /// <summary>
    /// Gets or sets the computer time.
    /// </summary>
    public DateTime ComputerTime
    {
      get { return _computerTime; }
      set { _computerTime = value; }
    }

    /// <summary>
    /// Gets or sets the UTC time of the position.
    /// </summary>
    public DateTime UtcTime
    {
      get { return _utcTime; }
      set { _utcTime = value; }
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
    /// Gets or sets the status field.
    /// </summary>
    public string Status
    {
      get { return _status; }
      set { _status = value; }
    }
  }
}
