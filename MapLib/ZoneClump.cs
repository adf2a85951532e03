/*
 * Labels clumps, which are 4-connected groups of grid cells with equal values, and answers
 * questions about them. FindZonesByScanMethod scans the rows once and fills two outputs: each
 * clump stored as a list of horizontal runs under a numeric id, and an array giving each cell's
 * id. ChangeClumpId merges two ids whenever a run links them. The other methods read those
 * outputs, and GetSurroundingClumps also takes the set built by GetSetOfNullClumpIds to leave null
 * clumps out. Grids are indexed [column, row], and runs use row-major indices row * columns +
 * column.
 */
using CommonLib.HelperCode;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MapLib
{
    public class ZoneClump
    {
        /// <summary>
        /// Makes one pass from top to bottom, splitting each row into runs of equal values. A run
        /// in row 0 gets a fresh id. A later run takes the id of the first cell above it that has
        /// the same value, and any other id met that way along the run is merged into it. Ids start
        /// at 1, so 0 means no match. Merged ids are removed, so keys can have gaps. Example with 3
        /// columns: rows [1,2,1] and [1,1,1] first give ids 1, 2 and 3; the second row then takes
        /// id 1 and merges 3 into it, leaving ids 1 and 2.
        /// </summary>
        public static Dictionary<uint, List<ClumpSegment>> FindZonesByScanMethod(double[,] grid, out uint[,] idArray)
        {
            Dictionary<uint, List<ClumpSegment>> clumpMembers = new Dictionary<uint, List<ClumpSegment>>();
            int numberOfColumns = grid.GetLength(0);
            int numberOfRows = grid.GetLength(1);
            idArray = new uint[numberOfColumns, numberOfRows];

            Dictionary<uint, List<uint>> tempZones = new Dictionary<uint, List<uint>>();
            uint tempZoneIndex = 0;
            uint clumpId = 1;
            for (int y = 0; y < numberOfRows; y++)
            {
                // Runs are collected afresh for each row, keyed 0, 1, 2 and so on from left to
                // right.
                tempZones = new Dictionary<uint, List<uint>>();
                tempZoneIndex = 0;
                for (int x = 0; x < numberOfColumns; x++)
                {
                    if (x == 0)
                    {
                        tempZones.Add(0, new List<uint>(){Convert.ToUInt32(y*numberOfColumns)});
                    }
                    else
                    {
                        // CompareTo, unlike ==, counts two NaN values as equal, so NaN cells form
                        // runs and clumps like any other value.
                        if (grid[x, y].CompareTo(grid[x - 1, y]) == 0)
                        {
                            tempZones[tempZoneIndex].Add(GridHelpers.GetRowMajorOrderIndexWithoutBoundsChecks(numberOfColumns, x, y));
                        }
                        else
                        {
                            tempZoneIndex++;
                            tempZones.Add(tempZoneIndex, new List<uint>(){GridHelpers.GetRowMajorOrderIndexWithoutBoundsChecks(numberOfColumns, x, y)});
                        }
                    }
                }
                
                if (y == 0)
                {
                    foreach (List<uint> zone in tempZones.Values)
                    {
                        // Length is stored as a ushort, so each run must fit in 65535 cells.
                        clumpMembers.Add(clumpId, new List<ClumpSegment>() { new ClumpSegment(zone[0], (ushort)zone.Count) });
                        foreach (uint point in zone)
                        {
                            Int32Point temp = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(numberOfColumns, numberOfRows, point);
                            idArray[temp.X, temp.Y] = clumpId;
                        }
                        clumpId++;
                    }
                    continue;
                }
                else
                {
                    uint assignedId = 0;
                    foreach (List<uint> zone in tempZones.Values)
                    {
                        assignedId = 0;
                        foreach (uint point in zone)
                        {
                            Int32Point pointLocation = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(numberOfColumns, numberOfRows, point);
                            // Only cells whose upper neighbour has the same value link the run to
                            // a clump; a run with no such cell starts a new clump.
                            if (grid[pointLocation.X, pointLocation.Y].CompareTo(grid[pointLocation.X, pointLocation.Y - 1]) == 0)
                            {
                                if (assignedId == 0)
                                {
                                    assignedId = idArray[pointLocation.X, pointLocation.Y - 1];
                                }
                                else if (assignedId != idArray[pointLocation.X, pointLocation.Y - 1])
                                {
                                    // The upper clump is folded into assignedId at once, including
                                    // its segments and the ids already written for it, so later
                                    // cells and runs in this row see the merged id.
                                    ChangeClumpId(idArray[pointLocation.X, pointLocation.Y - 1], assignedId, clumpMembers, idArray);
                                }
                            }
                        }

                        if (assignedId > 0)
                        {
                            clumpMembers[assignedId].Add(new ClumpSegment(zone[0], (ushort)zone.Count));
                            foreach (uint point in zone)
                            {
                                Int32Point temp = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(numberOfColumns, numberOfRows, point);
                                idArray[temp.X, temp.Y] = assignedId;
                            }
                        }
                        else
                        {
                            clumpMembers.Add(clumpId, new List<ClumpSegment>() { new ClumpSegment(zone[0], (ushort)zone.Count) });
                            foreach (uint point in zone)
                            {
                                Int32Point temp = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(numberOfColumns, numberOfRows, point);
                                idArray[temp.X, temp.Y] = clumpId;
                            }
                            clumpId++;
                        }
                    }
                }
            }
            return clumpMembers;
        }

        /// <summary>
        /// Moves all of oldId's segments to newId, rewrites every cell they cover in idArray, and
        /// deletes oldId. Precondition: both ids are keys and they differ.
        /// </summary>
        public static void ChangeClumpId(uint oldId, uint newId, Dictionary<uint, List<ClumpSegment>> clumpMembers, uint[,] idArray)
        {
            int numberOfColumns = idArray.GetLength(0);
            int numberOfRows = idArray.GetLength(1);

            List<ClumpSegment> oldIdSegments = clumpMembers[oldId];
            clumpMembers.Remove(oldId);

            foreach (ClumpSegment segment in oldIdSegments)
            {
                // A segment is a run of consecutive row-major indices, so StartIndex + i walks its
                // cells.
                for (uint i = 0; i < segment.Length; i++)
                {
                    uint index = segment.StartIndex + i;
                    Int32Point tempPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(numberOfColumns, numberOfRows, index);
                    idArray[tempPoint.X, tempPoint.Y] = newId;
                }
            }

            clumpMembers[newId].AddRange(oldIdSegments);
        }

        /// <summary>
        /// Reads each clump's value from the first cell of its first segment. All cells of a clump
        /// compare equal, so any of them would do. A clump with no segments would make First()
        /// throw.
        /// </summary>
        public static Dictionary<uint, double> GetClumpValues(double[,] grid, Dictionary<uint, List<ClumpSegment>> clumpMembers)
        {
            int numberOfColumns = grid.GetLength(0);
            int numberOfRows = grid.GetLength(1);

            Dictionary<uint, double> zoneValues = new Dictionary<uint, double>(clumpMembers.Count);
            foreach (KeyValuePair<uint, List<ClumpSegment>> zone in clumpMembers)
            {
                Int32Point temp = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(numberOfColumns, numberOfRows, zone.Value.First().StartIndex);
                zoneValues.Add(zone.Key, grid[temp.X, temp.Y]);
            }
            return zoneValues;
        }

        /// <summary>
        /// Checks only the two end cells of each segment. A segment lies in one row, so if that row
        /// is the first or last, its start cell shows it; it can reach column 0 or the last column
        /// only at its ends. A zero-length segment is checked at its start only, and an empty list
        /// returns false.
        /// </summary>
        public static bool ClumpIsOnBorder(List<ClumpSegment> clumpSegments, int columnCount, int rowCount)
        {
            foreach(ClumpSegment segment in clumpSegments)
            {
                uint index = segment.StartIndex;
                Int32Point point = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, index);
                if (point.X == 0 || point.Y == 0 || point.X == columnCount - 1 || point.Y == rowCount - 1)
                    return true;
                if (segment.Length > 0)
                {
                    index = segment.StartIndex + Convert.ToUInt32(segment.Length) - 1;
                    point = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, index);
                    if (point.X == 0 || point.Y == 0 || point.X == columnCount - 1 || point.Y == rowCount - 1)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException when clumpId is not a key.
        /// </summary>
        public static bool ClumpIsOnBorder(Dictionary<uint, List<ClumpSegment>> clumpMembers, uint clumpId, int columnCount, int rowCount)
        {
            return ClumpIsOnBorder(clumpMembers[clumpId], columnCount, rowCount);         
        }

        /// <summary>
        /// Scores how much each other clump touches this one by visiting the 8 neighbours of every
        /// cell: edge neighbours add 1.0 and corner neighbours 0.5. A neighbour cell next to
        /// several clump cells is counted once for each. The clump's own id and ids in
        /// setOfNullClumpIds are left out. Example: a one-cell clump whose eight neighbours all
        /// carry id 7 gives {7: 6.0}.
        /// </summary>
        public static Dictionary<uint, double> GetSurroundingClumps(Dictionary<uint, List<ClumpSegment>> clumpMembers, uint clumpId, uint[,] clumpIdArray, HashSet<uint> setOfNullClumpIds)
        {
            int clumpIdWidth = clumpIdArray.GetLength(0);
            int clumpIdHeight = clumpIdArray.GetLength(1);
            Dictionary<uint, double> resultDictionary = new Dictionary<uint, double>();
            List<ClumpSegment> clumpSegments = clumpMembers[clumpId];
            Int32Point checkPoint = new Int32Point();
            foreach(ClumpSegment segment in clumpSegments)
            {
                for (uint i = 0; i < segment.Length; i++)
                {
                    uint index = segment.StartIndex + i;
                    Int32Point point = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(clumpIdWidth, clumpIdHeight, index);
                    checkPoint = new Int32Point(point.X - 1, point.Y - 1);
                    AddNewSurroundingClumpIds(checkPoint, 0.5, clumpId, clumpIdArray, setOfNullClumpIds,
                        ref resultDictionary);
                    checkPoint = new Int32Point(point.X - 1, point.Y);
                    AddNewSurroundingClumpIds(checkPoint, 1.0, clumpId, clumpIdArray, setOfNullClumpIds,
                        ref resultDictionary);
                    checkPoint = new Int32Point(point.X - 1, point.Y + 1);
                    AddNewSurroundingClumpIds(checkPoint, 0.5, clumpId, clumpIdArray, setOfNullClumpIds,
                        ref resultDictionary);
                    checkPoint = new Int32Point(point.X, point.Y + 1);
                    AddNewSurroundingClumpIds(checkPoint, 1.0, clumpId, clumpIdArray, setOfNullClumpIds,
                        ref resultDictionary);
                    checkPoint = new Int32Point(point.X + 1, point.Y + 1);
                    AddNewSurroundingClumpIds(checkPoint, 0.5, clumpId, clumpIdArray, setOfNullClumpIds,
                        ref resultDictionary);
                    checkPoint = new Int32Point(point.X + 1, point.Y);
                    AddNewSurroundingClumpIds(checkPoint, 1.0, clumpId, clumpIdArray, setOfNullClumpIds,
                        ref resultDictionary);
                    checkPoint = new Int32Point(point.X + 1, point.Y - 1);
                    AddNewSurroundingClumpIds(checkPoint, 0.5, clumpId, clumpIdArray, setOfNullClumpIds,
                        ref resultDictionary);
                    checkPoint = new Int32Point(point.X, point.Y - 1);
                    AddNewSurroundingClumpIds(checkPoint, 1.0, clumpId, clumpIdArray, setOfNullClumpIds,
                        ref resultDictionary);
                }
            }
            return resultDictionary;
        }

        /// <summary>
        /// Points off the grid are ignored, which covers neighbours of cells on the grid edge.
        /// </summary>
        private static void AddNewSurroundingClumpIds(Int32Point point, double value, uint currClumpId, uint[,] clumpIdArray, HashSet<uint> setOfNullClumpIds, 
            ref Dictionary<uint, double> surroundingClumps)
        {
            int clumpIdWidth = clumpIdArray.GetLength(0);
            int clumpIdHeight = clumpIdArray.GetLength(1);
            if (point.X >= 0 && point.Y >= 0 && point.X < clumpIdWidth && point.Y < clumpIdHeight)
            {
                uint pointClumpId = clumpIdArray[point.X, point.Y];
                if (!setOfNullClumpIds.Contains(pointClumpId) && pointClumpId != currClumpId)
                {
                    if (!surroundingClumps.ContainsKey(pointClumpId))
                    {
                        surroundingClumps.Add(pointClumpId, value);
                    }
                    else
                    {
                        surroundingClumps[pointClumpId] = surroundingClumps[pointClumpId] + value;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the id of every clump that holds at least one cell equal to nullValue. The test
        /// uses ==, so a NaN nullValue matches no cell.
        /// </summary>
        public static HashSet<uint> GetSetOfNullClumpIds(double[,] grid, double nullValue, uint[,] clumpIdArray)
        {
            HashSet<uint> resultSet = new HashSet<uint>();
            int gridWidth = grid.GetLength(0);
            int gridHeight = grid.GetLength(1);
            for(int x = 0; x < gridWidth; x++)
            {
                for (int y = 0; y < gridHeight; y++)
                {
                    if(grid[x,y] == nullValue && !resultSet.Contains(clumpIdArray[x,y] ) )
                    {
                        resultSet.Add(clumpIdArray[x, y]);
                    }
                }
            }
            return resultSet;
        }
    }
}
