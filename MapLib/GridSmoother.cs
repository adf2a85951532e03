/*
 * Builds progressively smoothed copies of a raster grid using a growing square moving window, and
 * caches each result by window size and weight factor. The constructor stores the raster as a
 * float grid centred on its mean, with float.MaxValue marking missing cells, under key (1, 0).
 * Smooth queues the odd window sizes 3, 5, … up to the requested size, and ProcessNextGrid takes
 * them one at a time. SmoothGrid derives each grid from the cached grid two sizes smaller on a
 * BackgroundWorker, whose completion handler stores the result and calls ProcessNextGrid again.
 * Progress and completion are reported through SmoothingUpdatedEvent, and GeoRectangle adds Rect
 * helpers for union, intersection and aspect-ratio fitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonLib.HelperCode;

namespace MapLib
{
    public class GridSmoother
    {
        /// <summary>
        /// Grid dimensions are taken from the base grid; every smoothed grid has this size, and
        /// every scan bounds its indexes by these two values.
        /// </summary>
        private int _gridWidth;
        private int _gridHeight;
        /// <summary>
        /// Raster null marker; cells exactly equal to it become float.MaxValue on conversion and
        /// are restored to it on the way back.
        /// </summary>
        private double _nullValue;
        /// <summary>
        /// Window sizes still to compute in the current run, smallest first; a non-empty list means
        /// a run is in progress.
        /// </summary>
        private List<int> _dimensionsToProcess = new List<int>();
        /// <summary>
        /// Sizes requested while a run was active; each one is replayed through Smooth after the
        /// run finishes.
        /// </summary>
        private List<int> _dimensionsToProcessWaiting = new List<int>();

        public GridSmoother(RasterStore rasterStore)
        {
            GC.Collect();
            _nullValue = rasterStore.NullValue;
            OriginalRasterstore = rasterStore;
            SmoothedGridStore = new Dictionary<Tuple<int, double>, float[,]>();
            WeightFactor = 0;

            double[,] grid = rasterStore.GetGrid();
            // Offset must be known before ConvertGrid runs, because ConvertGrid subtracts it from
            // every non-null cell.
            Offset = ComputeOffset(grid, _nullValue);
            float[,] convertedGrid = ConvertGrid(grid);

            // The base grid counts as window size 1 with factor 0; every later grid is built from
            // the one two sizes smaller, so every chain starts here.
            SmoothedGridStore[new Tuple<int, double>(1, WeightFactor)] = convertedGrid;
            _gridWidth = SmoothedGridStore[new Tuple<int, double>(1, WeightFactor)].GetLength(0);
            _gridHeight = SmoothedGridStore[new Tuple<int, double>(1, WeightFactor)].GetLength(1);
        }

        /// <summary>
        /// Converts raw values to the stored float form: the value minus Offset, or float.MaxValue
        /// for null. For example, with Offset 100 a cell of 103.5 is stored as 3.5.
        /// </summary>
        private float[,] ConvertGrid(double[,] grid)
        {
            int width = grid.GetLength(0);
            int height = grid.GetLength(1);
            float[,] convertedGrid = new float[width, height];
            for (int y = 0; y < width; y++)
            {
                for (int x = 0; x < height; x++)
                {
                    if (grid[y, x] == _nullValue)
                    {
                        convertedGrid[y, x] = float.MaxValue;
                    }
                    else
                    {
                        convertedGrid[y, x] = Convert.ToSingle(grid[y, x] - Offset);
                    }
                }
            }
            return convertedGrid;
        }

        /// <summary>
        /// Inverse of the other ConvertGrid: float.MaxValue goes back to the null value and
        /// anything else gets Offset added. Values round-trip only to float precision.
        /// </summary>
        private double[,] ConvertGrid(float[,] grid)
        {
            int width = grid.GetLength(0);
            int height = grid.GetLength(1);
            double[,] convertedGrid = new double[width, height];
            for (int y = 0; y < width; y++)
            {
                for (int x = 0; x < height; x++)
                {
                    if (grid[y, x] == float.MaxValue)
                    {
                        convertedGrid[y, x] = _nullValue;
                    }
                    else
                    {
                        convertedGrid[y, x] = Convert.ToDouble(grid[y, x] + Offset);
                    }
                }
            }
            return convertedGrid;
        }

        /// <summary>
        /// Returns the mean of all cells not equal to nullValue; for example, cells 2, 4 and null
        /// give 3. With no non-null cells this is 0.0 / 0, which is NaN.
        /// </summary>
        private double ComputeOffset(double[,] grid, double nullValue)
        {
            int count = 0;
            double total = 0.0;
            int width = grid.GetLength(0);
            int height = grid.GetLength(1);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (grid[x, y] != nullValue)
                    {
                        count++;
                        total += grid[x, y];
                    }
                }
            }
            return total / count;
        }

        public double Offset { get; set; }
        /// <summary>
        /// Factor used for the grids being computed. 0 selects plain ring averages; any other value
        /// weights ring cells by their position between the predecessor grid's minimum and maximum.
        /// </summary>
        public double WeightFactor { get; set; }

        /// <summary>
        /// Requests smoothing up to movingWindowDimension. When the factor changes, key (1,
        /// weightFactor) is pointed at the same base array as (1, 0), so the chain for the new
        /// factor starts from the unsmoothed grid.
        /// </summary>
        public void Smooth(int movingWindowDimension, double weightFactor)
        {
            if (WeightFactor != weightFactor)
            {
                WeightFactor = weightFactor;
                if (!SmoothedGridStore.ContainsKey(new Tuple<int, double>(1, WeightFactor)))
                {
                    SmoothedGridStore.Add(new Tuple<int, double>(1, WeightFactor), SmoothedGridStore[new Tuple<int, double>(1, 0)]);
                }
                else
                {
                    SmoothedGridStore[new Tuple<int, double>(1, WeightFactor)] = SmoothedGridStore[new Tuple<int, double>(1, 0)];
                }
            }

            Console.WriteLine("---- " + movingWindowDimension);
            // Windows are forced to odd sizes of at least 3 so that each has a centre cell: 2
            // becomes 3 and 8 becomes 7.
            if (movingWindowDimension < 3)
            {
                movingWindowDimension = 3;
            }
            if (movingWindowDimension % 2 == 0)
            {
                movingWindowDimension--;
            }

            // While a run is active only the final size is remembered; its intermediate sizes are
            // queued again when it is replayed.
            if (_dimensionsToProcess.Count > 0)
            {
                _dimensionsToProcessWaiting.Add(movingWindowDimension);
                return;
            }

            // Queues every odd size from 3 upward (7 gives 3, 5, 7), because each grid needs its
            // predecessor.
            for (int i = 3; i <= movingWindowDimension; i = i + 2)
            {
                _dimensionsToProcess.Add(i);
            }
            ProcessNextGrid();
            
        }

        // only a single grid can be computed at a time
        private void ProcessNextGrid()
        {
            // Called once per step: from Smooth, after each worker completes, and after skipping a
            // cached or unbuildable size. With nothing queued, it either replays the oldest
            // waiting request or reports completion at 100 percent.
            if (_dimensionsToProcess.Count == 0)
            {
                if (_dimensionsToProcessWaiting.Count > 0)
                {
                    CheckDimensionsToProcessWaiting();
                    return;
                }
                else
                {
                    RaiseSmoothingUpdatedEvent(new SmoothingEventArgs("Moving Window Complete", 100 ));
                    return;
                }
            }
            // The message names the size about to run and the last queued size, e.g. "Moving
            // Window 3 of 7".
            RaiseSmoothingUpdatedEvent(new SmoothingEventArgs("Moving Window " + _dimensionsToProcess[0] +" of " +_dimensionsToProcess[_dimensionsToProcess.Count-1],0));
            // A size already cached for the current factor is dropped and the next one is tried at
            // once. Otherwise the size is removed before SmoothGrid starts, so the list holds only
            // sizes not yet begun.
            if (!SmoothedGridStore.Keys.Contains(new Tuple<int,double>(_dimensionsToProcess[0],WeightFactor)))
            {
                var width = _dimensionsToProcess[0];
                _dimensionsToProcess.RemoveAt(0);
                SmoothGrid(width,WeightFactor);
            }
            else
            {
                _dimensionsToProcess.RemoveAt(0);
                ProcessNextGrid();
            }
        }

        /// <summary>
        /// Takes the oldest waiting request and runs it through Smooth, which clamps it again and
        /// starts a new run with the current WeightFactor.
        /// </summary>
        private void CheckDimensionsToProcessWaiting()
        {
            if (_dimensionsToProcessWaiting.Count > 0)
            {
                var waiting = _dimensionsToProcessWaiting[0];
                _dimensionsToProcessWaiting.RemoveAt(0);
                Smooth(waiting,WeightFactor);
            }
        }

        /// <summary>
        /// Builds the grid for one window size n from the cached grid for n - 2. That grid already
        /// averages the inner (n-2)-square, so only the new outer ring of the n-square is averaged
        /// and blended in.
        /// </summary>
        private void SmoothGrid(int movingWindowDimension, double weightFactor)
        {
            // Without the predecessor this size cannot be built, so it is skipped and the queue
            // moves on; no grid is stored for it.
            if (!SmoothedGridStore.Keys.Contains(new Tuple<int,double>(movingWindowDimension-2,weightFactor)))
            {
                if (_dimensionsToProcess.Contains(movingWindowDimension))
                {
                    _dimensionsToProcess.Remove(movingWindowDimension);
                }
                ProcessNextGrid();
                return;
            }
            var startGrid = SmoothedGridStore[new Tuple<int, double>(movingWindowDimension - 2, weightFactor)];

            var endGrid = new float[_gridWidth, _gridHeight];

            // weight calcs
            int startGridCount = (int)Math.Pow(movingWindowDimension - 2, 2.0);
            // Blend weights by cell count: for n = 5 the inner square has 9 cells, the window 25
            // and the ring 16, so each cell becomes (centre * 9 + ringAverage * 16) / 25.
            int totalGridCount = (int)Math.Pow(movingWindowDimension, 2.0);
            int outsideGridCount = totalGridCount - startGridCount;
            // Half-width of the window, so the ring lies range cells from the centre; n = 5 gives
            // 2.
            var range = (movingWindowDimension - 1) / 2;

            // Minimum and maximum over the non-missing cells of the predecessor grid; only the
            // weighted average uses them.
            var stats = GridHelpers.GetStatisticsFromGrid(startGrid, float.MaxValue);
            float min = (float)stats.Minimum;
            float max = (float)stats.Maximum;

            // The scan runs on a background thread; results reach the store and the queue only
            // through the completion handler.
            var worker = new System.ComponentModel.BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += (s, args) =>
            {
                for (var x = 0; x < _gridWidth; x++)
                {
                    for (var y = 0; y < _gridHeight; y++)
                    {
                        // Missing cells stay missing and are never filled from their neighbours.
                        if (startGrid[x, y].CompareTo(float.MaxValue) == 0) // missing data
                        {
                            endGrid[x, y] = float.MaxValue;
                            continue;
                        }
                        float avg;
                        if (weightFactor == 0.0)
                        {
                            avg = AverageOutsideRing(startGrid, x, y, range);
                        }
                        else
                        {
                            avg = AverageOutsideRingWithWeights(startGrid, x, y, range, min, max, weightFactor);
                        }
                        // NaN means no usable ring cell was found, so the cell keeps its previous
                        // value.
                        if (double.IsNaN(avg))
                        {
                            endGrid[x, y] = startGrid[x, y];
                        }
                        else
                        {
                            endGrid[x, y] = ((startGrid[x, y] * startGridCount) + (avg * outsideGridCount)) / totalGridCount;
                        }
                    }
                    // Progress is reported once per x column; for example, x = 50 in a width of
                    // 101 reports 50 percent.
                    worker.ReportProgress(Convert.ToInt32(100 * x / (_gridWidth - 1)),"Grid Scan");
                }
                args.Result = endGrid;
            };
            worker.RunWorkerCompleted += (s, args) =>
            {
                // Storing under (n, weightFactor) makes this grid the predecessor for n + 2 before
                // the next step runs.
                SmoothedGridStore[new Tuple<int, double>(movingWindowDimension, weightFactor)] = args.Result as float[,];
                ProcessNextGrid();
            };
            worker.ProgressChanged += (s, args) =>
            {
                // Forwards each worker progress report as a SmoothingUpdatedEvent.
                RaiseSmoothingUpdatedEvent(new SmoothingEventArgs(args.UserState.ToString(), args.ProgressPercentage));
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Averages the cells on the square ring at distance range from (x, y). The two edge
        /// columns contribute their whole span, and the columns between contribute only their top
        /// and bottom cells, so range 1 gives the 8 neighbours. Cells outside the grid or missing
        /// are skipped, and NaN is returned when none remain.
        /// </summary>
        private float AverageOutsideRing(float[,] grid, int x, int y, int range)
        {
            float total = 0f;
            int count = 0;
            for (var x2 = x - range; x2 <= x + range; x2++)
            {
                if (x2 > -1 && x2 < _gridWidth) 
                {
                    if (x2 == x - range || x2 == x + range)
                    {
                        for (var y2 = y - range; y2 <= y + range; y2++)
                        {
                            if (y2 > -1 && y2 < _gridHeight && grid[x2, y2].CompareTo(float.MaxValue) != 0)
                            {
                                total += grid[x2, y2];
                                count++;
                            }
                        }
                    }
                    else
                    {
                        if (y - range > -1 && grid[x2, y - range].CompareTo(float.MaxValue) != 0)
                        {
                            total += grid[x2, y - range];
                            count++;
                        }

                        if (y + range < _gridHeight && grid[x2, y + range].CompareTo(float.MaxValue) != 0)
                        {
                            total += grid[x2, y + range];
                            count++;
                        }
                    }
                }
            }
            if (count == 0)
            {
                return float.NaN;
            }
            return total / count;
        }

        /// <summary>
        /// Weighted form of AverageOutsideRing over the same ring cells. With a non-negative factor
        /// a cell's weight grows from 0 at min toward max; with a negative factor it grows toward
        /// min instead. Because every weight is divided by the same delta, the size of weightFactor
        /// cancels in total / sumWeights, and only its sign changes the result.
        /// </summary>
        private float AverageOutsideRingWithWeights(float[,] grid, int x, int y, int range, float min, float max, double weightFactor)
        {
            float total = 0f;
            float sumWeights = 0f;
            var upDirection = Math.Sign(weightFactor) >= 0;
            double absWeight = weightFactor / 10.0;
            // For example, min 0, max 100 and factor 10 give delta 100, so a cell of 50 weighs 0.5
            // when weighting upward.
            float delta = (max - min) / (float)absWeight;
            float weight = 1f;
            
            for (var x2 = x - range; x2 <= x + range; x2++)
            {
                if (x2 > -1 && x2 < _gridWidth)
                {
                    if (x2 == x - range || x2 == x + range)
                    {
                        for (var y2 = y - range; y2 <= y + range; y2++)
                        {
                            if (y2 > -1 && y2 < _gridHeight && grid[x2, y2].CompareTo(float.MaxValue) != 0)
                            {
                                weight = upDirection ? ((grid[x2, y2] - min) / delta) : ((max - grid[x2, y2]) / delta);
                                total = total + (weight * grid[x2, y2]);
                                sumWeights = sumWeights + weight;
                            }
                        }
                    }
                    else
                    {
                        if (y - range > -1 && grid[x2, y - range].CompareTo(float.MaxValue) != 0)
                        {
                            weight = upDirection ? ((grid[x2, y - range] - min) / delta) : ((max - grid[x2, y - range]) / delta);
                            total = total + (weight * grid[x2, y - range]);
                            sumWeights = sumWeights + weight;
                        }

                        if (y + range < _gridHeight && grid[x2, y + range].CompareTo(float.MaxValue) != 0)
                        {
                            weight = upDirection ? ((grid[x2, y + range] - min) / delta) : ((max - grid[x2, y + range]) / delta);
                            total = total + (weight * grid[x2, y + range]);
                            sumWeights = sumWeights + weight;
                        }
                    }
                }
            }
            // Zero total weight, such as a ring lying entirely at min when weighting upward,
            // yields NaN and leaves the centre cell unchanged.
            if (sumWeights == 0f)
            {
                return float.NaN;
            }
            float avg = total / sumWeights;
            // Logs any average that falls outside the predecessor grid's range.
            if (avg > max || avg < min)
            {
                Console.WriteLine(max + " " + avg );
            }
            return avg;
        }

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        private void RaiseSmoothingUpdatedEvent(SmoothingEventArgs smoothingEventArgs)
        {
            if (SmoothingUpdatedEvent != null)
            {
                SmoothingUpdatedEvent(this, smoothingEventArgs);
            }
        }

        /// <summary>
        /// Cache of stored-form grids keyed by (window size, weight factor); several keys can share
        /// one array, as the size-1 entries do.
        /// </summary>
        public Dictionary<Tuple<int,double>, float[,]> SmoothedGridStore { get; set; }

        /// <summary>
        /// Returns a cached grid in raw form with null values restored; the key must already be
        /// present in the store.
        /// </summary>
        public double[,] GetSmoothedGridStore(Tuple<int, double> index)
        {
            return ConvertGrid(SmoothedGridStore[index]);
        }

        public RasterStore OriginalRasterstore { get; set; }

        public delegate void SmoothingUpdatedHandler(object sender, SmoothingEventArgs e);
        /// <summary>
        /// Raised for progress within a grid, at the start of each window size, and with 100
        /// percent when all queued work is done.
        /// </summary>
        public event SmoothingUpdatedHandler SmoothingUpdatedEvent;
    }

    /// <summary>
    /// Carries a status text and a percentage for SmoothingUpdatedEvent.
    /// </summary>
    public class SmoothingEventArgs : EventArgs
    {
        public SmoothingEventArgs(string activity, int percentCompleted)
        {
            Activity = activity;
            PercentCompleted = percentCompleted;
        }
        public string Activity { get; set; }
        public int PercentCompleted { get; set; }
    }

    public static class GeoRectangle
        {        
            /// <summary>
            /// Represents the smallest rectangle containing both parameter rectangles.
            /// </summary>
            public static Rect Union(Rect rect1, Rect rect2)
            {
                // If either rectangles are unbound, then the union is unbound.
                if (rect1.IsEmpty || rect2.IsEmpty)
                {
                    // An empty input gives an empty union rather than the other rectangle.
                    return Rect.Empty;
                }
                // find lower-left corner of new Rectangle
                double x = Math.Min(rect1.X, rect2.X);
                double y = Math.Min(rect1.Y, rect2.Y);

                // find upper-right corner of new Rectangle
                double xAndWidth = Math.Max(rect1.X + rect1.Width, rect2.X + rect2.Width);
                double yAndHeight = Math.Max(rect1.Y + rect1.Height, rect2.Y + rect2.Height);

                // The result spans from the smallest X and Y to the largest far edges; for
                // example, (0,0,2,2) and (1,1,3,3) give (0,0,4,4).
                return new Rect(x, y, xAndWidth - x, yAndHeight - y);
            }
            
            /// <summary>
            /// Represents the boundary of the intersection of the parameter geo rectangles.
            /// </summary>
            public static Rect Intersect(Rect rect1, Rect rect2)
            {
                // The result stays Empty unless the rectangles overlap with positive area; because
                // the comparisons are strict, rectangles that only share an edge give Empty.
                Rect ret = Rect.Empty;
                // Check for easy case of no intersection.

                if (rect1.X < rect2.X + rect2.Width &&
                        rect2.X < rect1.X + rect1.Width &&
                        rect1.Y < rect2.Y + rect2.Height &&
                        rect2.Y < rect1.Y + rect1.Height)
                // define new Rectangle
                {
                    // find bounds of the intersection
                    double leftFinal = Math.Max(rect1.X, rect2.X);
                    double topFinal = Math.Max(rect1.Y, rect2.Y);
                    double rightFinal = Math.Min(rect1.Right, rect2.Right);
                    // For example, (0,0,4,4) and (2,2,4,4) overlap in (2,2,2,2).
                    double bottomFinal = Math.Min(rect1.Y + rect1.Height, rect2.Y + rect2.Height);

                    // generate the rectangle
                    ret = new Rect(leftFinal, topFinal,
                        rightFinal - leftFinal, bottomFinal - topFinal);
                }
                return ret;
            }

            /// <summary>
            /// Determines whether any part of the contained rectangle lies within the container rectangle. 
            /// </summary>
            public static bool ContainsAnyPartOf(Rect container, Rect contained)
            {
                return container.IntersectsWith(contained);
            }

            /// <summary>
            /// Grows coordsReal about its centre until its width-to-height ratio matches size, so
            /// it can fill size without distortion; it never shrinks. Rect is a struct, so the
            /// caller's value is unchanged and the adjusted copy is returned.
            /// </summary>
            public static Rect MinimumSetDimensionBoundingCoordinates(Size size, Rect coordsReal)
            {
                if (!coordsReal.IsEmpty && size.Width > 0 && size.Height > 0)
                {       
                    // When size is relatively wider, the width is enlarged; otherwise the height
                    // is. For example, size 200x100 with rect (0,0,10,10) gives ratio 2 > 1, so
                    // the width becomes 20 and X moves to -5.
                    if ((size.Width / size.Height) > (coordsReal.Width / coordsReal.Height))
                    {
                        double originalWidth = coordsReal.Width;
                        coordsReal.Width = coordsReal.Height * (size.Width) / (size.Height);
                        coordsReal.X = coordsReal.X - (coordsReal.Width - originalWidth) / 2;
                    } 
                    else
                    {
                        var originalHeight = coordsReal.Height;
                        coordsReal.Height = coordsReal.Width * size.Height / size.Width;
                        // Here originalHeight minus the new height is zero or negative, so Y moves
                        // back by half the added height and the centre stays put.
                        coordsReal.Y = coordsReal.Y + (originalHeight - coordsReal.Height) / 2;
                    }

                }
                // Empty rectangles and non-positive sizes are returned unchanged.
                return coordsReal;
            }
        }

}
