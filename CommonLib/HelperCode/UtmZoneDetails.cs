namespace CommonLib.HelperCode
{
    /// <summary>
    /// Whether a projection is UTM and, if so, its zone number and hemisphere ("N" or "S").
    /// </summary>
    public class UtmZoneDetails
    {
        /// <summary>
        /// UtmNs stays null and UtmZone stays 0 until they are set.
        /// </summary>
        public bool IsUtm { get; set; }
        public string UtmNs { get; set; }
        public int UtmZone { get; set; }
    }
}
