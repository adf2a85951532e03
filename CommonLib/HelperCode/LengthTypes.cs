namespace CommonLib.HelperCode
{
    /// <summary>
    /// The units of length the user can choose.
    /// </summary>
    public enum LengthTypes
    {
        /// <summary>
        /// The members have the implicit values 0 to 3 in this order, so reordering them changes
        /// any stored or compared numeric value.
        /// </summary>
        Meters,
        Feet,
        Inches,
        Millimeters
    }
}
