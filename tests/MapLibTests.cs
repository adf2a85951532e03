/*
 * Checks MapLib's grid helpers, raster value storage, zone clumping and point stores on tiny
 * hand-made inputs, asserting exact results. Grids pass through Grid, so tables written row by row
 * become [column, row] arrays. Every asserted cell index, mask order and flat member index follows
 * that layout, where a flat index is row * width + column.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonLib.HelperCode;
using MapLib;
using Xunit;

namespace Tests
{
    // Most of MapLib carries System.Windows.Point/Rect (RasterStore, vectorizers, bitmaps); only its double[,]/BitArray paths run here.
    public class MapLibTests
    {
        /// <summary>
        /// No-data marker handed to each GridHelpers call; the asserts expect cells holding it to
        /// be skipped by averaging, statistics and the mask alike.
        /// </summary>
        private const double Null = -9999;

        // Grids are [column, row].
        private static double[,] Grid(params double[][] rows)
        {
            // Width comes from the first row, so each row must be at least that long: a shorter
            // one throws in the copy below and a longer one is cut. Rows {3, 255, 7} and {255, 12,
            // 200} give a 3 by 2 array with grid[2, 1] = 200.
            double[,] grid = new double[rows[0].Length, rows.Length];
            for (int row = 0; row < rows.Length; row++)
            {
                for (int column = 0; column < rows[0].Length; column++)
                {
                    grid[column, row] = rows[row][column];
                }
            }
            return grid;
        }

        // A U of 1s (8 cells, joined only through the bottom row) round a block of 2s (4 cells).
        private static readonly double[,] UShape = Grid(
            new double[] { 1, 1, 2, 2 },
            new double[] { 1, 2, 2, 1 },
            new double[] { 1, 1, 1, 1 });

        [Fact]
        public void RasterValues_SetGridThenGetGridAndCellValues()
        {
            double[,] grid = Grid(
                new double[] { 3, 255, 7 },
                new double[] { 255, 12, 200 });
            RasterValues<byte> values = new RasterValues<byte>(RasterDataTypes.Byte, 255);

            values.SetGrid(grid);

            Assert.Equal(grid, values.GetGrid());
            Assert.Equal(12, values.GetGridCellValue(1, 1));
            Assert.Equal(200, values.GetGridCellValue(2, 1));
            Assert.Equal(255, values.GetGridCellValue(0, 1));
        }

        [Fact]
        public void GridHelpers_SmoothGridAveragesTheNonNullNeighboursAndKeepsNulls()
        {
            double[,] grid = Grid(
                new double[] { 1, 2, 3 },
                new double[] { 4, Null, 6 },
                new double[] { 7, 8, 9 });

            // The expected values show each cell averaging the non-null cells of the 3 by 3 block
            // around it, itself included and cut at the grid edge. The top-left corner sees 1, 2
            // and 4 (the centre is null) for 7 / 3, and the top-middle sees 1, 2, 3, 4 and 6 for
            // 3.2.
            double[,] smoothed = GridHelpers.SmoothGrid(grid, Null, 3);

            Assert.Equal(Null, smoothed[1, 1]);
            Assert.Equal((1 + 2 + 4) / 3.0, smoothed[0, 0], 9);
            Assert.Equal((1 + 2 + 3 + 4 + 6) / 5.0, smoothed[1, 0], 9);
            Assert.Equal((6 + 8 + 9) / 3.0, smoothed[2, 2], 9);
        }

        [Fact]
        public void GridHelpers_StatisticsAndNullMaskLeaveNullCellsOut()
        {
            double[,] grid = Grid(
                new double[] { 5, Null, -2 },
                new double[] { Null, 11, 4 });

            // The four non-null values 5, -2, 11 and 4 give count 4, minimum -2, maximum 11 and
            // mean 18 / 4 = 4.5.
            DataStatistics stats = GridHelpers.GetStatisticsFromGrid(grid, Null);
            BitArray mask = GridHelpers.GetNonNullBitmaskFromGrid(grid, Null);

            Assert.Equal(4, stats.Count);
            Assert.Equal(-2, stats.Minimum);
            Assert.Equal(11, stats.Maximum);
            Assert.Equal(4.5, stats.Mean, 9);
            Assert.Equal(4, GridHelpers.GetNonNullCellCountFromGrid(grid, Null));
            // The mask runs row by row: 5, null, -2 from the first row, then null, 11, 4 from the
            // second.
            Assert.Equal(new[] { true, false, true, false, true, true }, mask.Cast<bool>().ToArray());
        }

        [Fact]
        public void ZoneClumper_FindsOneClumpPerConnectedZone()
        {
            Dictionary<uint, List<uint>> clumpMembers;

            uint[,] ids = ZoneClumper.FindOriginalZonesByScanMethod(UShape, out clumpMembers);

            Assert.Equal(new[] { 4, 8 }, clumpMembers.Values.Select(m => m.Count).OrderBy(c => c).ToArray());
            Assert.Equal(ids[0, 0], ids[3, 1]);
            Assert.Equal(ids[2, 0], ids[1, 1]);
            Assert.NotEqual(ids[0, 0], ids[2, 0]);
            // Flat indices are row * 4 + column, so the 1s of the top row give 0 and 1, the side
            // cells of the middle row give 4 and 7, and the whole bottom row gives 8 to 11.
            Assert.Equal(new uint[] { 0, 1, 4, 7, 8, 9, 10, 11 }, clumpMembers[ids[0, 0]].OrderBy(i => i));
        }

        [Fact]
        public void ZoneClump_SurroundingClumpsIncludeCellsOnTheGridBorder()
        {
            double[,] grid = Grid(
                new double[] { 1, 1, 1 },
                new double[] { 1, 2, 1 },
                new double[] { 1, 1, 1 });
            uint[,] ids;
            Dictionary<uint, List<ClumpSegment>> clumpMembers = ZoneClump.FindZonesByScanMethod(grid, out ids);

            // The weight expected for the ring is 4 side neighbours of the centre at 1.0 each plus
            // 4 corner neighbours at 0.5 each, 6.0 in all, although every one of those cells lies
            // on the grid border.
            Dictionary<uint, double> surrounding = ZoneClump.GetSurroundingClumps(clumpMembers, ids[1, 1], ids, new HashSet<uint>());

            Assert.Equal(2, clumpMembers.Count);
            Assert.Equal(new[] { ids[0, 0] }, surrounding.Keys.ToArray());
            Assert.Equal(4 * 1.0 + 4 * 0.5, surrounding[ids[0, 0]]);
        }

        [Fact]
        public void PointsStores_TwoDTreeSeesPointsAddedAfterItWasRead()
        {
            PointsStore points = new PointsStore();
            points.AddPointXYZPoint(new XYZPoint<double>(0, 0, 1));
            // The tree is read once before the second point is added; the later search through the
            // same property must see the new point, while the point at 0, 0 stays outside the
            // search at 10, 10.
            Assert.Empty(points.PointsTwoDTree.RadialSearch(10, 10, 1));
            points.AddPointXYZPoint(new XYZPoint<double>(10, 10, 5));
            Assert.Equal(new[] { 5.0 }, points.PointsTwoDTree.RadialSearch(10, 10, 1));

            MultiPointsStore multiPoints = new MultiPointsStore();
            multiPoints.AddPointMultiXYZPoint(new MultiXYZPoint<double>(0, 0, 1));
            Assert.Empty(multiPoints.PointsTwoDTree.RadialSearch(10, 10, 1));
            multiPoints.AddPointMultiXYZPoint(new MultiXYZPoint<double>(10, 10, 5));
            Assert.Equal(5.0, Assert.Single(multiPoints.PointsTwoDTree.RadialSearch(10, 10, 1)).Z[0]);
        }
    }
}
