namespace ControlMapMorpher
{
    /// <summary>
    /// What the map morpher makes of the loaded raster: the raw data, one zone around the mean or the mode,
    /// classes, low/medium/high (mean ± 1 SD) or a formula applied to each cell.
    /// </summary>
    public enum MorphTypes
    {
        ViewRawData,
        /// <summary>
        /// Zone bounds are mean minus half an SD and mean plus half an SD. Example: mean 50 and SD
        /// 10 give 45 to 55.
        /// </summary>
        SingleZoneAroundMean,
        /// <summary>
        /// Same half-SD width, centred on the mode. Example: mode 30 and SD 10 give 25 to 35.
        /// </summary>
        SingleZoneAroundMode,
        Classified,
        /// <summary>
        /// Breaks are at mean minus one SD and mean plus one SD. Example: mean 50 and SD 10 give
        /// breaks at 40 and 60.
        /// </summary>
        LowMediumHigh,
        Formula
    }
}
