/*
 * Labels zones of equal value in a grid. Cells joined left-right or up-down whose values compare
 * equal under double.CompareTo get the same positive ID. Input from a RasterStore or a BitArray is
 * first turned into a double matrix indexed [column, row], then scanned. The scan splits each row
 * into runs of equal neighbours, gives each first-row run a new ID, and lets each later run take
 * the ID of a matching cell above. IDs are merged through ChangeClumpId when one run touches two
 * clumps. It returns the ID matrix and, through clumpMembers, the row-major cell indices of each
 * surviving ID.
 */
namespace MapLib {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using CommonLib.HelperCode;
    public class ZoneClumper {
        public static UInt32[,] FindOriginalZonesByScanMethod(RasterStore rasterStore, out Dictionary<UInt32, List<UInt32>> clumpMembers) {
            return FindOriginalZonesByScanMethod(rasterStore.GetGrid(), out clumpMembers);
        }

        /// <summary>
        /// Expands a row-major BitArray into a grid of 0.0 and 1.0, so set bits and clear bits each
        /// form their own zones. The BitArray must cover every cell's row-major index.
        /// </summary>
        public static UInt32[,] FindOriginalZonesByScanMethod(int columnCount, int rowCount, BitArray bitArray, out Dictionary<UInt32, List<UInt32>> clumpMembers) {
            //Convert a bit array into a double array
            double[,] grid = new double[columnCount, rowCount];
            for (int column = 0; column < columnCount; column++) {
                for (int row = 0; row < rowCount; row++) {
                    grid[column, row] = Convert.ToDouble(bitArray.Get((int)GridHelpers.GetRowMajorOrderIndexWithoutBoundsChecks(columnCount, column, row)));
                }
            }
            return FindOriginalZonesByScanMethod(grid, out clumpMembers);
        }

        public static UInt32[,] FindOriginalZonesByScanMethod(double[,] grid, out Dictionary<UInt32, List<UInt32>> clumpMembers) {

            //This clump algorithm works with both bool and double grids.
            clumpMembers = new Dictionary<UInt32, List<UInt32>>();
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);
            UInt32[,] clumpIdentifiers = new UInt32[columnCount, rowCount];
            // Per-row map from run number to the row-major indices of that run; it is rebuilt for
            // every row, so this first instance is never used.
            Dictionary<UInt32, List<UInt32>> runs = new Dictionary<UInt32, List<uint>>();
            UInt32 runIdx = 0;
            // IDs start at 1 because an oldClump of 0 means no match above yet. IDs absorbed by a
            // merge are removed from clumpMembers, so surviving IDs can have gaps.
            UInt32 clumpId = 1;
            for (int row = 0; row < rowCount; row++) {
                runs = new Dictionary<uint, List<uint>>();
                runIdx = 0;
                for (int column = 0; column < columnCount; column++) {
                    // Column 0 opens run 0 with its index written directly as row * columnCount.
                    // Each later column joins the current run when equal to its left neighbour, or
                    // opens the next run otherwise.
                    if (column == 0) {
                        runs.Add(0, new List<uint> { Convert.ToUInt32(row * columnCount) });
                    } else {
                        if (grid[column, row].CompareTo(grid[column - 1, row]) == 0) {
                            runs[runIdx].Add(GridHelpers.GetRowMajorOrderIndexWithoutBoundsChecks(columnCount, column, row));
                        } else {
                            runIdx++;
                            runs.Add(runIdx, new List<uint> { GridHelpers.GetRowMajorOrderIndexWithoutBoundsChecks(columnCount, column, row) });
                        }
                    }
                }
                if (row == 0) {
                    //Let's do first row first
                    //Number each run
                    foreach (List<uint> run in runs.Values) {
                        clumpMembers.Add(clumpId, run);
                        foreach (UInt32 cell in run) {
                            Int32Point cellPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, cell);
                            clumpIdentifiers[cellPoint.X, cellPoint.Y] = clumpId;
                        }
                        clumpId++;
                    }
                } else {
                    //Now let's check the other cells
                    //go cell by cell in each run. If a cell matches the cell above it, inherit that clump ID. If not, open a new ID. Keep in mind that all 
                    //cells in a run share the same value.
                    UInt32 oldClump = 0;
                    foreach (List<uint> run in runs.Values) {
                        oldClump = 0;
                        foreach (UInt32 cell in run) {
                            Int32Point cellPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, cell);
                            if (grid[cellPoint.X, cellPoint.Y].CompareTo(grid[cellPoint.X, cellPoint.Y - 1]) == 0) {
                                // Example: row 0 holds 1, 0, 1 and gets IDs 1, 2 and 3; row 1
                                // holds 1, 1, 1 as one run. Its first cell sits under ID 1, so
                                // oldClump becomes 1. Its middle cell differs from the 0 above.
                                // Its last cell sits under ID 3, so clump 3 is relabelled 1 and
                                // removed, and the run then joins clump 1, leaving IDs 1 and 2.
                                if (oldClump == 0) {
                                    oldClump = clumpIdentifiers[cellPoint.X, cellPoint.Y - 1];
                                } else if (oldClump != clumpIdentifiers[cellPoint.X, cellPoint.Y - 1]) {
                                    //In this case, we have a pipe shaped __| section and we need to merge the two different clump numbers
                                    //into one clump.
                                    clumpIdentifiers = ChangeClumpId(clumpIdentifiers, ref clumpMembers, clumpIdentifiers[(UInt32)cellPoint.X, (UInt32)cellPoint.Y - 1], oldClump);
                                }

                            }
                        }
                        // A nonzero oldClump means some cell of the run matched the row above.
                        // Since all cells of a run share one value, the whole run joins that
                        // clump.
                        if (oldClump > 0) {
                            //exising clump
                            //This grid cell went into an extant clump. 
                            foreach (UInt32 cell in run) {
                                Int32Point cellPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, cell);
                                clumpMembers[oldClump].Add(cell);
                                clumpIdentifiers[cellPoint.X, cellPoint.Y] = oldClump;
                            }
                        } else {
                            //start a new clump
                            clumpMembers.Add(clumpId, run);
                            // The run's own list became the new ID's member list, so later
                            // additions to this clump grow that same list.
                            foreach (UInt32 cell in run) {
                                Int32Point cellPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, cell);
                                clumpIdentifiers[cellPoint.X, cellPoint.Y] = clumpId;
                            }
                            clumpId++;
                        }
                    }
                }
            }
            return clumpIdentifiers;
        }
        /// <summary>
        /// Relabels every cell of oldId to newId in the ID matrix, removes oldId from clumpMembers,
        /// and appends its cells to newId's list. Both IDs must be present, or the dictionary
        /// indexer throws KeyNotFoundException. The matrix is changed in place and the same array
        /// is returned.
        /// </summary>
        private static UInt32[,] ChangeClumpId(UInt32[,] clumpIdArray, ref Dictionary<UInt32, List<UInt32>> clumpMembers, UInt32 oldId, UInt32 newId) {
            List<UInt32> runnersToBeChanged = clumpMembers[oldId];
            clumpMembers.Remove(oldId);
            foreach (UInt32 cell in runnersToBeChanged) {
                Int32Point cellPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(clumpIdArray.GetLength(0), clumpIdArray.GetLength(1), cell);
                clumpIdArray[cellPoint.X, cellPoint.Y] = newId;
            }
            clumpMembers[newId].AddRange(runnersToBeChanged);
            return clumpIdArray;
        }
    }
}
