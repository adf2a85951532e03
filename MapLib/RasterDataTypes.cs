namespace MapLib
{
    /// <summary>
    /// The type of the cell values of a RasterStore. Bit, SignedByte, Float and Rgb24/Rgb888/Rgb are the names
    /// other parts of the suite use for the same types.
    /// </summary>
    public enum RasterDataTypes
    {
        Boolean,
        Byte,
        SByte,
        Char,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Single,
        Double,
        Decimal,
        ARGBByte,
        ColorTable,
        RapidAppliedSpatialJoinSeries,
        /// <summary>
        /// Aliases share the value of the member they name, so Rgb24, Rgb888 and Rgb compare equal
        /// to ARGBByte and cannot be told apart.
        /// </summary>
        Bit = Boolean,
        SignedByte = SByte,
        Float = Single,
        Rgb24 = ARGBByte,
        Rgb888 = ARGBByte,
        Rgb = ARGBByte
    }
}
