/*
 * Static raster helpers working on RasterStore objects and on bare double[,] grids indexed
 * [column, row]. Row 0 lies along the envelope's top (largest Y) edge, and the envelope's X and Y
 * are its west and south edges. Point lookups turn map coordinates into cells and back. The
 * scan-line code fills polygons into row-major bit masks and index lists, which
 * GetValuesFromGridIndicies reads back. Zone, class and join methods build new stores through
 * CloneRasterStoreWithoutGrid, so metadata travels with each new grid. Both exporters share
 * GetExportGrid, which chooses the stored UTM grid or a latitude/longitude resampling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using CommonLib.HelperCode;

namespace MapLib
{
    /// <summary>
    /// Raster operations: cell location and value lookups, polygon masks, zones, class breaks, joined layers and grid exports.
    /// Cell (0, 0) is the north-west cell of the envelope; row-major indices run row by row from there.
    /// </summary>
    public static class RasterMorphs
    {
        #region Generic values
        /// <summary>
        /// The null value a raster of cell type T uses when none is given: the largest value of the type.
        /// </summary>
        public static T DefaultNull<T>()
        {
            // bool has no MaxValue, so false is its null value. Every other T is read by
            // reflection from its public static MaxValue field, so double gives double.MaxValue. A
            // T without such a field makes GetField return null, and the call then throws.
            if (typeof(T) == typeof(bool))
            {
                return (T)(object)false;
            }
            return (T)typeof(T).GetField("MaxValue").GetValue(null);
        }

        /// <summary>
        /// Convert.ChangeType runs with the invariant culture. For an integer T the value is
        /// rounded to the nearest whole number, with halves going to even (2.5 gives 2), and a
        /// value outside T's range throws OverflowException.
        /// </summary>
        public static T ConvertDoubleToT<T>(double value)
        {
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
        #endregion

        #region Locations and values
        /// <summary>
        /// GetLength(0) is taken as the column count and GetLength(1) as the row count, matching
        /// the [column, row] indexing used throughout.
        /// </summary>
        public static Int32Point GetGridLocation(Rect envelope, double[,] grid, Point point)
        {
            return GetGridLocation(envelope, grid.GetLength(0), grid.GetLength(1), point);
        }

        private static Int32Point GetGridLocation(Rect envelope, int columnCount, int rowCount, Point point)
        {
            // Columns count eastward from envelope.X and rows count southward from the top edge,
            // envelope.Y + Height. Floor keeps points west or north of the envelope negative
            // instead of truncating them to 0. Example: envelope (0, 0, 100, 50) with 10 columns
            // and 5 rows has 10 x 10 cells, so point (25, 42) gives column 2 and row floor((50 -
            // 42) / 10) = 0. Results are not clamped; callers check the range.
            double cellWidth = envelope.Width / columnCount;
            double cellHeight = envelope.Height / rowCount;
            return new Int32Point((int)Math.Floor((point.X - envelope.X) / cellWidth), (int)Math.Floor((envelope.Y + envelope.Height - point.Y) / cellHeight));
        }

        /// <summary>
        /// The centre of cell (x, y) in map coordinates.
        /// </summary>
        public static Point GetRasterLocation(RasterStore rasterStore, double x, double y)
        {
            Rect envelope = rasterStore.Envelope;
            // Cell size is the envelope divided by the column and row counts. x and y may be
            // fractional, which gives points between cell centres.
            return GetRasterLocation(envelope.Width / rasterStore.ColumnCount, envelope.Height / rasterStore.RowCount, envelope.X, envelope.Y, envelope.Width, envelope.Height, x, y);
        }

        public static Point GetRasterLocation(double[,] grid, Rect envelope, int i, int j)
        {
            return GetRasterLocation(envelope.Width / grid.GetLength(0), envelope.Height / grid.GetLength(1), envelope.X, envelope.Y, envelope.Width, envelope.Height, i, j);
        }

        public static Point GetRasterLocation(double cellWidth, double cellHeight, double lowerLeftX, double lowerLeftY, double envelopeWidth, double envelopeHeight, double i, double j)
        {
            // Inverse of GetGridLocation at cell centres. Example: cells 10 x 10, envelope (0, 0,
            // 100, 50), i = 2 and j = 0 give (0 + 5 + 20, 0 + 50 - 5 - 0) = (25, 45).
            return new Point(lowerLeftX + cellWidth / 2 + i * cellWidth, lowerLeftY + envelopeHeight - cellHeight / 2 - j * cellHeight);
        }

        /// <summary>
        /// The value of the cell under (x, y); the null value outside the raster.
        /// </summary>
        public static double GetRasterValue(RasterStore rasterStore, double x, double y)
        {
            Int32Point location = GetGridLocation(rasterStore.Envelope, rasterStore.ColumnCount, rasterStore.RowCount, new Point(x, y));
            // Negative indices, from points west of or above the envelope, return the null value
            // instead of reading outside the grid. So do indices at or past the counts, which
            // means a point exactly on the east or south edge counts as outside.
            if (location.X < 0 || location.Y < 0 || location.X >= rasterStore.ColumnCount || location.Y >= rasterStore.RowCount)
            {
                return rasterStore.NullValue;
            }
            return rasterStore.GetGridCellValue(location.X, location.Y);
        }

        public static double GetRasterValue(double[,] grid, Rect envelope, double nullValue, double x, double y)
        {
            Int32Point location = GetGridLocation(envelope, grid, new Point(x, y));
            // Same bounds rule as the RasterStore overload, checked against the grid's own
            // dimensions.
            if (location.X < 0 || location.Y < 0 || location.X >= grid.GetLength(0) || location.Y >= grid.GetLength(1))
            {
                return nullValue;
            }
            return grid[location.X, location.Y];
        }

        /// <summary>
        /// The value under the location as shown to the user: the index name for indexed rasters, else the value in display units;
        /// empty outside the raster or on a null cell.
        /// </summary>
        public static string GetRasterDisplayValue(RasterStore rasterStore, Point location)
        {
            double value = GetRasterValue(rasterStore, location.X, location.Y);
            // The comparison is exact, so only a cell holding exactly NullValue, or a point
            // outside the raster, shows as empty.
            if (value == rasterStore.NullValue)
            {
                return string.Empty;
            }
            if (rasterStore.DataIndex != null && rasterStore.DataIndex.Count > 0)
            {
                // Reverse lookup in the index: the result is the first name whose number equals
                // the value. If none matches, FirstOrDefault yields a pair with a null key, and
                // the plain number is shown instead.
                return rasterStore.DataIndex.FirstOrDefault(k => k.Value == value).Key ?? value.ToString();
            }
            string unitLabel = string.Empty;
            // Rounded to two decimals, formatted in the current culture, then followed by the unit
            // label. Example: 12.3456 with units kg gives "12.35 kg".
            return Math.Round(GetRasterValueConvertedToSelectedUnits(value, rasterStore.DataUnits, ref unitLabel), 2) + unitLabel;
        }

        /// <summary>
        /// The value as it is, labelled with the raster's data units.
        /// </summary>
        public static double GetRasterValueConvertedToSelectedUnits(double value, string dataUnits, ref string unitLabel)
        {
            // The value comes back unchanged; only the label is built. It is a space followed by
            // the units, or empty when the units are null or empty.
            unitLabel = string.IsNullOrEmpty(dataUnits) ? string.Empty : " " + dataUnits;
            return value;
        }
        #endregion

        #region Polygons by scan line
        /// <summary>
        /// The cells whose centres lie inside the polygon, found row by row from the crossings of each row's centre line.
        /// </summary>
        private static List<Int32Point> GetCellsWithinPolygonByScanLine(List<Point> boundary, Rect envelope, int columnCount, int rowCount)
        {
            List<Int32Point> cells = new List<Int32Point>();
            double cellWidth = envelope.Width / columnCount;
            double cellHeight = envelope.Height / rowCount;
            for (int row = 0; row < rowCount; row++)
            {
                // y is the row's centre line, measured down from the top edge, so row 0 is the
                // northern row.
                double y = envelope.Y + envelope.Height - cellHeight / 2 - row * cellHeight;
                List<double> crossings = new List<double>();
                for (int i = 0; i < boundary.Count; i++)
                {
                    Point p1 = boundary[i];
                    // The modulo joins the last vertex back to the first, so the boundary need not
                    // repeat its first point. An empty boundary gives no crossings and so no
                    // cells.
                    Point p2 = boundary[(i + 1) % boundary.Count];
                    // Half-open test: an edge counts when one end is at or below y and the other
                    // is strictly above. A boundary passing through a vertex on the line is then
                    // counted once. One only touching the line from above counts twice, and one
                    // touching from below not at all, which keeps the count even. Horizontal edges
                    // never count, so the division below is never by zero.
                    if ((p1.Y <= y && p2.Y > y) || (p2.Y <= y && p1.Y > y))
                    {
                        // x where the edge meets the line, by linear interpolation between the
                        // edge's ends.
                        crossings.Add(p1.X + (y - p1.Y) * (p2.X - p1.X) / (p2.Y - p1.Y));
                    }
                }
                crossings.Sort();
                // Sorted crossings pair up as entry and exit. An unpaired last crossing is dropped
                // by the k + 1 test.
                for (int k = 0; k + 1 < crossings.Count; k += 2)
                {
                    // A column is taken when its centre, envelope.X + (column + 0.5) * cellWidth,
                    // lies between the two crossings, and the range is clamped to the grid.
                    // Example: envelope.X = 0, cellWidth = 10 and crossings 12 and 38 give first
                    // ceil(1.2 - 0.5) = 1 and last floor(3.8 - 0.5) = 3. Those are the cells
                    // centred at 15, 25 and 35. Crossings that fall between two centres give no
                    // cells.
                    int firstColumn = Math.Max(0, (int)Math.Ceiling((crossings[k] - envelope.X) / cellWidth - 0.5));
                    int lastColumn = Math.Min(columnCount - 1, (int)Math.Floor((crossings[k + 1] - envelope.X) / cellWidth - 0.5));
                    for (int column = firstColumn; column <= lastColumn; column++)
                    {
                        cells.Add(new Int32Point(column, row));
                    }
                }
            }
            return cells;
        }

        public static BitArray GetPoygonBitArrayByScanline(RasterStore rasterStore, List<Point> boundary)
        {
            int columnCount = rasterStore.ColumnCount;
            // Bit index is row * columnCount + column, the row-major order the other index methods
            // use. All bits start false.
            BitArray bitArray = new BitArray(columnCount * rasterStore.RowCount);
            foreach (Int32Point cell in GetCellsWithinPolygonByScanLine(boundary, rasterStore.Envelope, columnCount, rasterStore.RowCount))
            {
                bitArray[cell.Y * columnCount + cell.X] = true;
            }
            return bitArray;
        }

        /// <summary>
        /// Row-major indices of the cells inside any of the polygons.
        /// </summary>
        public static List<uint> GetGridIndiciesWithinPolygonsByScanLine(RasterStore rasterStore, List<List<Point>> boundaries)
        {
            // Or merges the masks, so a cell inside several polygons appears once and indices come
            // out ascending. An empty polygon list gives an empty result.
            BitArray bitArray = new BitArray(rasterStore.ColumnCount * rasterStore.RowCount);
            foreach (List<Point> boundary in boundaries)
            {
                bitArray.Or(GetPoygonBitArrayByScanline(rasterStore, boundary));
            }
            List<uint> indicies = new List<uint>();
            for (int i = 0; i < bitArray.Count; i++)
            {
                if (bitArray[i])
                {
                    indicies.Add((uint)i);
                }
            }
            return indicies;
        }

        public static List<double> GetValuesFromGridIndicies(RasterStore rasterStore, List<uint> gridIndicies)
        {
            double[,] grid = rasterStore.GetGrid();
            List<double> values = new List<double>(gridIndicies.Count);
            foreach (uint index in gridIndicies)
            {
                // Each row-major index is turned back into (column, row) to read the [column, row]
                // grid. Values keep the order of gridIndicies.
                Int32Point cell = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(rasterStore.ColumnCount, rasterStore.RowCount, index);
                values.Add(grid[cell.X, cell.Y]);
            }
            return values;
        }

        /// <summary>
        /// The centres of the cells of a cellSize grid (aligned on multiples of cellSize) that lie inside the boundary.
        /// </summary>
        public static List<Point> GetPointsWithinPolygonByScanLineOblique(List<Point> boundary, double cellSize)
        {
            Rect envelope;
            // The grid's contents are not read. Only its dimensions and the envelope from the out
            // parameter feed the scan line, and each cell found is returned as its centre point.
            double[,] grid = GridHelpers.InitializeGridBasedOnBoundary(boundary, out envelope, 0, cellSize);
            return GetCellsWithinPolygonByScanLine(boundary, envelope, grid.GetLength(0), grid.GetLength(1)).Select(cell => GetRasterLocation(grid, envelope, cell.X, cell.Y)).ToList();
        }

        /// <summary>
        /// True for the null (background) cells, in row-major order.
        /// </summary>
        public static BitArray GetBackgroundBitArray(RasterStore rasterStore)
        {
            // Not inverts the non-null mask in place and returns that same array, so true bits
            // mark null cells.
            return GridHelpers.GetNonNullBitmaskFromGrid(rasterStore.GetGrid(), rasterStore.NullValue).Not();
        }
        #endregion

        #region Zones and classes
        public static RasterStore CloneRasterStore(RasterStore rasterStore)
        {
            RasterStore clone = CloneRasterStoreWithoutGrid(rasterStore);
            clone.SetGrid(rasterStore.GetGrid());
            return clone;
        }

        /// <summary>
        /// Data type and name go through the constructor. The colour list and data index get new
        /// collections, so adding or removing entries on the clone leaves the source's collections
        /// untouched. The remaining properties are assigned as they are, and the grid is left for
        /// the caller to set.
        /// </summary>
        private static RasterStore CloneRasterStoreWithoutGrid(RasterStore rasterStore)
        {
            RasterStore clone = new RasterStore(rasterStore.RasterDataType, rasterStore.RasterName);
            clone.Description = rasterStore.Description;
            clone.Comments = rasterStore.Comments;
            clone.UTMZone = rasterStore.UTMZone;
            clone.UTMNS = rasterStore.UTMNS;
            clone.ActivityPeriodStart = rasterStore.ActivityPeriodStart;
            clone.ActivityPeriodEnd = rasterStore.ActivityPeriodEnd;
            clone.Envelope = rasterStore.Envelope;
            clone.ColorTableList = rasterStore.ColorTableList == null ? null : new List<DiscreteColorTableEntry>(rasterStore.ColorTableList);
            clone.ContinuousColorTable = rasterStore.ContinuousColorTable;
            clone.NullValue = rasterStore.NullValue;
            clone.DataIndex = rasterStore.DataIndex == null ? null : new Dictionary<string, double>(rasterStore.DataIndex);
            clone.DataUnits = rasterStore.DataUnits;
            return clone;
        }

        /// <summary>
        /// A raster holding 1 where the value lies in [min, max] and null elsewhere.
        /// </summary>
        public static RasterStore CreateSingleZone(RasterStore rasterStore, double min, double max)
        {
            RasterStore zoneRasterStore = CloneRasterStoreWithoutGrid(rasterStore);
            // The zone grid holds only 1 and null, which the source's colour entries and index
            // names would no longer describe, so both are replaced by empty collections.
            zoneRasterStore.ColorTableList = new List<DiscreteColorTableEntry>();
            zoneRasterStore.DataIndex = new Dictionary<string, double>();
            zoneRasterStore.SetGrid(GridHelpers.CreateSingleZone(rasterStore.GetGrid(), min, max, 1, rasterStore.NullValue));
            return zoneRasterStore;
        }

        /// <summary>
        /// A raster in which every cell holds the mean of the class (X = lower, Y = upper limit) its value falls in.
        /// </summary>
        public static RasterStore CreateMultipleZones(RasterStore rasterStore, List<Point> classifiedZones)
        {
            RasterStore zonesRasterStore = CloneRasterStoreWithoutGrid(rasterStore);
            // Class means are generally fractional, so the result is typed Double whatever the
            // source type.
            zonesRasterStore.RasterDataType = RasterDataTypes.Double;
            zonesRasterStore.NullValue = rasterStore.NullValue;
            zonesRasterStore.SetGrid(GridHelpers.QuantizeGrid(rasterStore.GetGrid(), rasterStore.NullValue, classifiedZones));
            return zonesRasterStore;
        }

        /// <summary>
        /// Gives each zone value of a zoned raster a discrete colour from its continuous colour table, spread by class rank.
        /// </summary>
        public static RasterStore ConvertContinuousColorsToDiscreteColors(RasterStore rasterStore, List<Point> classifiedZones)
        {
            ContinuousColorTables table = rasterStore.ContinuousColorTable;
            List<DiscreteColorTableEntry> colorTableList = new List<DiscreteColorTableEntry>();
            // Distinct non-null values are walked in ascending order. Each gets a one-value colour
            // entry, with from and to both equal to the value and alpha 255.
            foreach (double value in GridHelpers.GetDistinctNonNullGridValues(rasterStore.GetGrid(), rasterStore.NullValue).OrderBy(v => v))
            {
                // Zone index is the first class whose upper limit (Y) is at least the value. A
                // value above every limit gives -1, which Max turns into 0, the first class.
                int zoneIndex = Math.Max(0, classifiedZones.FindIndex(zone => value <= zone.Y));
                // Spreads class ranks evenly over colour-table positions 1 to 255 by integer
                // division, or uses 128 when there are fewer than two classes. Example with 5
                // classes: rank 0 gives 1, rank 1 gives 1 + 254 / 4 = 64, rank 2 gives 128 and
                // rank 4 gives 255.
                int pointer = classifiedZones.Count < 2 ? 128 : 1 + 254 * zoneIndex / (classifiedZones.Count - 1);
                colorTableList.Add(new DiscreteColorTableEntry(value, value, table.ColorTableRed[pointer], table.ColorTableGreen[pointer], table.ColorTableBlue[pointer], 255));
            }
            // The input store itself is changed and returned; no copy is made.
            rasterStore.ColorTableList = colorTableList;
            return rasterStore;
        }

        /// <summary>
        /// Class breaks by the given method; SetBreaks puts a break at every multiple of distanceForSetBreaks inside the data range.
        /// </summary>
        public static List<double> FindClassBreaks(RasterStore rasterStore, ClassificationMethods classificationMethod, double intervalForStdDev,
                                                   int numClassesForEqualInterval, int numClassesForEqualArea, double distanceForSetBreaks)
        {
            if (classificationMethod == ClassificationMethods.SetBreaks)
            {
                List<double> breaks = new List<double>();
                DataStatistics stats = rasterStore.ZStatistics;
                if (distanceForSetBreaks > 0)
                {
                    // The first break is the smallest multiple of the distance strictly above the
                    // minimum, and breaks stop before the maximum. Example: minimum 3.2, maximum
                    // 10 and distance 2 start at floor(1.6 + 1) * 2 = 4, giving 4, 6 and 8. A
                    // minimum of exactly 4 starts at 6. A distance of zero or less returns no
                    // breaks.
                    for (double b = Math.Floor(stats.Minimum / distanceForSetBreaks + 1) * distanceForSetBreaks; b < stats.Maximum; b += distanceForSetBreaks)
                    {
                        breaks.Add(b);
                    }
                }
                return breaks;
            }
            // Every other method goes to GridClassifier, and Classify must run before ClassBreaks
            // is read.
            GridClassifier classifier = new GridClassifier(rasterStore, classificationMethod, intervalForStdDev, numClassesForEqualInterval, numClassesForEqualArea);
            classifier.Classify();
            return classifier.ClassBreaks;
        }

        /// <summary>
        /// The most frequent non-null value.
        /// </summary>
        public static double FindMode(RasterStore rasterStore)
        {
            Dictionary<double, int> counts = GridHelpers.GetDistinctNonNullGridValuesWithCount(rasterStore.GetGrid(), rasterStore.NullValue);
            // No non-null cells returns the null value. On a tie the stable sort keeps dictionary
            // enumeration order, so the winner is whichever tied value the dictionary yields
            // first.
            return counts.Count == 0 ? rasterStore.NullValue : counts.OrderByDescending(kvp => kvp.Value).First().Key;
        }
        #endregion

        #region Joined layers
        /// <summary>
        /// Values, statistics, legend and colours shared by several layers; null when there are none or they lie in different UTM zones.
        /// </summary>
        public static JointLayerInfo CreateJointLayerInfo(Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> rasterStores)
        {
            // Null stores are skipped. The result is null when none remain, or when any remaining
            // store differs from the first in UTMZone or UTMNS.
            List<RasterStore> stores = rasterStores.Values.Select(kvp => kvp.Value).Where(rs => rs != null).ToList();
            if (stores.Count == 0 || stores.Any(rs => rs.UTMZone != stores[0].UTMZone || rs.UTMNS != stores[0].UTMNS))
            {
                return null;
            }
            JointLayerInfo jointLayerInfo = new JointLayerInfo();
            // LayerKeys lists only keys that have a store. JointLayerId joins every key with "+",
            // including keys whose store is null, in the dictionary's order.
            jointLayerInfo.LayerKeys = rasterStores.Where(kvp => kvp.Value.Value != null).Select(kvp => kvp.Key).ToList();
            jointLayerInfo.JointLayerId = string.Join("+", rasterStores.Keys);
            jointLayerInfo.Values = new List<double>();
            foreach (RasterStore rs in stores)
            {
                double nullValue = rs.NullValue;
                // All non-null cells of every store are pooled into one list, each store compared
                // against its own null value.
                jointLayerInfo.Values.AddRange(rs.GetGrid().Cast<double>().Where(v => v != nullValue));
            }
            // Pixel area and both colour tables come from the first store alone. How many cell
            // sizes the layers have is counted separately by CountResolutions.
            jointLayerInfo.PixelArea = stores[0].CellWidth * stores[0].CellHeight;
            jointLayerInfo.ColorTableList = stores[0].ColorTableList;
            jointLayerInfo.ContinuousColorTable = stores[0].ContinuousColorTable;
            jointLayerInfo.DataLegendBins = MakeHistogramBins.MakeBins(jointLayerInfo.Values, jointLayerInfo.Stats, jointLayerInfo.ContinuousColorTable,
                                                                      jointLayerInfo.ColorTableList, jointLayerInfo.PixelArea, 45, false);
            return jointLayerInfo;
        }

        /// <summary>
        /// How many different cell sizes the joined layers have.
        /// </summary>
        public static int CountResolutions(Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> rasterStores, JointLayerInfo jointLayerInfo)
        {
            // Cell sizes are compared as exact doubles through Size equality, so sizes differing
            // only by rounding count as different. Only keys in LayerKeys are counted, and each of
            // those must have a non-null store.
            return rasterStores.Where(kvp => jointLayerInfo.LayerKeys.Contains(kvp.Key)).Select(kvp => new Size(kvp.Value.Value.CellWidth, kvp.Value.Value.CellHeight)).Distinct().Count();
        }

        /// <summary>
        /// One raster over the union of the layers' envelopes (cell size of the first layer) holding every layer's values.
        /// </summary>
        public static RasterStore JoinRasterStores(Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> rasterStores, JointLayerInfo jointLayerInfo)
        {
            List<RasterStore> stores = rasterStores.Where(kvp => jointLayerInfo.LayerKeys.Contains(kvp.Key)).Select(kvp => kvp.Value.Value).ToList();
            if (stores.Count == 0)
            {
                return null;
            }
            RasterStore first = stores[0];
            Rect envelope = Rect.Empty;
            // Starting from Rect.Empty, each Union grows the envelope until it covers every store.
            stores.ForEach(rs => envelope.Union(rs.Envelope));
            // Counts use the first store's cell size, rounded to the nearest whole number with
            // halves going to even.
            int columnCount = (int)Math.Round(envelope.Width / first.CellWidth);
            int rowCount = (int)Math.Round(envelope.Height / first.CellHeight);
            // The envelope is rebuilt to a whole number of cells while its west and top edges stay
            // fixed, since row 0 hangs from the top. Example: union (0, 0, 104, 52) with 10 x 10
            // cells gives 10 columns and 5 rows. The new envelope is (0, 2, 100, 50), whose top is
            // still 52.
            envelope = new Rect(envelope.X, envelope.Y + envelope.Height - rowCount * first.CellHeight, columnCount * first.CellWidth, rowCount * first.CellHeight);

            RasterStore joined = CloneRasterStoreWithoutGrid(first);
            joined.RasterName = jointLayerInfo.JointLayerId;
            joined.Envelope = envelope;
            // The joined grid starts all null, using the first store's null value. It also keeps
            // the first store's data type and metadata.
            double nullValue = joined.NullValue;
            double[,] joinedGrid = GridHelpers.InitializeGridWithValue(columnCount, rowCount, nullValue);
            foreach (RasterStore rs in stores)
            {
                double[,] grid = rs.GetGrid();
                for (int i = 0; i < grid.GetLength(0); i++)
                {
                    for (int j = 0; j < grid.GetLength(1); j++)
                    {
                        if (grid[i, j] != rs.NullValue)
                        {
                            // Each non-null source cell is placed, by its centre point, into the
                            // joined cell under it. Later stores overwrite earlier ones where they
                            // overlap, and centres outside the rounded envelope are dropped. A
                            // store with a different cell size can leave gaps or map several cells
                            // to one.
                            Int32Point cell = GetGridLocation(envelope, joinedGrid, GetRasterLocation(grid, rs.Envelope, i, j));
                            if (cell.X >= 0 && cell.Y >= 0 && cell.X < columnCount && cell.Y < rowCount)
                            {
                                joinedGrid[cell.X, cell.Y] = grid[i, j];
                            }
                        }
                    }
                }
            }
            joined.SetGrid(joinedGrid);
            return joined;
        }
        #endregion

        #region Grid exports
        /// <summary>
        /// The raster as an ESRI ASCII grid (.asc), in UTM or, resampled, in latitude/longitude.
        /// </summary>
        public static string GetEsriGridFromRasterStore(RasterStore rasterStore, ImportCoordinateType coordinateType)
        {
            double[,] grid;
            double west, south, cellWidth, cellHeight;
            GetExportGrid(rasterStore, coordinateType, out grid, out west, out south, out cellWidth, out cellHeight);
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);

            StringBuilder sb = new StringBuilder();
            // The header gives the south-west corner, the cell width alone as cellsize, and the
            // raster's null value as NODATA_value. All numbers use the invariant culture, so the
            // decimal separator is always a point.
            sb.AppendLine("ncols " + columnCount);
            sb.AppendLine("nrows " + rowCount);
            sb.AppendLine("xllcorner " + west.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("yllcorner " + south.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("cellsize " + cellWidth.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("NODATA_value " + rasterStore.NullValue.ToString(CultureInfo.InvariantCulture));
            // Rows are written from row 0, the northern row, downward. Null cells are written as
            // the null value that the header declares.
            for (int row = 0; row < rowCount; row++)
            {
                string[] values = new string[columnCount];
                for (int column = 0; column < columnCount; column++)
                {
                    values[column] = grid[column, row].ToString(CultureInfo.InvariantCulture);
                }
                sb.AppendLine(string.Join(" ", values));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The raster as a Surfer ASCII grid (DSAA, rows from south to north, blanks 1.70141e38), in UTM or, resampled, in latitude/longitude.
        /// </summary>
        public static string GetSurferGridFromRasterStore(RasterStore rasterStore, ImportCoordinateType coordinateType)
        {
            const string surferBlank = "1.70141e38";
            double[,] grid;
            double west, south, cellWidth, cellHeight;
            GetExportGrid(rasterStore, coordinateType, out grid, out west, out south, out cellWidth, out cellHeight);
            int columnCount = grid.GetLength(0);
            int rowCount = grid.GetLength(1);
            // Z limits come from GridHelpers, run over the export grid with the raster's null
            // value.
            DataStatistics stats = GridHelpers.GetStatisticsFromGrid(grid, rasterStore.NullValue);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("DSAA");
            sb.AppendLine(columnCount + " " + rowCount);
            // X and Y ranges are the first and last cell centres, not the outer edges. Example:
            // west 500, cell width 10 and 4 columns give "505 535".
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}", west + cellWidth / 2, west + cellWidth * (columnCount - 0.5)));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}", south + cellHeight / 2, south + cellHeight * (rowCount - 0.5)));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}", stats.Minimum, stats.Maximum));
            // Rows run from the last grid row back to row 0, so the southern row comes first. Null
            // cells become the Surfer blank value.
            for (int row = rowCount - 1; row >= 0; row--)
            {
                string[] values = new string[columnCount];
                for (int column = 0; column < columnCount; column++)
                {
                    values[column] = grid[column, row] == rasterStore.NullValue ? surferBlank : grid[column, row].ToString(CultureInfo.InvariantCulture);
                }
                sb.AppendLine(string.Join(" ", values));
            }
            return sb.ToString();
        }

        private static void GetExportGrid(RasterStore rasterStore, ImportCoordinateType coordinateType, out double[,] grid,
                                          out double west, out double south, out double cellWidth, out double cellHeight)
        {
            // Geographic export uses the grid resampled by UtmGrid2LlGridNew, with one square cell
            // size. Its south edge is the maximum latitude minus rows times cell size, because row
            // 0 is the top.
            if (coordinateType == ImportCoordinateType.Geographic)
            {
                UtmGrid2LlGridNew latLonGrid = new UtmGrid2LlGridNew();
                latLonGrid.CreateGrid(rasterStore, true);
                grid = latLonGrid.LlGrid;
                cellWidth = cellHeight = latLonGrid.LlCellsize;
                west = latLonGrid.MinLon;
                south = latLonGrid.MaxLat - grid.GetLength(1) * cellHeight;
            }
            else
            {
                // UTM export uses the stored grid and cell sizes, with the envelope's X and Y as
                // the west and south edges.
                grid = rasterStore.GetGrid();
                cellWidth = rasterStore.CellWidth;
                cellHeight = rasterStore.CellHeight;
                west = rasterStore.Envelope.X;
                south = rasterStore.Envelope.Y;
            }
        }
        #endregion
    }
}
