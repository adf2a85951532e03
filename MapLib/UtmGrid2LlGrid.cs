/*
 * Resamples values laid out on a regular UTM grid, or given as scattered UTM points, into a
 * regular longitude/latitude grid. A CreateGrid call does the whole job. It stores each value
 * keyed by its UTM position. It converts every point to lon/lat, inserting the point's index into
 * a 2-D tree and widening the lon/lat bounds as it goes. It derives a lon/lat cell size from one
 * UTM cell step at the extent's centre. Finally it fills LlGrid, either by finding a source point
 * near every node or by dropping each converted point into its nearest node. The grid builders
 * read the instance fields that call fills, so CreateGrid must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TwoDTree.Double;
using CommonLib.HelperCode;

namespace MapLib
{
    public class UtmGrid2LlGrid
    {
        public delegate void ProgressHandler(object sender, int progress);
        public event ProgressHandler ProgressEvent;
        /// <summary>
        /// Cache mapping each lon/lat grid node, compared by exact Point equality, to the UTM
        /// source point chosen for it, or to null when no source point lay within one cell.
        /// </summary>
        public Hashtable XY2LlHashtable
        {
            get { return _xY2LlHashtable; }
            set { _xY2LlHashtable = value; }
        }
        CommonLib.HelperCode.CoordinateConversion cCon = new CoordinateConversion();
        private string UtmZone = string.Empty;
        private List<double> ZPointList;
        private List<Point> XYPointList;
        private List<Point> LlPointList;
        private TwoDTree<double> _twoDTree = new TwoDTree<double>();
        private Hashtable XY2ZHashtable = new Hashtable();
        private Hashtable _xY2LlHashtable = new Hashtable();
        public double LlCellsize;
        public double MinLon = System.Double.PositiveInfinity;
        public double MinLat = System.Double.PositiveInfinity;
        public double MaxLon = System.Double.NegativeInfinity;
        public double MaxLat = System.Double.NegativeInfinity;
        /// <summary>
        /// Indexed [longitude column, latitude row]; row 0 is the northernmost latitude and cells
        /// without data hold NaN.
        /// </summary>
        public double[,] LlGrid;

        public UtmGrid2LlGrid()
        {

        }

        /// <summary>
        /// Flattens a UTM value array into parallel point and value lists, skipping NaN cells.
        /// Index i steps east from minX and index j steps south from maxY, so for cellsize 10 the
        /// cell [2,3] becomes (minX+20, maxY-30).
        /// </summary>
        public void CreateGrid(double[,] zValueArray, double minX, double minY, double maxX, double maxY, double cellsize, string utmZone, bool accurate)
        {
            List<System.Windows.Point> xYPointList = new List<System.Windows.Point>();
            List<double> zPointList = new List<double>();
            int maxXPoints = zValueArray.GetLength(0);
            int maxYPoints = zValueArray.GetLength(1);
            for (int i = 0; i < maxXPoints; i++)
            {
                for (int j = 0; j < maxYPoints; j++)
                {
                    if (!System.Double.IsNaN(zValueArray[i, j]))
                    {
                        xYPointList.Add(new System.Windows.Point(minX + i * cellsize, maxY - (j) * cellsize));
                        zPointList.Add(zValueArray[i, j]);
                    }
                } 				
			}
            CreateGrid(xYPointList, zPointList, minX, minY, maxX, maxY, cellsize, utmZone, accurate);
        }

        /// <summary>
        /// zPointList and xYPointList are parallel, so entry i of one belongs to entry i of the
        /// other. Hashtable.Add throws if two points share a UTM position.
        /// </summary>
        public void CreateGrid(List<System.Windows.Point> xYPointList, List<double> zPointList, double minX, double minY, double maxX, double maxY, double cellsize, string utmZone, bool accurate)
        {
            UtmZone = utmZone;
            ZPointList = zPointList;
            XYPointList = xYPointList;
            for (int i = 0; i < ZPointList.Count; i++)
            {
                XY2ZHashtable.Add(XYPointList[i], ZPointList[i]);
            }
            ConvertUtm2Ll(xYPointList);
            // The cell size is measured only at the centre of the UTM extent, for example at
            // (minX+500, minY+500) for a 1000 m square.
            LlCellsize = ApproximateLlCellSize(minX + (maxX - minX) / 2, minY + (maxY - minY) / 2, cellsize, accurate);
            if (accurate)
            {
                LlGrid = CreateLlGridAccurate();
            }
            else
            {
                LlGrid = CreateLlGridQuick();
            }
        }

        /// <summary>
        /// Converts the centre point and the point one cell north-east of it, then compares the two
        /// in degrees. Accurate mode averages the latitude and longitude differences. Quick mode
        /// uses 1.5 times the longitude difference, so a 0.0001° step gives 0.00015°.
        /// </summary>
        private double ApproximateLlCellSize(double meanX, double meanY, double cellsize, bool accurate)
        {
            double utmX1 = meanX;
            double utmY1 = meanY;
            double utmX2 = meanX + cellsize;
            double utmY2 = meanY + cellsize;
            double lon1 = meanX;
            double lat1 = meanY;
            double lon2 = utmX2;
            double lat2 = utmY2;
            // The converter takes northing before easting, which is why Y is passed ahead of X
            // here.
            cCon.iUTM2LatLon(utmY1, utmX1, UtmZone, ref lat1, ref lon1);
            cCon.iUTM2LatLon(utmY2, utmX2, UtmZone, ref lat2, ref lon2);
            if (accurate)
            {
                return (System.Math.Abs(lat2 - lat1) + System.Math.Abs(lon2 - lon1)) / 2;
            }
            return 1.5 * System.Math.Abs(lon2 - lon1);
        }

        private void ConvertUtm2Ll(List<Point> xYPointList)
        {
            LlPointList = new List<Point>();
            for (int i = 0; i < xYPointList.Count; i++)
            {
                double lat = 0;
                double lon = 0;
                Point point = xYPointList[i];
                cCon.iUTM2LatLon(point.Y, point.X, UtmZone, ref lat, ref lon);
                LlPointList.Add(new Point(lon, lat));
                // The tree stores the list index rather than the point, so a range hit can be
                // mapped back to XYPointList and ZPointList.
                _twoDTree.Insert(lon, lat, i);
                if (lat < MinLat) { MinLat = lat; }
                if (lat > MaxLat) { MaxLat = lat; }
                if (lon < MinLon) { MinLon = lon; }
                if (lon > MaxLon) { MaxLon = lon; }
            }
        }

        private double[,] CreateLlGridAccurate()
        {
            // The node count per axis is the rounded extent in cells plus one. An extent of 0.01°
            // with 0.0025° cells gives 4 + 1 = 5 nodes.
            int lonMaxPointIndex = 1 + System.Convert.ToInt32(System.Math.Round((MaxLon - MinLon) / LlCellsize, 0));
            int latMaxPointIndex = 1 + System.Convert.ToInt32(System.Math.Round((MaxLat - MinLat) / LlCellsize, 0));
            double[,] grid = new double[lonMaxPointIndex, latMaxPointIndex];

            int maxProgress = lonMaxPointIndex * latMaxPointIndex;
            int oldProgress = 0;
            int progress = 0;
            for (int i = 0; i < lonMaxPointIndex; i++)
            {
                for (int j = 0; j < latMaxPointIndex; j++)
                {
                    Point pA = new Point(MinLon + i * LlCellsize, MinLat + j * LlCellsize);
                    if (!XY2LlHashtable.ContainsKey(pA))
                    {
                        // Searches a square of plus or minus one cell around the node and uses the
                        // first index returned. An empty result is cached as null, so the node
                        // becomes NaN.
                        double[] nn = _twoDTree.Range(pA.X - LlCellsize, pA.Y - LlCellsize, pA.X + LlCellsize, pA.Y + LlCellsize);
                        if (nn.Length == 0)
                        {
                            XY2LlHashtable.Add(pA, null);
                        }
                        else
                        {
                            XY2LlHashtable.Add(pA, XYPointList[System.Convert.ToInt32(nn[0])]);
                        }
                    }
                    if (XY2LlHashtable[pA] != null)
                    {
                        if (XY2ZHashtable.Contains(XY2LlHashtable[pA]))
                        {
							// The latitude index is flipped so that increasing j, which moves
							// north, fills rows from the bottom up.
							grid[i, latMaxPointIndex - j - 1] = (double)XY2ZHashtable[XY2LlHashtable[pA]];
						}
						else
						{
							grid[i, latMaxPointIndex - j - 1] = System.Double.NaN;
						}
                    }
                    else 
                    {
                        grid[i, latMaxPointIndex - j - 1] = System.Double.NaN;
                    }
                    // This is integer percent completion, and the event is raised only when the
                    // whole percentage grows. A 10 by 10 grid therefore reports at most once per
                    // node.
                    progress = 100 * (i * latMaxPointIndex + j) / maxProgress;
                    if (progress > oldProgress)
                    {
                        oldProgress = progress;
                        if (ProgressEvent != null)
                        {
                            ProgressEvent(this, oldProgress);
                        }
                    }
                }
            }
            return grid;
        }

        private double[,] CreateLlGridQuick()
        {
            int lonMaxPointIndex = 1 + System.Convert.ToInt32(System.Math.Round((MaxLon - MinLon) / LlCellsize, 0));
            int latMaxPointIndex = 1 + System.Convert.ToInt32(System.Math.Round((MaxLat - MinLat) / LlCellsize, 0));
            double[,] grid = new double[lonMaxPointIndex, latMaxPointIndex];
            for (int i = 0; i < lonMaxPointIndex; i++)
            {
                for (int j = 0; j < latMaxPointIndex; j++)
                {
                    grid[i, j] = System.Double.NaN;
                }
            }
            for (int i = 0; i < LlPointList.Count; i++)
            {
                // The column comes from the distance to MinLon and the row from the distance to
                // MaxLat, so north is row 0. Rounding cannot exceed the array size because every
                // point lies inside the bounds. When several points round to one node, the later
                // point's value overwrites the earlier one.
                grid[System.Convert.ToInt32(System.Math.Round((LlPointList[i].X - MinLon) / LlCellsize, 0)), System.Convert.ToInt32(System.Math.Round((MaxLat - LlPointList[i].Y) / LlCellsize, 0))] = ZPointList[i];
            }
            return grid;
            
		}

        /// <summary>
        /// Returns the squared Euclidean distance between the two points without taking a square
        /// root.
        /// </summary>
        private double distanceSquared(Point point1, Point point2)
        {
            return (point2.X - point1.X) * (point2.X - point1.X) + (point2.Y - point1.Y) * (point2.Y - point1.Y);
        }

    }
}
