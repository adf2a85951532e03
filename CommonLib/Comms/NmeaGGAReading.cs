using System;

namespace CommonLib.Comms
{
  /// <summary>
  /// Defines a Global Positioning System Fix Data ($GPGGA) reading
  /// ex: "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47"
  /// </summary>
  public class NmeaGGAReading
  {
    /// <summary>
    /// Local clock time tied to this reading, kept apart from UtcTime, which comes from the
    /// sentence itself.
    /// </summary>
    private DateTime _computerTime;
    private DateTime _utcTime;
    /// <summary>
    /// Raw ddmm.mmmm value with no sign. For 4807.038 that is 48 degrees 7.038 minutes, so 48 +
    /// 7.038 / 60 = 48.1173 in decimal degrees.
    /// </summary>
    private double _latitudeDDMM;
    /// <summary>
    /// The hemisphere is held only here, because the DDMM value is always unsigned.
    /// </summary>
    private string _northDirection;
    private double _latitudeDD;
    /// <summary>
    /// Raw dddmm.mmmm value. For 01131.000 that is 11 + 31.000 / 60 = 11.5167 in decimal degrees.
    /// </summary>
    private double _longitudeDDMM;
    /// <summary>
    /// The east/west side is held only here, because the DDMM value carries no sign.
    /// </summary>
    private string _eastDirection;
    private double _longitudeDD;
    /// <summary>
    /// Fix quality is 1 in the sample sentence.
    /// </summary>
    private int _gpsQuality;
    private int _numberOfSatellites;
    /// <summary>
    /// Horizontal dilution is 0.9 in the sample sentence.
    /// </summary>
    private double _dop;
    /// <summary>
    /// 545.4 in the sample, read together with AltitudeUnits ("M").
    /// </summary>
    private double _altitude;
    private string _altitudeUnits;
    /// <summary>
    /// 46.9 in the sample, read together with GeoidalSeparationUnits ("M").
    /// </summary>
    private double _geoidalSeparation;
    private string _geoidalSeparationUnits;
    /// <summary>
    /// NaN when the sentence leaves this field empty, as the sample does. NaN never compares equal
    /// to itself, so test it with double.IsNaN.
    /// </summary>
    private double _differentialTime;

    /// <summary>
    /// Gets or sets the computer time.
    /// </summary>
    public DateTime ComputerTime
    {
      get { return _computerTime; }
      set { _computerTime = value; }
    }

    /// <summary>
    /// Gets or sets the UTC time of the fix.
    /// </summary>
    public DateTime UtcTime
    {
      get { return _utcTime; }
      set { _utcTime = value; }
    }

    /// <summary>
    /// Gets or sets the latitude as sent (ddmm.mmmm).
    /// </summary>
    public double LatitudeDDMM
    {
      get { return _latitudeDDMM; }
      set { _latitudeDDMM = value; }
    }

    /// <summary>
    /// Gets or sets the latitude direction (N or S).
    /// </summary>
    public string NorthDirection
    {
      get { return _northDirection; }
      set { _northDirection = value; }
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
    /// Gets or sets the longitude as sent (dddmm.mmmm).
    /// </summary>
    public double LongitudeDDMM
    {
      get { return _longitudeDDMM; }
      set { _longitudeDDMM = value; }
    }

    /// <summary>
    /// Gets or sets the longitude direction (E or W).
    /// </summary>
    public string EastDirection
    {
      get { return _eastDirection; }
      set { _eastDirection = value; }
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
    /// Gets or sets the GGA fix quality value (0 - 8).
    /// </summary>
    public int GpsQuality
    {
      get { return _gpsQuality; }
      set { _gpsQuality = value; }
    }

    /// <summary>
    /// Gets or sets the number of satellites being tracked.
    /// </summary>
    public int NumberOfSatellites
    {
      get { return _numberOfSatellites; }
      set { _numberOfSatellites = value; }
    }

    /// <summary>
    /// Gets or sets the horizontal dilution of position.
    /// </summary>
    public double DOP
    {
      get { return _dop; }
      set { _dop = value; }
    }

    /// <summary>
    /// Gets or sets the altitude above mean sea level.
    /// </summary>
    public double Altitude
    {
      get { return _altitude; }
      set { _altitude = value; }
    }

    /// <summary>
    /// Gets or sets the altitude units.
    /// </summary>
    public string AltitudeUnits
    {
      get { return _altitudeUnits; }
      set { _altitudeUnits = value; }
    }

    /// <summary>
    /// Gets or sets the height of the geoid above the WGS84 ellipsoid.
    /// </summary>
    public double GeoidalSeparation
    {
      get { return _geoidalSeparation; }
      set { _geoidalSeparation = value; }
    }

    /// <summary>
    /// Gets or sets the geoidal separation units.
    /// </summary>
    public string GeoidalSeparationUnits
    {
      get { return _geoidalSeparationUnits; }
      set { _geoidalSeparationUnits = value; }
    }

    /// <summary>
    /// Gets or sets the age of the differential corrections in seconds (NaN when none).
    /// </summary>
    public double DifferentialTime
    {
      get { return _differentialTime; }
      set { _differentialTime = value; }
    }
  }
}
