using System;
using CommonLib.HelperCode;

namespace CommonLib.Comms
{
  #region SDDPT NMEA String Object

  /// <summary>
  /// Defines a Depth+Transducer Offset reading
  /// ex: "$SDDPT,9.34,-1.78" is 9.34 meters depth and -1.78 meters transducer offset
  /// </summary>
  public class NmeaSDDPTReading
  {
    private DateTime _computerTime;
    /// <summary>
    /// Gets or sets the computer time.
    /// </summary>
    /// <value>The computer time.</value>
    public DateTime ComputerTime
    {
      get { return _computerTime; }
      set { _computerTime = value; }
    }

    private double _depthInMeters;
    /// <summary>
    /// Gets or sets the depth in meters.
    /// </summary>
    /// <value>The depth in meters.</value>
    public double DepthInMeters
    {
      get { return _depthInMeters; }
      // No range check is made, so any double is stored.
      set { _depthInMeters = value; }
    }

    /// <summary>
    /// Kept as given with its sign; the summary's example stores -1.78 here.
    /// </summary>
    private double _offsetFromTransducer;
    /// <summary>
    /// Gets or sets the offset from transducer.
    /// </summary>
    /// <value>The offset from transducer.</value>
    public double OffsetFromTransducer
    {
      get { return _offsetFromTransducer; }
      set { _offsetFromTransducer = value; }
    }

    /// <summary>
    /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
    /// </returns>
    public override string ToString()
    {
      // Time and both doubles are formatted with the current culture, so this text can differ
      // between machines. Fields are joined by commas in the order time, depth, offset.
      return _computerTime.ToString() + "," + _depthInMeters + "," + _offsetFromTransducer;
    }
  }
  #endregion
}
