/*
 * Holds a grid's size as a column count and a row count.
 */
namespace MapLib
{
    public struct GridDimensions
    {
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
    }
}
