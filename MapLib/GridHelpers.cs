/*
 * Static helpers for raster grids stored as double[,] and indexed [column, row], where a
 * caller-chosen nullValue marks empty cells. Flat row-major indices (row * numColumns + column)
 * connect the grids to BitArray masks and index lists. Many transforms build and return a new
 * array. RoundGridValues, ReplaceValue and ReplaceValues change the passed grid in place, and
 * SmoothGrid can return its own input. Two pipelines chain methods together: GetGridEdgesParallel
 * feeds GetKdTreeFromGridEdges, whose nearest-edge lookups drive the fill and erase methods, and
 * flood selection builds a pseudo-contiguous BitArray that zone clumping then narrows to the
 * seed's zone. The only shared state is the static ProgressChangedEvent, which SmoothGrid and the
 * grid overload of CreateSingleZone raise from inside parallel loops.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using CommonLib.HelperCode;
using CommonLib.HelperCode.Extensions;
using TwoDTree.Double;

namespace MapLib
{
    /// <summary>
    /// Static class <c>GridHelpers</c> used to work with an
    /// array double[,] grid system.
    /// </summary>
    public static class GridHelpers
    {
        // ---------------------------------------------
        #region Events

        #region ProgressChanged

        public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);

        /// <summary>
        /// Starts with an empty delegate, so raising it with no subscribers does not throw. Because
        /// it is static, every subscriber hears progress from every SmoothGrid call and every
        /// grid-returning CreateSingleZone call in the process. It is raised from inside
        /// Parallel.For bodies, so handlers may run on worker threads; the sender is null and the
        /// user state is the operation name.
        /// </summary>
        public static event ProgressChangedEventHandler ProgressChangedEvent = delegate { };

        #endregion

        #endregion


        /// <summary>
        /// Get row and column indices of a point on the grid given a points index when sorted into row A before column B order.
        /// </summary>
        public static Int32Point GetRowMajorOrderPoint(int numColumns, int numRows, uint pointIndex)
        {
            // Valid indices run from 0 to numColumns * numRows - 1. On a 4 x 3 grid, index 12 is
            // the first one rejected.
            if (pointIndex >= numColumns * numRows)
            {
                throw new Exception("GetRowMajorOrderPoint Error: Your point index is out of bounds." + Environment.NewLine + Environment.NewLine
                                    + "numColumns: " + numColumns + Environment.NewLine
                                    + "numRows: " + numRows + Environment.NewLine
                                    + "pointIndex: " + pointIndex
                );
            }

            int columnIndex = 0;
            // The row is the number of whole rows before the index and the column is the
            // remainder. With 4 columns, index 10 gives row 2 and column 10 - 8 = 2. X carries the
            // column, which matches grid[x, y] indexing throughout this class.
            int rowIndex = ((int)Math.Floor((double)pointIndex / numColumns));
            columnIndex = (int)(pointIndex - rowIndex * numColumns);

            // Returned as (column, row), so callers index grids as grid[p.X, p.Y].
            return new Int32Point(columnIndex, rowIndex);
        }

        /// <summary>
        /// Get row and column indices of a point on the grid given a points index when sorted into row A before column B order.  Does not do checks to make sure index is valid.
        /// </summary>
        public static Int32Point GetRowMajorOrderPointWithoutBoundsChecks(int numColumns, int numRows, uint pointIndex)
        {
            // Uses the same arithmetic with no range check. An index past the last cell yields a
            // row beyond the grid instead of an exception: with 4 columns, index 13 gives (1, 3).
            int rowIndex = ((int)Math.Floor((double)pointIndex / numColumns));
            return new Int32Point((int)(pointIndex - rowIndex * numColumns), rowIndex);
        }

        /// <summary>
        /// Signed overload with the same arithmetic. Math.Floor rounds toward negative infinity, so
        /// index -1 with 4 columns gives (3, -1) rather than an exception.
        /// </summary>
        public static Int32Point GetRowMajorOrderPointWithoutBoundsChecks(int numColumns, int numRows, int pointIndex)
        {
            int rowIndex = ((int)Math.Floor((double)pointIndex / numColumns));
            return new Int32Point(pointIndex - rowIndex * numColumns, rowIndex);
        }

        /// <summary>
        /// Get the index of a grid point whos point index if the grid was sorted row A then column B order.
        /// </summary>
        public static uint GetRowMajorOrderIndex(int numColumns, int numRows, int columnIndex, int rowIndex)
        {
            // Accepts columns 0 to numColumns - 1 and rows 0 to numRows - 1, then delegates. It is
            // the inverse of GetRowMajorOrderPoint: column 2, row 2 on a 4-column grid maps back
            // to 10.
            if (columnIndex < 0 || columnIndex > numColumns - 1 || rowIndex < 0 || rowIndex > numRows - 1)
            {
                throw new Exception("GetRowMajorOrderIndex Error: Your column or row index is out of bounds." + Environment.NewLine + Environment.NewLine
                                    + "numColumns: " + numColumns + Environment.NewLine
                                    + "numRows: " + numRows + Environment.NewLine
                                    + "columnIndex: " + columnIndex + Environment.NewLine
                                    + "rowIndex: " + rowIndex
                );
            }

            return GetRowMajorOrderIndexWithoutBoundsChecks(numColumns, columnIndex, rowIndex);
        }

        public static uint GetRowMajorOrderIndexWithoutBoundsChecks(int numColumns, int columnIndex, int rowIndex)
        {
            // Convert.ToUInt32 throws OverflowException when row * numColumns + column comes out
            // negative, so that case fails here with a different exception type than the checked
            // overload.
            return Convert.ToUInt32((rowIndex) * numColumns + (columnIndex));
        }

        /// <summary>
        /// Check if a grid cell has a value or is null.
        /// </summary>
        public static bool GridCellIsNull(double[,] grid, double nullValue, uint pointIndex)
        {
            // The first dimension is passed as the column count and the second as the row count,
            // so p.X indexes columns. An index outside the grid throws from GetRowMajorOrderPoint.
            // The null test is exact equality with nullValue.
            Int32Point p = GetRowMajorOrderPoint(grid.GetLength(0), grid.GetLength(1), pointIndex);
            return grid[p.X, p.Y] == nullValue;
        }

        /// <summary>
        /// Quantize grid to n amount of zones based on zone statistics.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="nullValue"></param>
        /// <param name="zones">Should be in zone order with x = zone min and y = zone max.</param>
        /// <returns></returns>
        public static double[,] QuantizeGrid(double[,] grid, double nullValue, List<Point> zones)
        {
            int rowCount = grid.GetLength(1);
            int columnCount = grid.GetLength(0);

            // The output starts fully null, and input null cells stay null. During the first pass
            // a matched cell temporarily holds its zone index as a double; the last pass swaps
            // that index for the zone's mean.
            double[,] newRasterGrid = InitializeGridWithValue(columnCount, rowCount, nullValue);

            List<DataStatistics> statsList = new List<DataStatistics>();
            List<ConcurrentBag<double>> valuesList = new List<ConcurrentBag<double>>();
            // Creates one value bag and one statistics slot per zone, in zone order, so zone j's
            // index addresses both lists. ConcurrentBag is used because different column
            // iterations add to the same zone at the same time.
            foreach (Point point in zones)
            {
                valuesList.Add(new ConcurrentBag<double>());
                statsList.Add(new DataStatistics());
            }

            // Each iteration owns one column, so every output cell is written by exactly one
            // iteration.
            Parallel.For(0, columnCount, (x) =>
            {
                for (int i = 0; i < rowCount; i++)
                {
                    double pointValue = grid[x, i];
                    // CompareTo treats two NaN values as equal, unlike ==, so this test also
                    // recognizes a NaN nullValue.
                    if (pointValue.CompareTo(nullValue) != 0)
                    {
                        for (int j = 0; j < zones.Count; j++)
                        {
                            // Only zone maxima (Y) are read; X is never consulted. A value lands
                            // in the first zone in list order whose maximum is at least the value.
                            // With maxima 10, 20, 30, the value 15 skips zone 0 and lands in zone
                            // 1. If the maxima are not ascending, an earlier larger maximum
                            // captures values meant for later zones.
                            if (pointValue <= zones[j].Y)
                            {
                                valuesList[j].Add(pointValue);
                                newRasterGrid[x, i] = j;
                                // Stops at the first match, so each value is counted in at most
                                // one zone.
                                break;
                            }
                        }
                    }
                }
            });

            ConcurrentDictionary<int, double> meansList = new ConcurrentDictionary<int, double>();
            Parallel.For(0, zones.Count, (i) =>
            {
                // Each zone's statistics are computed from a List copy of its bag. The mean is
                // then published under the zone index for the final pass.
                statsList[i] = StatsHelpers.GetStatisticsFromList(new List<double>(valuesList[i]));
                meansList.TryAdd(i, statsList[i].Mean);
            });

            Parallel.For(0, columnCount, (x) =>
            {
                for (int i = 0; i < rowCount; i++)
                {
                    if ((grid[x, i]).CompareTo(nullValue) != 0)
                    {
                        // Casting the stored index back to int recovers the dictionary key. For
                        // example, a cell holding 1.0 in a zone whose collected values were 12, 15
                        // and 18 becomes 15.
                        newRasterGrid[x, i] = meansList[(int)(newRasterGrid[x, i])];
                    }
                }
            });

            return newRasterGrid;
        }

        public static double[,] SmoothGrid(double[,] grid, double nullValue, int kernelWidth)
        {
            // Widths of 0 or 1 return the input array itself, not a copy, so the caller ends up
            // sharing it.
            if (kernelWidth <= 1) { return grid; }

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            // Null cells stay null in the result, and only non-null cells get a smoothed value.
            double[,] newGrid = InitializeGridWithValue(columnCount, rowCount, nullValue);

            int currentColumnCount = 0;

            int lastProgress = -1;
            // Each iteration smooths one whole column. It reads only from grid and writes only its
            // own column of newGrid, so results never depend on which columns have already been
            // processed.
            Parallel.For(0, columnCount, (x) =>
            {
                for (int i = 0; i < rowCount; i++)
                {
                    if (grid[x, i] != nullValue)
                    {
                        newGrid[x, i] = GetSmoothedGridValue(grid, x, i, rowCount, columnCount, nullValue, kernelWidth);
                    }
                }

                currentColumnCount++;
                // Progress is the percentage of finished columns, rounded to a whole number. The
                // event fires when that percentage is a multiple of 5 and above the last one
                // reported. With 40 columns the first column gives 2.5, rounded to 3 (no event),
                // and the second gives exactly 5.
                double progress = Math.Round(100.00 * ((double)currentColumnCount / (double)columnCount), 0, MidpointRounding.AwayFromZero);
                if (progress % 5 == 0 && progress > lastProgress)
                {
                    lastProgress = (int)progress;
                    ProgressChangedEvent(null, new ProgressChangedEventArgs(lastProgress, "SmoothGrid " + kernelWidth));
                }
            });

            return newGrid;
        }

        public static double GetSmoothedGridValue(double[,] grid, int x, int y, int rowCount, int columnCount, double nullValue, int kernelWidth)
        {
            double total = 0.0;
            int count = 0;

            // The half-width is (kernelWidth - 1) / 2 in integer division. Widths 3 and 4 both
            // give a 3 x 3 window, and width 5 gives 5 x 5.
            int startX = x - ((kernelWidth - 1) / 2);
            int startY = y - ((kernelWidth - 1) / 2);
            int endX = x + ((kernelWidth - 1) / 2);
            int endY = y + ((kernelWidth - 1) / 2);

            for (int i = startX; i <= endX; i++)
            {
                // The window is clipped at the grid border rather than padded, so a corner cell
                // with a 3 x 3 kernel averages at most 4 cells.
                if (i >= 0 && i < columnCount)
                {
                    for (int j = startY; j <= endY; j++)
                    {
                        // Null neighbours are skipped, so the mean covers only real values.
                        if (j >= 0 && j < rowCount && grid[i, j] != nullValue)
                        {
                            total += grid[i, j];
                            count++;
                        }
                    }
                }
            }

            // SmoothGrid calls this only for non-null centres, and a centre lies in its own
            // window, so count is at least 1 there. A caller passing a null centre with no
            // non-null neighbours gets 0.0 / 0, which is NaN.
            return total / count;
        }

        public static double[,] SkeletonizeGrid(double[,] grid, double nullValue)
        {
            Stopwatch sw = Stopwatch.StartNew();

            double[,] newGrid = new double[grid.GetLength(0), grid.GetLength(1)];
            // Buffer.BlockCopy counts bytes, hence element count times sizeof(double). The result
            // starts as a full copy, and only the cells chosen below are cleared.
            Buffer.BlockCopy(grid, 0, newGrid, 0, (grid.Length * sizeof(double)));

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    // Decisions read the untouched input, so clearing one cell never changes the
                    // test for its neighbours. A non-null cell is cleared only when all eight
                    // neighbours exist and equal it, so border cells are never cleared. For
                    // example, a 5 x 5 block of 7s inside null cells loses its 3 x 3 centre and
                    // keeps its outer ring.
                    if (grid[x, y] != nullValue && GridCellIsSurroundedByLikeCells(grid, x, y))
                    {
                        newGrid[x, y] = nullValue;
                    }
                }
            }

            sw.Stop();
            // Reports elapsed seconds to the console.
            Console.WriteLine("SkeletonizeGrid: " + sw.Elapsed.TotalSeconds);
            return newGrid;
        }

        public static double[,] SkeletonizeGridParallel(double[,] grid, double nullValue)
        {
            Stopwatch sw = Stopwatch.StartNew();

            double[,] newGrid = new double[grid.GetLength(0), grid.GetLength(1)];
            Buffer.BlockCopy(grid, 0, newGrid, 0, (grid.Length * sizeof(double)));

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            // Gives the same result as SkeletonizeGrid. Columns can run concurrently because every
            // test reads grid and each iteration writes only column x of newGrid.
            Parallel.For(0, columnCount, (x) =>
            {
                for (int y = 0; y < rowCount; y++)
                {
                    if (grid[x, y] != nullValue && GridCellIsSurroundedByLikeCells(grid, x, y))
                    {
                        newGrid[x, y] = nullValue;
                    }
                }
            });

            sw.Stop();
            Console.WriteLine("SkeletonizeGridParallel: " + sw.Elapsed.TotalSeconds);
            return newGrid;
        }

        public static double[,] GetGridEdgesParallel(double[,] grid, double nullValue)
        {
            Stopwatch sw = Stopwatch.StartNew();

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            double[,] newGrid = new double[columnCount, rowCount];
            Buffer.BlockCopy(grid, 0, newGrid, 0, (grid.Length * sizeof(double)));

            Parallel.For(0, columnCount, (x) =>
            {
                for (int y = 0; y < rowCount; y++)
                {
                    // A non-null cell is kept only when at least one in-range 8-neighbour is null.
                    // Cells beyond the border do not count as null, so a grid with no null cells
                    // comes back entirely null. A data cell on the grid border survives only if it
                    // touches an interior null.
                    if (grid[x, y] != nullValue && !GridTouchesANullValueCell(grid, x, y, nullValue))
                    {
                        newGrid[x, y] = nullValue;
                    }
                }
            });

            sw.Stop();
            Console.WriteLine("GetGridEdgesParallel: " + sw.Elapsed.TotalSeconds);
            return newGrid;
        }

        public static TwoDTree<double> GetKdTreeFromGridEdges(double[,] grid, double nullValue)
        {
            TwoDTree<double> tree = new TwoDTree<double>();

            // Rebinds the parameter to the new edge array, so the caller's grid is unchanged. Only
            // edge cells enter the tree.
            grid = GetGridEdgesParallel(grid, nullValue);

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            List<int> columnIndicies = new List<int>(Enumerable.Range(0, columnCount));
            List<int> rowIndicies = new List<int>(Enumerable.Range(0, rowCount));

            // The loops pair every entry of the shuffled column list with every entry of the
            // shuffled row list. Cells therefore reach the tree in a scrambled order rather than
            // scan order.
            columnIndicies.Shuffle();
            rowIndicies.Shuffle();

            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    if (grid[columnIndicies[x], rowIndicies[y]] != nullValue)
                    {
                        // Points are keyed by (column, row) index, not map coordinates, so later
                        // nearest-node distances are measured in cells. The stored value is the
                        // edge cell's grid value.
                        tree.Insert(columnIndicies[x], rowIndicies[y], grid[columnIndicies[x], rowIndicies[y]]);
                    }
                }
            }

            return tree;
        }

        public static List<Point> GetGridNonNullConvexHull(double[,] grid, Rect envelope, double nullValue)
        {
            double[,] gridEdges = GetGridEdgesParallel(grid, nullValue);
            // The edge grid's non-null count only sets the list's starting capacity; the list
            // grows as points are added.
            int nonNullCellCount = GetNonNullCellCountFromGrid(gridEdges, nullValue);

            List<Point> rasterEdgePoints = new List<Point>(nonNullCellCount);

            int numberOfColumns = grid.GetLength(0);
            int numberOfRows = grid.GetLength(1);
            double envelopeWidth = envelope.Width;
            double envelopeHeight = envelope.Height;
            // Cell size is envelope size divided by cell count: a 100-wide envelope with 50
            // columns gives 2 per cell. These sizes and the envelope origin let
            // RasterMorphs.GetRasterLocation turn (i, j) into a map point.
            double rasterCellWidth = envelopeWidth / numberOfColumns;
            double rasterCellHeight = envelopeHeight / numberOfRows;
            double rasterLowerLeftLat = envelope.X;
            double rasterLowerLeftLon = envelope.Y;

            for (int i = 0; i < numberOfColumns; i++)
            {
                for (int j = 0; j < numberOfRows; j++)
                {
                    // Every non-null cell of the input grid contributes one point to the hull
                    // input.
                    if (grid[i, j] != nullValue)
                    {
                        rasterEdgePoints.Add(RasterMorphs.GetRasterLocation(rasterCellWidth, rasterCellHeight, rasterLowerLeftLat, rasterLowerLeftLon, envelopeWidth, envelopeHeight, i, j));
                    }
                }
            }

            return ConvexHull.GenerateConvexHull(rasterEdgePoints);
        }

        public static double[,] SetNullIfNotContactingAGreaterValueGrid(double[,] grid, double nullValue)
        {
            Stopwatch sw = Stopwatch.StartNew();

            double[,] newGrid = new double[grid.GetLength(0), grid.GetLength(1)];
            Buffer.BlockCopy(grid, 0, newGrid, 0, (grid.Length * sizeof(double)));

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            for (int i = 0; i < columnCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    // A non-null cell survives only when some 8-neighbour is non-null and strictly
                    // greater. Local maxima, flat plateaus and cells surrounded only by nulls or
                    // smaller values become null. Tests read the unchanged input, so the scan
                    // order does not matter.
                    if (grid[i, j] != nullValue && !GridTouchesACellWithAGreaterValue(grid, i, j, nullValue))
                    {
                        newGrid[i, j] = nullValue;
                    }
                }
            }

            sw.Stop();
            return newGrid;
        }

        public static double[,] SetNullValuesToNearestEdgeValue(double[,] grid, double nullValue, double pixelDistance)
        {
            // The tree holds only edge cells (non-null cells touching a null), so filled values
            // come from the rim of each data region.
            TwoDTree<double> tree = GetKdTreeFromGridEdges(grid, nullValue);

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            double[,] newGrid = new double[columnCount, rowCount];
            Buffer.BlockCopy(grid, 0, newGrid, 0, (grid.Length * sizeof(double)));

            for (int i = 0; i < columnCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    // Only null cells are candidates. Lookups use the tree built from the original
                    // edges, so newly filled cells never become sources for later cells.
                    if (grid[i, j] == nullValue)
                    {
                        TwoDTree<double>.D2Node node = tree.NearestNode(i, j);
                        // Distance is in cell units because tree points are grid indices. With
                        // pixelDistance 2, a null cell two columns along its row from an edge cell
                        // is filled. One three columns away with no nearer edge stays null.
                        if (UnitConversions.Distance(new Point(i, j), new Point(node.Point.X, node.Point.Y)) <= pixelDistance)
                        {
                            newGrid[i, j] = node.Value;
                        }
                    }
                }
            }

            return newGrid;
        }

        public static double[,] SetSelectedPixelsToNearestEdgeValue(double[,] grid, double nullValue, Int32Point[] selectedPixels)
        {
            TwoDTree<double> tree = GetKdTreeFromGridEdges(grid, nullValue);

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            double[,] newGrid = new double[columnCount, rowCount];
            Buffer.BlockCopy(grid, 0, newGrid, 0, (grid.Length * sizeof(double)));

            for (int i = 0; i < selectedPixels.Length; i++)
            {
                // Every listed pixel is overwritten with its nearest edge value, whether it was
                // null or not, and no distance limit applies. Coordinates must lie inside the
                // grid.
                TwoDTree<double>.D2Node node = tree.NearestNode(selectedPixels[i].X, selectedPixels[i].Y);
                newGrid[selectedPixels[i].X, selectedPixels[i].Y] = node.Value;
            }

            return newGrid;
        }

        public static double[,] SetValuesToNullNearEdge(double[,] grid, double nullValue, double pixelDistance)
        {
            TwoDTree<double> tree = GetKdTreeFromGridEdges(grid, nullValue);

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            double[,] newGrid = new double[columnCount, rowCount];
            Buffer.BlockCopy(grid, 0, newGrid, 0, (grid.Length * sizeof(double)));

            for (int i = 0; i < columnCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    // The mirror of SetNullValuesToNullValuesToNearestEdgeValue's fill: non-null
                    // cells within pixelDistance of their nearest edge cell become null. An edge
                    // cell's nearest tree node is at distance zero, so with a non-negative
                    // pixelDistance the edge ring itself is removed and each region shrinks
                    // inward.
                    if (grid[i, j] != nullValue)
                    {
                        TwoDTree<double>.D2Node node = tree.NearestNode(i, j);
                        if (UnitConversions.Distance(new Point(i, j), new Point(node.Point.X, node.Point.Y)) <= pixelDistance)
                        {
                            newGrid[i, j] = nullValue;
                        }
                    }
                }
            }

            return newGrid;
        }

        public static List<Tuple<double, Point, Point>> GetEdgesContactingAGreaterValue(double[,] grid, double nullValue)
        {
            Stopwatch sw = Stopwatch.StartNew();

            List<Tuple<double, Point, Point>> segments = new List<Tuple<double, Point, Point>>();

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            // The four offsets are left, y - 1, right and y + 1, in that order. The case numbers
            // in the switch below depend on this order.
            int[] dx = new int[4] { -1, 0, 1, 0 };
            int[] dy = new int[4] { 0, -1, 0, 1 };

            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    double current = grid[x, y];
                    if (current != nullValue)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            int x1 = x + dx[i];
                            int y1 = y + dy[i];

                            // Only strictly greater non-null 4-neighbours emit a segment. Each
                            // side shared by two different values is therefore produced once, by
                            // the lower cell, and equal neighbours produce nothing.
                            if (x1 >= 0 && x1 < columnCount && y1 >= 0 && y1 < rowCount
                                && grid[x1, y1] != nullValue && grid[x1, y1] > current)
                            {
                                // The segment carries the midpoint of the two values: 10 next to
                                // 14 gives 12.
                                double contourValue = (grid[x1, y1] + current) / 2.0;
                                // Cell (x, y) is treated as the unit square from corner (x, y) to
                                // (x + 1, y + 1), and each case emits the side shared with
                                // neighbour i. Directions follow (x, y) to (x + 1, y) to (x + 1, y
                                // + 1) to (x, y + 1) and back, so every segment of one cell turns
                                // the same way. The right neighbour, case 2, yields (x + 1, y) to
                                // (x + 1, y + 1).
                                switch (i)
                                {
                                    case 0:
                                        segments.Add(new Tuple<double, Point, Point>(contourValue, new Point(x, (y + 1)), new Point(x, y)));
                                        break;

                                    case 1:
                                        segments.Add(new Tuple<double, Point, Point>(contourValue, new Point(x, y), new Point(x + 1, y)));
                                        break;

                                    case 2:
                                        segments.Add(new Tuple<double, Point, Point>(contourValue, new Point(x + 1, y), new Point(x + 1, (y + 1))));
                                        break;

                                    case 3:
                                        segments.Add(new Tuple<double, Point, Point>(contourValue, new Point(x + 1, (y + 1)), new Point(x, (y + 1))));
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            sw.Stop();
            return segments;
        }

        public static double[,] CreateGridFromListOfRowMajorOrderPointIndicies(List<Tuple<uint, double>> list, int numColumns, int numRows, double nullValue)
        {
            // Starts fully null, so cells not named in the list stay null.
            double[,] grid = InitializeGridWithValue(numColumns, numRows, nullValue);

            foreach (Tuple<uint, double> item in list)
            {
                // Decoding goes through the checked GetRowMajorOrderPoint, so an index past the
                // grid throws. A repeated index keeps the value of its later entry.
                var p = GetRowMajorOrderPoint(numColumns, numRows, item.Item1);
                grid[p.X, p.Y] = item.Item2;
            }

            return grid;
        }

        public static Tuple<int, int> CountColumnsAndRowsFromRowMajorOrderPointIndicies(List<Tuple<uint, double>> list, int numColumns, int numRows)
        {
            List<int> columns = new List<int>();
            List<int> rows = new List<int>();

            foreach (Tuple<uint, double> item in list)
            {
                // Lists with Contains do a linear search per entry. Indices 0, 1 and 5 on a
                // 4-column grid decode to (0,0), (1,0) and (1,1), giving 2 columns and 2 rows.
                var p = GetRowMajorOrderPoint(numColumns, numRows, item.Item1);
                if (!columns.Contains(p.X))
                {
                    columns.Add(p.X);
                }
                if (!rows.Contains(p.Y))
                {
                    rows.Add(p.Y);
                }
            }

            return new Tuple<int, int>(columns.Count, rows.Count);
        }

        public static bool GridIs2DFromRowMajorOrderPointIndicies(List<Tuple<uint, double>> list, int numColumns, int numRows)
        {
            List<int> columns = new List<int>();
            List<int> rows = new List<int>();

            foreach (Tuple<uint, double> item in list)
            {
                var p = GetRowMajorOrderPoint(numColumns, numRows, item.Item1);
                if (!columns.Contains(p.X))
                {
                    columns.Add(p.X);
                }
                if (!rows.Contains(p.Y))
                {
                    rows.Add(p.Y);
                }

                // Returns true as soon as two distinct columns and two distinct rows have
                // appeared. The points need not be adjacent, so indices 0 and 5 on a 4-column
                // grid, which are diagonal, count as 2-D.
                if (columns.Count > 1 && rows.Count > 1)
                {
                    return true;
                }
            }

            // An empty list, a single point, or points all in one row or one column give false.
            return false;
        }

        public static double[,] MakeGridBinary(double[,] grid, double nullValue)
        {
            int numColumns = grid.GetLength(0);
            int numRows = grid.GetLength(1);

            double[,] newGrid = new double[numColumns, numRows];

            Parallel.For(0, numColumns, (x) =>
            {
                for (int i = 0; i < numRows; i++)
                {
                    // Nulls are kept. Every other value, zero included, becomes 1.0.
                    if (grid[x, i] == nullValue)
                    {
                        newGrid[x, i] = nullValue;
                    }
                    else
                    {
                        newGrid[x, i] = 1.0;
                    }
                }
            });

            return newGrid;
        }

        public static double[,] InitializeGridWithValue(int columnCount, int rowCount, double initialValue)
        {
            double[,] branchNewGrid = new double[columnCount, rowCount];

            // C# rectangular arrays store the last index fastest, so grid[0, 0..rowCount-1] are
            // the first rowCount doubles in memory. That run is written once here and then
            // block-copied into each later column.
            for (int i = 0; i < rowCount; i++)
            {
                branchNewGrid[0, i] = initialValue;
            }
            // size is the byte length of one column at 8 bytes per double, and column i starts at
            // byte i * size. A 3 x 4 grid copies 32 bytes to offsets 32 and 64.
            int size = 8 * rowCount;
            for (int i = 1; i < columnCount; i++)
            {
                Buffer.BlockCopy(branchNewGrid, 0, branchNewGrid, i * size, size);
            }

            return branchNewGrid;
        }

        public static double[,] NormalizeGrid(double[,] grid, double nullValue, DataStatistics dataStatistics)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            double[,] newGrid = new double[columnCount, rowCount];

            double standardDeviation = dataStatistics.StandardDeviation;
            double mean = dataStatistics.Mean;
            double min = mean - (3.0 * standardDeviation);
            // Values are clamped to mean plus or minus three standard deviations and scaled to 0
            // to 1. With mean 50 and standard deviation 10 the window is 20 to 80 with range 60,
            // so 35 maps to 0.25, 10 to 0, and 95 to 1.
            double max = mean + (3.0 * standardDeviation);

            double range = max - min;

            Parallel.For(0, columnCount, (x) =>
            {
                for (int i = 0; i < rowCount; i++)
                {
                    if (grid[x, i] == nullValue)
                    {
                        newGrid[x, i] = nullValue;
                    }
                    else
                    {
                        double value = grid[x, i];
                        //Make it within + or - 3 Standard Deviations
                        if (value <= min)
                        {
                            value = 0.0;
                        }
                        else if (value >= max)
                        {
                            value = 1.0;
                        }
                        else
                        {
                            // With a zero standard deviation, min and max both equal the mean.
                            // Every value then takes one of the two clamp branches, so this
                            // division never runs with a zero range.
                            value = (value - min) / range;
                        }
                        newGrid[x, i] = value;
                    }
                }
            }
                );

            return newGrid;
        }

        public static bool GridCellIsSurroundedByLikeCells(double[,] grid, int x, int y)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (i != 0 || j != 0)
                    {
                        int indexX = x + i;
                        int indexY = y + j;

                        // A neighbour outside the grid returns false, so border cells never count
                        // as surrounded.
                        if (indexX < 0 || indexX >= columnCount || indexY < 0 || indexY >= rowCount)
                        {
                            return false;
                        }
                        else
                        {
                            // Exact equality with the centre value is required.
                            if (grid[x + i, y + j] != grid[x, y])
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        public static bool GridTouchesACellWithAGreaterValue(double[,] grid, int x, int y, double nullValue)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (i != 0 || j != 0)
                    {
                        int indexX = x + i;
                        int indexY = y + j;

                        // A null neighbour is ignored even if the sentinel is numerically larger,
                        // and out-of-range neighbours are skipped.
                        if ((indexX >= 0 && indexX < columnCount)
                            && (indexY >= 0 && indexY < rowCount)
                            && (grid[indexX, indexY] > grid[x, y])
                            && (grid[indexX, indexY] != nullValue))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static bool GridTouchesANullValueCell(double[,] grid, int x, int y, double nullValue)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (i != 0 || j != 0)
                    {
                        int indexX = x + i;
                        int indexY = y + j;

                        // Only in-range neighbours are tested, so the area beyond the grid border
                        // does not count as null.
                        if ((indexX >= 0 && indexX < columnCount)
                            && (indexY >= 0 && indexY < rowCount)
                            && (grid[indexX, indexY] == nullValue)
                            )
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a sorted list of distinct grid values.
        /// </summary>
        public static List<double> GetDistinctNonNullGridValues(double[,] grid, double nullValue)
        {
            // The distinct set is copied into a list and sorted ascending.
            List<double> list = new List<double>(GetDistinctNonNullGridValuesHashSet(grid, nullValue));

            list.Sort();
            return list;
        }

        public static HashSet<double> GetDistinctNonNullGridValuesHashSet(double[,] grid, double nullValue)
        {
            HashSet<double> hs = new HashSet<double>();

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    // Null cells are skipped, so the sentinel never appears in the result.
                    if (grid[x, y] != nullValue)
                    {
                        if (!hs.Contains(grid[x, y]))
                        {
                            hs.Add(grid[x, y]);
                        }
                    }
                }
            }

            return hs;
        }

        public static HashSet<double> GetDistinctNonNullGridValuesHashSetCountLimited(double[,] grid, double nullValue, int maxCount)
        {
            HashSet<double> hs = new HashSet<double>();

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            int uniqueValueCount = 0;
            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    if (grid[x, y] != nullValue)
                    {
                        if (!hs.Contains(grid[x, y]))
                        {
                            hs.Add(grid[x, y]);
                            uniqueValueCount++;

                            // Stops scanning once maxCount distinct values are found, so a caller
                            // can check for at least maxCount distinct values without a full pass.
                            // The counter starts at 1 when it is first compared, so a maxCount of
                            // 0 or less never matches and the whole grid is scanned.
                            if (uniqueValueCount == maxCount)
                            {
                                return hs;
                            }
                        }
                    }
                }
            }

            return hs;
        }

        public static Dictionary<double, int> GetDistinctNonNullGridValuesWithCount(double[,] grid, double nullValue)
        {
            Dictionary<double, int> dictionary = new Dictionary<double, int>();

            int columns = grid.GetLength(0);
            int rows = grid.GetLength(1);

            for (int x = 0; x < columns; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    if (grid[x, y] != nullValue)
                    {
                        // Counts cells per value, so the counts add up to
                        // GetNonNullCellCountFromGrid for the same arguments.
                        if (!dictionary.ContainsKey(grid[x, y]))
                        {
                            dictionary.Add(grid[x, y], 1);
                        }
                        else
                        {
                            dictionary[grid[x, y]] += 1;
                        }
                    }
                }
            }

            return dictionary;
        }

        public static List<double> GetListOfDistinctGridValues(double[,] grid)
        {
            List<double> distinctList = new List<double>();

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    // The null sentinel is included. Values come in first-appearance order,
                    // scanning column by column. List.Contains is linear, so the cost grows with
                    // cells times distinct values.
                    if (!distinctList.Contains(grid[x, y]))
                    {
                        distinctList.Add(grid[x, y]);
                    }
                }
            }

            return distinctList;
        }

        public static List<double> GetListOfDistinctGridValuesParallel(double[,] grid)
        {
            ConcurrentDictionary<double, byte> values = new ConcurrentDictionary<double, byte>();

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            Parallel.For(0, columnCount, (x) =>
            {
                for (int i = 0; i < rowCount; i++)
                {
                    // TryAdd ignores a key already present, so each value is kept once. The nulls
                    // are included, and the order of Keys is unspecified, unlike the sequential
                    // version.
                    values.TryAdd(grid[x, i], 0);
                }
            }
            );

            return values.Keys.ToList();
        }

        public static HashSet<double> GetHashSetOfDistinctGridValues(double[,] grid)
        {
            HashSet<double> branchHashSet = new HashSet<double>();

            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    // Every value is added, the null sentinel included.
                    if (!branchHashSet.Contains(grid[x, y]))
                    {
                        branchHashSet.Add(grid[x, y]);
                    }
                }
            }

            return branchHashSet;
        }

        public static bool BitArrayIndexIsIsolated(BitArray bitArray, int columnCount, int rowCount, int index)
        {
            // The index is row-major (row * columnCount + column). The start and end offsets drop
            // neighbours past the edge: column 0 has no left neighbour, the last column no right,
            // the first row none above and the last row none below.
            int startX = ((index % columnCount) == 0) ? 0 : -1;
            int endX = ((index % columnCount) == (columnCount - 1)) ? 0 : 1;

            int startY = (index < columnCount) ? 0 : -1;
            int endY = (index >= (columnCount * (rowCount - 1))) ? 0 : 1;

            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    if (x != 0 || y != 0)
                    {
                        int currentIndex = index + (y * columnCount) + x;
                        // Returns false at the first in-range neighbour whose bit differs from the
                        // bit at index. It returns true when all neighbours match, whether that
                        // shared bit is set or clear. With columnCount 4 and rowCount 3, index 4
                        // (column 0, row 1) checks 0, 1, 5, 8 and 9.
                        if (bitArray[index] != bitArray[currentIndex])
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public static BitArray GridIndiciesToBitArray(int numColumns, int numRows, List<uint> gridIndicies)
        {
            // Has one bit per cell in row-major order. BitArray.Set throws
            // ArgumentOutOfRangeException for an index outside it, and a repeated index just sets
            // the same bit again.
            BitArray bitArray = new BitArray(numColumns * numRows);

            foreach (uint point in gridIndicies)
            {
                bitArray.Set((int)point, true);
            }

            return bitArray;
        }

        public static BitArray GridIndiciesInt32ToBitArray(int numColumns, int numRows, List<int> gridIndicies)
        {
            // Same as the unsigned overload, for int indices such as the lists from zone clumping.
            BitArray bitArray = new BitArray(numColumns * numRows);

            foreach (int point in gridIndicies)
            {
                bitArray.Set(point, true);
            }

            return bitArray;
        }

        public static Rect BitArrayBounds(BitArray bitArray, int columnCount, int rowCount)
        {
            int x1 = int.MaxValue;
            int x2 = int.MinValue;

            int y1 = int.MaxValue;
            int y2 = int.MinValue;

            int index;

            //scan grid row order and record each point's x's minimum and maximum
            for (int y = 0; y < rowCount; y++)
            {
                index = y * columnCount;

                for (int x = 0; x < columnCount; x++)
                {
                    // Tracks the smallest and largest column and row of the set bits.
                    if (bitArray[index + x])
                    {
                        x1 = ((x < x1) ? x : x1);
                        x2 = ((x > x2) ? x : x2);

                        y1 = ((y < y1) ? y : y1);
                        y2 = ((y > y2) ? y : y2);
                    }
                }
            }

            // Width and height are max minus min, so a single set bit gives a zero-size Rect and
            // the covered span is width + 1 cells. Bits at (2, 1) and (5, 3) give Rect(2, 1, 3,
            // 2).
            return new Rect(x1, y1, x2 - x1, y2 - y1);
        }

        public static BitArray GetSelectedBitArrayUsingFlood(RasterStore rasterStore, Point utmCoords, double tolerance, bool contiguous)
        {
            double[,] grid = rasterStore.GetGrid();
            // RasterMorphs.GetGridLocation converts the map coordinate to a grid cell using the
            // store's envelope.
            Int32Point gridCoords = RasterMorphs.GetGridLocation(rasterStore.Envelope, grid, utmCoords);

            return GetSelectedBitArrayUsingFlood(grid, gridCoords, tolerance, contiguous);
        }

        public static BitArray GetSelectedBitArrayUsingFlood(double[,] grid, Int32Point gridCoords, double tolerance, bool contiguous)
        {
            Console.WriteLine("");
            Console.WriteLine("GetSelectedBitArrayUsingFlood");
            Console.WriteLine("=============================");

            // The selection range is value plus or minus tolerance, inclusive: a seed of 12 with
            // tolerance 2 selects 10 to 14.
            double value = grid[gridCoords.X, gridCoords.Y];
            double valueMin = value - tolerance;
            double valueMax = value + tolerance;

            if (contiguous)
            {
                // The pseudo-contiguity mask is bounded by a rectangle around the seed. It can
                // therefore contain in-range cells that do not connect to the seed, and the
                // clumping step below narrows the result.
                BitArray candidateMask = CreateSingleZoneLimitedByPseudoContiguityWithPoint(grid, valueMin, valueMax, gridCoords.X, gridCoords.Y);

                int columnCount = grid.GetLength(0);
                int rowCount = grid.GetLength(1);

                Dictionary<int, List<int>> indicies_dictionary;
                Stopwatch sw = Stopwatch.StartNew();
                // FindOriginalZonesByScanMethod receives the mask and its bounding rectangle. The
                // returned array is read at the seed's row-major index, and that entry is the key
                // into indicies_dictionary.
                int[] resultArray = ZoneClumperUsingBitArrayAndArrays.FindOriginalZonesByScanMethod(columnCount, rowCount, candidateMask, GridHelpers.BitArrayBounds(candidateMask, columnCount, rowCount), out indicies_dictionary);
                sw.Stop();
                Console.WriteLine("Using Arrays: " + sw.Elapsed.TotalSeconds);

                sw.Restart();

                int containerIndex = resultArray[(columnCount * gridCoords.Y) + gridCoords.X];
                // The seed's entry selects one index list, which is rebuilt as the returned mask.
                candidateMask = GridIndiciesInt32ToBitArray(columnCount, rowCount, indicies_dictionary[containerIndex]);

                return candidateMask;
            }

            // Without contiguity, every in-range cell anywhere in the grid is selected.
            return CreateSingleZone(grid, value - tolerance, value + tolerance);
        }

        public static BitArray GetNonNullBitmaskFromGrid(double[,] grid, double nullValue)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            BitArray bitMask = new BitArray(columnCount * rowCount);
            int currentIndex = 0;

            for (int y = 0; y < rowCount; y++)
            {
                currentIndex = y * columnCount;
                for (int x = 0; x < columnCount; x++)
                {
                    // Bits are laid out row-major and set where the cell differs from nullValue.
                    bitMask[currentIndex + x] = (grid[x, y] != nullValue);
                }
            }

            return bitMask;
        }

        public static double[,] CreateSingleZone(double[,] grid, double zoneMin, double zoneMax, double zoneValue, double nullValue)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            double[,] newGrid = new double[columnCount, rowCount];

            int currentColumnCount = 0;

            int lastProgress = -1;
            Parallel.For(0, columnCount, (x) =>
                {
                    for (int i = 0; i < rowCount; i++)
                    {
                        // The range is inclusive. Null cells get no special case, so a sentinel
                        // inside the range becomes zoneValue. Every cell is written, so newGrid
                        // needs no prefill.
                        newGrid[x, i] = (grid[x, i] >= zoneMin && grid[x, i] <= zoneMax) ? zoneValue : nullValue;
                    }

                    currentColumnCount++;
                    // Progress is reported the same way as in SmoothGrid.
                    double progress = Math.Round(100.00 * ((double)currentColumnCount / (double)columnCount), 0, MidpointRounding.AwayFromZero);
                    if (progress % 5 == 0 && progress > lastProgress)
                    {
                        lastProgress = (int)progress;
                        ProgressChangedEvent(null, new ProgressChangedEventArgs(lastProgress, "CreateSingleZone Progress"));
                    }
                }
            );

            return newGrid;
        }

        public static BitArray CreateSingleZone(double[,] grid, double zoneMin, double zoneMax)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            BitArray bitArray = new BitArray(columnCount * rowCount);

            for (int y = 0; y < rowCount; y++)
            {
                int count = (y * columnCount);
                for (int x = 0; x < columnCount; x++)
                {
                    // Sets the bit at row * columnCount + column when the value is inside the
                    // inclusive range.
                    bitArray.Set(count + x, (grid[x, y] >= zoneMin && grid[x, y] <= zoneMax));
                }
            }

            return bitArray;
        }

        public static BitArray CreateSingleZoneLimitedByPseudoContiguityWithPoint(double[,] grid, double zoneMin, double zoneMax, int pointX, int pointY)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            // upY and downY bound the row band. They default to the first and last rows and move
            // to the first fully out-of-range row found above or below the seed.
            int upY = 0;
            int downY = rowCount - 1;

            BitArray bitArray = new BitArray(columnCount * rowCount);
            bool foundOneInAnyTopRow = false;

            //Starting from pointY and going down, go along each column and the block of one's block is found up to where one entire row has no one's.
            for (int y = pointY; y < rowCount; y++)
            {
                // Whole rows are written into bitArray as they are scanned. Rows outside the band
                // stay clear, and the stopping row contributes only false bits.
                int count = (y * columnCount);
                foundOneInAnyTopRow = false;

                for (int x = 0; x < columnCount; x++)
                {
                    bool value = (grid[x, y] >= zoneMin && grid[x, y] <= zoneMax);
                    bitArray.Set(count + x, value);

                    if (!foundOneInAnyTopRow)
                    {
                        if (value)
                        {
                            foundOneInAnyTopRow = true;
                        }
                    }
                }
                // The first row scanned is the seed's own. When called from
                // GetSelectedBitArrayUsingFlood with a non-negative tolerance, the seed is in
                // range, so the scan does not stop there.
                if (!foundOneInAnyTopRow)
                {
                    downY = y;
                    break;
                }
            }

            //Starting from pointY - 1 and going up, go along each column and the block of one's block is found up to where one entire row has no one's.

            foundOneInAnyTopRow = false;
            // The upward scan starts one row above the seed, so the seed row is not scanned twice.
            // upY stays 0 when pointY is 0 or no empty row lies above.
            if (pointY > 0)
            {
                for (int y = pointY - 1; y >= 0; y--)
                {
                    int count = (y * columnCount);
                    foundOneInAnyTopRow = false;
                    for (int x = 0; x < columnCount; x++)
                    {
                        bool value = (grid[x, y] >= zoneMin && grid[x, y] <= zoneMax);
                        bitArray.Set(count + x, value);

                        if (!foundOneInAnyTopRow)
                        {
                            if (value)
                            {
                                foundOneInAnyTopRow = true;
                            }
                        }
                    }
                    if (!foundOneInAnyTopRow)
                    {
                        upY = y;
                        break;
                    }
                }
            }

            //Now starting from pointX, go along each row and mask of the rest of the row block. Start from the found upY and downY from the previous step.

            BitArray doublePassBitArray = new BitArray(columnCount * rowCount);
            bool foundOneInRow = false;

            // The second mask scans columns outward from the seed and reads only rows upY to
            // downY. It stops at the first column with no in-range cell in that band, so columns
            // beyond the stop stay clear.
            for (int x = pointX; x < columnCount; x++)
            {
                foundOneInRow = false;
                for (int y = upY; y <= downY; y++)
                {
                    bool value = (grid[x, y] >= zoneMin && grid[x, y] <= zoneMax);
                    doublePassBitArray.Set((y * columnCount) + x, value);

                    if (!foundOneInRow)
                    {
                        if (value)
                        {
                            foundOneInRow = true;
                        }
                    }
                }
                if (!foundOneInRow)
                {
                    break;
                }
            }

            foundOneInRow = false;
            if (pointX > 0)
            {
                // Leftward scan starting one column left of the seed, using the same band and
                // stopping rule.
                for (int x = pointX - 1; x >= 0; x--)
                {
                    foundOneInRow = false;
                    for (int y = upY; y <= downY; y++)
                    {
                        bool value = (grid[x, y] >= zoneMin && grid[x, y] <= zoneMax);
                        doublePassBitArray.Set((y * columnCount) + x, value);

                        if (!foundOneInRow)
                        {
                            if (value)
                            {
                                foundOneInRow = true;
                            }
                        }
                    }
                    if (!foundOneInRow)
                    {
                        break;
                    }
                }
            }

            //finally overlap the column based mask with the row based maks creating a cross.

            BitArray copyBitArray = bitArray.And(doublePassBitArray);
            // BitArray.And changes bitArray in place and returns it, so copyBitArray is that same
            // instance. A bit survives only if its cell is in range, inside the row band and
            // inside the column band. Two blobs that share the band without touching can both
            // survive, and the flood caller then keeps only the seed's zone.
            return copyBitArray;
        }

        public static double[,] RoundGridValues(double[,] grid, int decimalPlaces, double nullValue)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            Parallel.For(0, columnCount, (x) =>
                {
                    for (int i = 0; i < rowCount; i++)
                    {
                        if (grid[x, i] != nullValue)
                        {
                            // Changes the input in place and returns the same array. Midpoints
                            // round away from zero, so 2.5 becomes 3 and -2.5 becomes -3 at 0
                            // places.
                            grid[x, i] = Math.Round(grid[x, i], decimalPlaces, MidpointRounding.AwayFromZero);
                        }
                    }
                });

            return grid;
        }

        public static double[,] GetGridSubset(RasterStore rasterStore, Rect subsetEnvelope)
        {
            // Delegates using the store's grid and envelope.
            return GetGridSubset(rasterStore.GetGrid(), rasterStore.Envelope, subsetEnvelope);
        }

        public static double[,] GetGridSubset(double[,] grid, Rect envelope, Rect subsetEnvelope)
        {
            //Assume that the envelopes are euqal in size.
            double squareSideLength = envelope.Width / grid.GetLength(0);
            // These are the gaps between the outer envelope and the subset on each side, in map
            // units, later turned into whole cells by rounding. The Y gaps are also divided by the
            // width-based side, so cells are treated as square.
            double sideLeft = subsetEnvelope.X - envelope.X;
            double sideRight = (envelope.X + envelope.Width) - (subsetEnvelope.X + subsetEnvelope.Width);
            double sideTop = subsetEnvelope.Y - envelope.Y;
            double sideBottom = (envelope.Y + envelope.Height) - (subsetEnvelope.Y + subsetEnvelope.Height);

            // For an envelope at X 0, width 100, with 50 columns, the side is 2. A subset at X 10
            // with width 60 has a left gap of 10, or 5 cells, and a right gap of 30, or 15 cells,
            // leaving 30 columns.
            int numXCells = (int)Math.Round(sideLeft / squareSideLength, 0, MidpointRounding.AwayFromZero);
            int numXCellsRight = (int)Math.Round(sideRight / squareSideLength, 0, MidpointRounding.AwayFromZero);
            int numYCells = (int)Math.Round(sideTop / squareSideLength, 0, MidpointRounding.AwayFromZero);
            int numYCellsBottom = (int)Math.Round(sideBottom / squareSideLength, 0, MidpointRounding.AwayFromZero);

            //Create the new grid.
            int subsetNumColumns = grid.GetLength(0) - numXCells - numXCellsRight;
            int subsetNumRows = grid.GetLength(1) - numYCellsBottom - numYCells;
            double[,] newSubsetGrid = new double[subsetNumColumns, subsetNumRows];

            for (int i = 0; i < subsetNumColumns; i++)
            {
                for (int j = 0; j < subsetNumRows; j++)
                {
                    // Columns are offset by the cells trimmed at the smaller-X edge. Rows are
                    // offset by numYCellsBottom, the gap at the larger-Y edge, while the smaller-Y
                    // gap only reduces the row count.
                    newSubsetGrid[i, j] = grid[i + numXCells, j + numYCellsBottom];
                }
            }

            return newSubsetGrid;
        }

        public static int GetNonNullCellCountFromGrid(double[,] grid, double nullValue)
        {
            int numPoints = 0;

            int numColumns = grid.GetLength(0);
            int numRows = grid.GetLength(1);

            for (int i = 0; i < numColumns; i++)
            {
                for (int j = 0; j < numRows; j++)
                {
                    // Exact comparison with nullValue; the float overload below works the same
                    // way.
                    if ((grid[i, j] != nullValue))
                    {
                        numPoints++;
                    }
                }
            }

            return numPoints;
        }

        public static int GetNonNullCellCountFromGrid(float[,] grid, float nullValue)
        {
            int numPoints = 0;

            int numColumns = grid.GetLength(0);
            int numRows = grid.GetLength(1);

            for (int i = 0; i < numColumns; i++)
            {
                for (int j = 0; j < numRows; j++)
                {
                    if ((grid[i, j] != nullValue))
                    {
                        numPoints++;
                    }
                }
            }

            return numPoints;
        }

        public static DataStatistics GetStatisticsFromGrid(double[,] grid, double nullValue)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            // The list is presized to the non-null count, at the cost of one extra pass, so it
            // does not regrow while filling.
            List<double> values = new List<double>(GetNonNullCellCountFromGrid(grid, nullValue));

            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    if (grid[x, y] != nullValue)
                    {
                        values.Add(grid[x, y]);
                    }
                }
            }

            return StatsHelpers.GetStatisticsFromList(values);
        }

        public static DataStatistics GetStatisticsFromGrid(float[,] grid, float nullValue)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            List<double> values = new List<double>(GetNonNullCellCountFromGrid(grid, nullValue));

            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    if (grid[x, y] != nullValue)
                    {
                        // Float values widen to double before statistics are computed.
                        values.Add(grid[x, y]);
                    }
                }
            }

            return StatsHelpers.GetStatisticsFromList(values);
        }

        public static double ProportionOfGridGreaterThanByArea(double[,] gridHigher, double[,] gridLower, double nullValue)
        {
            // Both grids must have identical dimensions; otherwise a bare Exception is thrown.
            if (gridHigher.GetLength(0) == gridLower.GetLength(0) && gridHigher.GetLength(1) == gridLower.GetLength(1))
            {
                int countGreater = 0;
                int countLess = 0;
                int countEqual = 0;

                int columns = gridHigher.GetLength(0);
                int rows = gridHigher.GetLength(1);

                for (int x = 0; x < columns; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        // Cells that are null in either grid are left out of all three counts.
                        if (gridHigher[x, y] != nullValue && gridLower[x, y] != nullValue)
                        {
                            if (gridHigher[x, y] > gridLower[x, y])
                            {
                                countGreater++;
                            }
                            else if (gridHigher[x, y] < gridLower[x, y])
                            {
                                countLess++;
                            }
                            else
                            {
                                countEqual++;
                            }
                        }
                    }
                }

                // The proportion is over cells where both grids hold values: 3 greater, 1 less and
                // 1 equal gives 0.6. With no shared cells this is 0.0 / 0, which is NaN.
                return (double)countGreater / (countGreater + countLess + countEqual);
            }
            else
            {
                throw new Exception();
            }
        }

        public static double UnitVolumeOfGridGreaterThan(double[,] grid1, double[,] grid2, double nullValue)
        {
            if (grid1.GetLength(0) == grid2.GetLength(0) && grid1.GetLength(1) == grid2.GetLength(1))
            {
                double totalUnitVolume = 0;

                int columns = grid1.GetLength(0);
                int rows = grid1.GetLength(1);

                for (int x = 0; x < columns; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        if (grid1[x, y] != nullValue && grid2[x, y] != nullValue)
                        {
                            if (grid1[x, y] > grid2[x, y])
                            {
                                // Sums only the positive differences: 5 against 3 adds 2, and 3
                                // against 5 adds nothing. The result is in grid-value units summed
                                // per cell, with no cell-area factor.
                                totalUnitVolume += grid1[x, y] - grid2[x, y];
                            }
                        }
                    }
                }

                return totalUnitVolume;
            }
            else
            {
                throw new Exception();
            }
        }

        public static double UnitVolumeOfGridLessThan(double[,] grid1, double[,] grid2, double nullValue)
        {
            if (grid1.GetLength(0) == grid2.GetLength(0) && grid1.GetLength(1) == grid2.GetLength(1))
            {
                double totalUnitVolume = 0;

                int columns = grid1.GetLength(0);
                int rows = grid1.GetLength(1);

                for (int x = 0; x < columns; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        if (grid1[x, y] != nullValue && grid2[x, y] != nullValue)
                        {
                            if (grid2[x, y] > grid1[x, y])
                            {
                                // Mirror of UnitVolumeOfGridGreaterThan: sums the amounts by which
                                // grid2 exceeds grid1.
                                totalUnitVolume += grid2[x, y] - grid1[x, y];
                            }
                        }
                    }
                }

                return totalUnitVolume;
            }
            else
            {
                throw new Exception();
            }
        }

        public static int UnitAreaOfGridGreaterThan(double[,] grid1, double[,] grid2, double nullValue)
        {
            if (grid1.GetLength(0) == grid2.GetLength(0) && grid1.GetLength(1) == grid2.GetLength(1))
            {
                int badSpots = 0;

                int columns = grid1.GetLength(0);
                int rows = grid1.GetLength(1);

                for (int x = 0; x < columns; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        if (grid1[x, y] != nullValue && grid2[x, y] != nullValue)
                        {
                            if (grid1[x, y] > grid2[x, y])
                            {
                                // Counts cells, non-null in both grids, where grid1 is strictly
                                // greater.
                                badSpots++;
                            }
                        }
                    }
                }

                return badSpots;
            }
            else
            {
                throw new Exception();
            }
        }

        public static int UnitAreaOfGridLessThan(double[,] grid1, double[,] grid2, double nullValue)
        {
            if (grid1.GetLength(0) == grid2.GetLength(0) && grid1.GetLength(1) == grid2.GetLength(1))
            {
                int count = 0;

                int columns = grid1.GetLength(0);
                int rows = grid1.GetLength(1);

                for (int x = 0; x < columns; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        if (grid1[x, y] != nullValue && grid2[x, y] != nullValue)
                        {
                            // Counts cells, non-null in both grids, where grid2 is strictly
                            // greater.
                            if (grid2[x, y] > grid1[x, y])
                            {
                                count++;
                            }
                        }
                    }
                }

                return count;
            }
            else
            {
                throw new Exception();
            }
        }

        public static double[,] AddValueToGrid(double[,] grid, double nullValue, double constant)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            // Builds a new grid and leaves the input untouched, carrying nulls over. A result
            // equal to nullValue afterwards reads as null, for example -5 + 5 with nullValue 0.
            double[,] gridNew = GridHelpers.InitializeGridWithValue(columnCount, rowCount, nullValue);

            Parallel.For(0, columnCount, (x) =>
            {
                for (int i = 0; i < rowCount; i++)
                {
                    if (grid[x, i] != nullValue)
                    {
                        gridNew[x, i] = grid[x, i] + constant;
                    }
                }
            });

            return gridNew;
        }

        public static double[,] MultiplyGridByValue(double[,] grid, double nullValue, double constant)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            // Same pattern for multiplication. With nullValue 0, multiplying by 0 turns every
            // value into an apparent null.
            double[,] gridNew = GridHelpers.InitializeGridWithValue(columnCount, rowCount, nullValue);

            Parallel.For(0, columnCount, (x) =>
            {
                for (int i = 0; i < rowCount; i++)
                {
                    if (grid[x, i] != nullValue)
                    {
                        gridNew[x, i] = grid[x, i] * constant;
                    }
                }
            });

            return gridNew;
        }

        public static double[,] ReplaceValue(double[,] grid, double oldValue, double newValue)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            Parallel.For(0, columnCount, (x) =>
            {
                for (int i = 0; i < rowCount; i++)
                {
                    // Changes the input in place and returns the same instance, using exact
                    // equality.
                    if (grid[x, i] == oldValue)
                    {
                        grid[x, i] = newValue;
                    }
                }
            });

            return grid;
        }

        public static double[,] ReplaceValues(double[,] grid, Dictionary<double, double> newValues)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            Parallel.For(0, columnCount, (x) =>
            {
                for (int i = 0; i < rowCount; i++)
                {
                    foreach (KeyValuePair<double, double> keyValue in newValues)
                    {
                        if (grid[x, i] == keyValue.Key)
                        {
                            grid[x, i] = keyValue.Value;
                            // The break caps each cell at one replacement, so mappings do not
                            // chain. With 1 to 2 and 2 to 3, a cell holding 1 ends at 2 whatever
                            // the dictionary order.
                            break;
                        }
                    }
                }
            });

            return grid;
        }

        public static double[,] GetPaddedGrid(double[,] oldGrid, Rect oldEnvelope, Rect newEnvelope, double nullValue)
        {
            int columnCount = oldGrid.GetLength(0);
            int rowCount = oldGrid.GetLength(1);

            double squareSide = oldEnvelope.Width / columnCount;
            double squareSideY = oldEnvelope.Height / rowCount;

            // The new grid's size is the new envelope divided by the old cell size, truncated. An
            // old grid 100 wide with 50 columns has cell size 2, so a new width of 121 gives 60
            // columns.
            int combineXCount = (int)(newEnvelope.Width / squareSide);
            int combineYCount = (int)(newEnvelope.Height / squareSideY);

            double[,] BranchGrid = GridHelpers.InitializeGridWithValue(combineXCount, combineYCount, nullValue);

            for (int i = 0; i < columnCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    if (oldGrid[i, j] != nullValue)
                    {
                        // Each non-null cell goes to its map location and then to a cell of the
                        // new grid. Cells landing on the same new cell overwrite one another, and
                        // the last in scan order wins.
                        Point rasterLocation = RasterMorphs.GetRasterLocation(oldGrid, oldEnvelope, i, j);
                        Int32Point point = RasterMorphs.GetGridLocation(newEnvelope, BranchGrid, rasterLocation);
                        BranchGrid[point.X, point.Y] = oldGrid[i, j];
                    }
                }
            }

            return BranchGrid;
        }

        public static double[,] CloneGrid(double[,] grid)
        {
            double[,] branchGrid = new double[grid.GetLength(0), grid.GetLength(1)];
            // Array.Copy treats a multidimensional array as one flat run, so grid.Length copies
            // every cell.
            Array.Copy(grid, branchGrid, grid.Length);
            return branchGrid;
        }

        public static List<int> GridToBucketList(double[,] grid, double nullValue, int totalBuckets)
        {
            DataStatistics dataStatistics = GetStatisticsFromGrid(grid, nullValue);

            // The bucket range is taken from the grid's own minimum and maximum.
            List<int> buckets = GridToBucketList(grid, dataStatistics.Minimum, dataStatistics.Maximum, nullValue, totalBuckets);

            return buckets;
        }

        public static List<int> GridToBucketList(double[,] grid, double min, double max, double nullValue, int totalBuckets)
        {
            int[] buckets = GridToBucketArray(grid, min, max, nullValue, totalBuckets);
            return new List<int>(buckets);
        }

        public static int[] GridToBucketArray(double[,] grid, double min, double max, double nullValue, int totalBuckets)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            int[] buckets = new int[totalBuckets];
            // jump is the bucket width. With min 0, max 10 and 5 buckets, jump is 2 and the value
            // 3 goes to bucket 1.
            double jump = (max - min) / totalBuckets;

            for (int i = 0; i < columnCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    // CompareTo also treats a NaN nullValue as null.
                    if (grid[i, j].CompareTo(nullValue) != 0)
                    {
                        int toUse = 0;
                        if (jump > 0)
                        {
                            toUse = (int)((grid[i, j] - min) / jump);
                            // A value equal to max computes exactly totalBuckets, so it is moved
                            // into the last bucket: 10 becomes 5, then 4.
                            if (toUse == totalBuckets)
                            {
                                toUse--;
                            }
                        }
                        // With jump 0, for example when min equals max, every non-null value goes
                        // to bucket 0.
                        buckets[toUse]++;
                    }
                }
            }

            return buckets;
        }

        public static void PrintGridToConsole(double[,] grid, string name)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("----------------- " + name);

            for (int y = 0; y < rowCount; y++)
            {
                bool canPrint = false;
                for (int x = 0; x < columnCount; x++)
                {
                    sb.Append(grid[x, y] + " ");
                    // canPrint is false only when there are no columns, so each row of a non-empty
                    // grid prints one line. Values are separated by a space, with a trailing one.
                    canPrint = true;
                }
                if (canPrint)
                {
                    sb.AppendLine();
                }
            }

            sb.AppendLine("-----------------");

            Console.WriteLine(sb.ToString());
        }

        public static void PrintGridToConsoleWithoutNulls(double[,] grid, double nullValue, string name)
        {
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("----------------- " + name);

            for (int y = 0; y < rowCount; y++)
            {
                bool canPrint = false;
                for (int x = 0; x < columnCount; x++)
                {
                    // Nulls are skipped, so column positions are not preserved and an all-null row
                    // prints no line.
                    if (grid[x, y] != nullValue)
                    {
                        sb.Append(grid[x, y] + " ");
                        canPrint = true;
                    }
                }
                if (canPrint)
                {
                    sb.AppendLine();
                }
            }

            sb.AppendLine("-----------------");

            Console.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Given a grid, it converts into a string sutibale for serializing.
        /// </summary>
        public static string SerializeGridToString(double[,] grid, string columSeparator, string rowSeparator, double nullValue)
        {
            //First convert the grid into a containerized string suitable for serialization.
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            StringBuilder sb = new StringBuilder();
            //For each row
            for (int j = 0; j < rowCount; j++)
            {
                StringBuilder sbTemp = new StringBuilder();
                //Loop through each column and append it.
                for (int i = 0; i < columnCount; i++)
                {
                    if (grid[i, j] != nullValue)
                    {
                        sbTemp.Append(grid[i, j].ToString());
                    }
                    if (i < (columnCount - 1))
                    {
                        sbTemp.Append(columSeparator);
                    }
                }
                sb.Append(sbTemp.ToString());

                // Separators go only between rows, never after the last one.
                if (j < (rowCount - 1))
                {
                    sb.Append(rowSeparator);
                }
            }

            return sb.ToString();
        }

        public static double[,] DeserializeGridFromString(string gridString, string columSeparator, string rowSeparator, double nullValue)
        {
            double[,] newGrid = null;

            // An empty string returns null rather than a grid.
            if (gridString.Length > 0)
            {
                int firstRowEnd = gridString.IndexOf(rowSeparator);
                string firstRow = firstRowEnd > -1 ? gridString.Substring(0, firstRowEnd) : gridString;
                // The column count comes from the first row's fields and the row count from
                // splitting the whole string. "1,,3;4,5,6" with "," and ";" gives 3 columns and 2
                // rows.
                int numColumn = firstRow.Split(new string[] { columSeparator }, StringSplitOptions.None).Length;
                int numRow = gridString.Split(new string[] { rowSeparator }, StringSplitOptions.None).Length;

                //Update the grid to the serialized versions dimensions.
                newGrid = new double[numColumn, numRow];

                int index = 0;
                string tempRowString = String.Empty;
                for (int i = 0; i < numRow; i++)
                {
                    // index marks the start of the current row. The last row has no trailing
                    // separator, so it takes the rest of the string.
                    int tempIndex = gridString.IndexOf(rowSeparator, index);

                    if (tempIndex > -1)
                    {
                        tempRowString = gridString.Substring(index, (tempIndex - index));
                    }
                    else
                    {
                        tempRowString = gridString.Substring(index);
                    }

                    // Moves past the extracted row and its separator to the start of the next row.
                    index = index + tempRowString.Length + rowSeparator.Length;

                    string[] strArray = tempRowString.Split(new string[] { columSeparator }, StringSplitOptions.None);

                    for (int j = 0; j < numColumn; j++)
                    {
                        newGrid[j, i] = strArray[j].Equals(String.Empty) ? nullValue : Convert.ToDouble(strArray[j]);
                    }
                }
            }
            return newGrid;
        }

        public static double[,] InitializeGridBasedOnBoundary(List<Point> boundary, out Rect envelope, double nullValue, double cellSize)
        {
            // Fewer than 3 points throws before any grid is built.
            if (boundary.Count < 3)
            {
                throw new Exception("Boundary must have at least 3 points to create a SerializableGridLayer");
            }

            double minX = (from b in boundary select b.X).Min();
            double maxX = (from b in boundary select b.X).Max();
            double minY = (from b in boundary select b.Y).Min();
            double maxY = (from b in boundary select b.Y).Max();

            // The envelope starts as the boundary's bounding box, then is snapped to the cell
            // size.
            envelope = new Rect(minX, minY, maxX - minX, maxY - minY);
            return InitializeGridBasedonEnvelope(ref envelope, nullValue, cellSize);
        }

        public static double[,] InitializeGridBasedonEnvelope(ref Rect envelope, double nullValue, double cellSize)
        {
            // Minima are snapped down and maxima up to multiples of cellSize. With cellSize 10 and
            // X 13 plus width 25, the span becomes 10 to 40, giving 3 columns.
            double xMin = Math.Floor(envelope.X / cellSize) * cellSize;
            double yMin = Math.Floor(envelope.Y / cellSize) * cellSize;

            double xMax = Math.Ceiling((envelope.X + envelope.Width) / cellSize) * cellSize;
            double yMax = Math.Ceiling((envelope.Y + envelope.Height) / cellSize) * cellSize;

            int columnCount = (int)((xMax - xMin) / cellSize);
            int rowCount = (int)((yMax - yMin) / cellSize);

            double[,] grid = GridHelpers.InitializeGridWithValue(columnCount, rowCount, nullValue);

            // The caller's envelope is replaced by the snapped one, so it matches the grid's cell
            // counts times cellSize.
            envelope = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);

            return grid;
        }
    }
}
