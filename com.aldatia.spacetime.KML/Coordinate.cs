/*
 * Represents one longitude, latitude and altitude point and converts it to and from the
 * comma-separated text used as its XML content. Every write goes through the Latitude, Longitude
 * and Altitude setters. These clamp latitude to -90..90, wrap longitude into -180..180 and raise a
 * negative altitude to 0. The static Normalize helpers that do this are also used by other types.
 * Equality allows a small tolerance on each component.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    [XmlType(TypeName = "CoordinatesType")]
    public class Coordinate
    {
        public Coordinate() { this.initialize(0, 0, 0); }
        public Coordinate(double longitude, double latitude) { this.initialize(longitude, latitude, 0); }
        public Coordinate(double longitude, double latitude, double altitude) { this.initialize(longitude, latitude, altitude); }
        public Coordinate(string coord) { this.initialize(coord); }

        private double lat;
        private double lon;
        private double alt;

        private void initialize(double longitude, double latitude, double altitude) { this.Altitude = altitude; this.Latitude = latitude; this.Longitude = longitude; }
        /// <summary>
        /// Parses "lon,lat[,alt]" with the invariant culture, so a dot is the decimal separator
        /// whatever the machine's locale. Fewer than two parts leaves the current values as they
        /// are, and a missing third part sets altitude to 0. Any parse failure, or a null string,
        /// resets all three values to 0, even when longitude was already parsed. Example:
        /// "190,95,-5" stores longitude -170, latitude 90 and altitude 0.
        /// </summary>
        private void initialize(string coord)
        {
            try
            {
                string[] bits = coord.Split(',');
                if (bits.Length >= 2)
                {
                    this.Longitude = double.Parse(bits[0], System.Globalization.CultureInfo.InvariantCulture);
                    this.Latitude = double.Parse(bits[1], System.Globalization.CultureInfo.InvariantCulture);
                    if (bits.Length >= 3) this.Altitude = double.Parse(bits[2], System.Globalization.CultureInfo.InvariantCulture);
                    else this.Altitude = 0;
                }
            }
            catch { this.initialize(0, 0, 0); }
        }

        [System.Xml.Serialization.XmlText(DataType="string")]
        public string Serialized {
            get{ return lon.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + lat.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + alt.ToString(System.Globalization.CultureInfo.InvariantCulture);}
            set {this.initialize(value);}
        }

        [XmlIgnore]
        public double Latitude { get { return this.lat; } set { this.lat = NormalizeLatitude(value); } }
        
        [XmlIgnore]
        public double Longitude { get { return this.lon; } set { this.lon = NormalizeLongitude(value); } }

        [XmlIgnore]
        public double Altitude { get { return this.alt; } set { this.alt = NormalizeAltitude(value); } }
        
        public static double NormalizeLatitude(double latitude)
        {
            return Coordinate.NormalizeToFixedLimits(latitude, -90, 90);
        }
        public static double NormalizeLongitude(double longitude)
        {
            return Coordinate.NormalizeToRepeatingLimits(longitude, -180, 180);
        }
        public static double NormalizeAltitude(double altitude)
        {
            if (altitude < 0)
                altitude = 0;
            return altitude;
        }
        public override bool Equals(object obj)
        {
            // Only an object whose exact type is Coordinate can match, so a subclass instance
            // compares unequal. Each component may differ by up to 0.000001.
            if (obj == null || obj.GetType().Equals(typeof(Coordinate)) == false) return false;
            Coordinate other = (Coordinate)obj;
            double delta = Math.Abs(this.lon - other.lon);
            if (delta > 0.000001) return false;
            delta = Math.Abs(this.lat - other.lat);
            if (delta > 0.000001) return false;
            delta = Math.Abs(this.alt - other.alt);
            if (delta > 0.000001) return false;
            return true;
        }

        public override String ToString() { return "(" + this.Serialized + ")"; }

        public override int GetHashCode() { return this.ToString().GetHashCode() * 49159 + 53678; }
        

        /// <summary>
        /// Clamps to the two bounds, which may be given in either order. Example: with -90 and 90,
        /// a value of 100 becomes 90.
        /// </summary>
        public static double NormalizeToFixedLimits(double value, double minimum, double maximum)
        {
            double min = Math.Min(minimum, maximum);
            double max = Math.Max(minimum, maximum);

            if (value < min)
            {
                value = min;
            }

            if (value > max)
            {
                value = max;
            }

            return value;
        }

        /// <summary>
        /// Shifts the value by whole ranges until it lies in [min, max], and values equal to a
        /// bound are kept as they are. Example with -180..180: 190 becomes -170, -540 becomes -180,
        /// and 180 stays 180. A zero range returns the value unchanged.
        /// </summary>
        public static double NormalizeToRepeatingLimits(double value, double minimum, double maximum)
        {
            double min = Math.Min(minimum, maximum);
            double max = Math.Max(minimum, maximum);

            double range = max - min;

            if (range == 0)
            {
                return value;
            }

            while (value < min)
            {
                value += range;
            }

            while (value > max)
            {
                value -= range;
            }

            return value;
        }
    }
}
