namespace CommonLib.HelperCode
{
    /// <summary>
    /// The kind of coordinates: not defined, geographic (latitude/longitude) or UTM.
    /// Each also goes by the other names the callers use.
    /// </summary>
    public enum CoordinateType
    {
        None,
        LatLon,
        UTM,

        /// <summary>
        /// The aliases share values with the names above, so a switch can have only one case for
        /// each value.
        /// </summary>
        NotDefined = None,
        LatLong = LatLon,
        latLon = LatLon,
        Geographic = LatLon,
        Utm = UTM
    }
}
