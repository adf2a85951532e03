namespace CommonLib.HelperCode
{
    /// <summary>
    /// The units of volume the user can choose.
    /// </summary>
    public enum VolumeTypes
    {
        /// <summary>
        /// Numeric values follow declaration order, so inserting or reordering changes stored
        /// values.
        /// </summary>
        CubicMeters,
        CubicFeet,
        CubicYards,
        MegaLiters,
        Liters,
        USGallons
    }
}
