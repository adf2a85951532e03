namespace CommonLib.HelperCode
{
    /// <summary>
    /// How the smallest zone kept by the zone consolidator is given: not at all, as an area or as a percent of the total area.
    /// Each also goes by the other names the consolidators use.
    /// </summary>
    public enum ZoneConsolidationCuttofMethods
    {
        None,
        FixedArea,
        PercentOfTotalArea,

        /// <summary>
        /// The aliases share values with the three main members, so parsing either name gives the
        /// same value. Which name ToString returns for a shared value is not defined.
        /// </summary>
        Open = None,
        MinimumArea = FixedArea,
        MinimumAcres = FixedArea,
        Percent = PercentOfTotalArea,
        MinimumPercent = PercentOfTotalArea
    }
}
