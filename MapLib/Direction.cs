namespace MapLib
{
    /// <summary>
    /// Direction of travel along a pixel edge while tracing a zone outline.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// The underlying ints follow declaration order, North 0 to WestToEast 7. Reordering
        /// changes any stored values.
        /// </summary>
        North,
        East,
        South,
        West,
        NorthToSouth,
        SouthToNorth,
        EastToWest,
        WestToEast
    }
}
