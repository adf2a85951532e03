using System.Windows;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// Converts points between longitude/latitude (X = longitude, Y = latitude) and UTM (X = easting, Y = northing).
    /// </summary>
    public static class CoordsConvert
    {
        /// <summary>
        /// Gets the UTM zone number of a longitude/latitude point.
        /// </summary>
        public static int GetUtmZone(Point lonLat)
        {
            // The converter takes latitude before longitude, so Y is passed ahead of X.
            return new CoordinateConversion().iGetUtmZone(lonLat.Y, lonLat.X);
        }

        /// <summary>
        /// Converts a longitude/latitude point to easting/northing in the given UTM zone.
        /// </summary>
        public static Point ConvertLlToUtm(Point lonLat, int utmZone)
        {
            CoordinateConversion coordinateConversion = new CoordinateConversion();
            // The zone is set on the converter before the conversion runs.
            coordinateConversion.UTMZone = utmZone;

            double northing = 0;
            double easting = 0;
            // The zone text that comes back by ref is not used; only easting and northing are
            // returned.
            string zone = string.Empty;
            coordinateConversion.iLatLon2UTM(lonLat.Y, lonLat.X, ref northing, ref easting, ref zone);

            return new Point(easting, northing);
        }

        /// <summary>
        /// Converts an easting/northing point to longitude/latitude. The zone is the number and hemisphere, e.g. "55S".
        /// </summary>
        public static Point ConvertUtmToLl(Point utm, string utmZone)
        {
            double latitude = 0;
            double longitude = 0;
            // Northing (Y) goes before easting (X), and latitude and longitude come back by ref.
            new CoordinateConversion().iUTM2LatLon(utm.Y, utm.X, utmZone, ref latitude, ref longitude);

            return new Point(longitude, latitude);
        }
    }
}
