/*
 * Bundles a grid's column and row counts, a clump id array and a map from clump id to member list;
 * the constructor stores each argument as given.
 */
using System.Collections.Generic;


namespace MapLib
{
    public class ClumpList
    {
        public ClumpList(int columnCount, int rowCount, int[] clumpIds, Dictionary<int, List<int>> clumpMembers)
        {
            ColumnCount = columnCount;
            RowCount = rowCount;
            ClumpIds = clumpIds;
            ClumpMembers = clumpMembers;
        }
        
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
        public int[] ClumpIds { get; set; }
        public Dictionary<int, List<int>> ClumpMembers { get; set; }
    }
}
