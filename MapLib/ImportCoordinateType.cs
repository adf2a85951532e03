namespace MapLib
{
    /// <summary>
    /// Coordinates a raster is exported in: its own UTM grid, or latitude/longitude.
    /// </summary>
    public enum ImportCoordinateType
    {
        /// <summary>
        /// UTM is the first member, so it is this enum's default value.
        /// </summary>
        UTM,
        Geographic
    }
}
