using System.Collections.Generic;

namespace CommonLib.HelperCode
{
    public static class SphericalCoordCalcs
    {
        /// <summary>
        /// Index of the first name that reads as latitude ("Lat", "Latitude", ...), or -1.
        /// </summary>
        public static int IndexOfLatitudeString(List<string> names)
        {
            // The match ignores case and surrounding spaces, and null entries are skipped. Any
            // name that begins with "lat" matches, not only the listed forms.
            return names.FindIndex(name => name != null && name.Trim().ToLowerInvariant().StartsWith("lat"));
        }

        /// <summary>
        /// Index of the first name that reads as longitude ("Lon", "Long", "Longitude", "Lng", ...), or -1.
        /// </summary>
        public static int IndexOfLongitudeString(List<string> names)
        {
            // "lon" matches as a prefix, while "lng" must match the whole trimmed name.
            return names.FindIndex(name => name != null && (name.Trim().ToLowerInvariant().StartsWith("lon") || name.Trim().ToLowerInvariant() == "lng"));
        }
    }
}
