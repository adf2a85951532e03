namespace MapLib
{
    /// <summary>
    /// Side of a pixel.
    /// </summary>
    public enum Edge
    {
        /// <summary>
        /// The underlying ints follow declaration order, North 0 to Western 7. Keep this order if
        /// values are stored.
        /// </summary>
        North,
        East,
        South,
        West,
        Northern,
        Eastern,
        Southern,
        Western
    }
}
