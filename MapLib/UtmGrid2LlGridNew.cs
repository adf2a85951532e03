using System;
using System.Linq;
using System.Windows;
using CommonLib.HelperCode;



namespace MapLib
{
    /// <summary>
    /// Resamples a UTM raster onto a grid of equal-sized cells spanning the converted extents,
    /// taking each cell's value from the UTM cell under its centre.
    /// </summary>
    public class UtmGrid2LlGridNew
    {
        public double LlCellsize;


        public double[,] LlGrid;
        /// <summary>
        /// The four extent properties read _extents, which only CreateGrid sets; before that call
        /// they throw NullReferenceException.
        /// </summary>
        public double MinLon 
        {
            get { return _extents.Item1.X;}
        }
        public double MinLat 
        {
            get { return _extents.Item1.Y;}
        }
        public double MaxLon
        {
            get { return _extents.Item2.X;}
        }
        public double MaxLat 
        {
            get { return _extents.Item2.Y;}
        }
        private Tuple<Point,Point> _extents;

        public void CreateGrid(RasterStore rasterStore, bool accurate)
        {
            // FillLlGridAccurate drops the last character of this string to parse the zone number,
            // so UTMNS must be exactly one character and UTMZone numeric.
            string utmZone = string.Concat(rasterStore.UTMZone, rasterStore.UTMNS);
            Rect envelope = rasterStore.Envelope;
            double utmCellsize = rasterStore.CellWidth;
            double nullValue = rasterStore.NullValue;
            double[,] utmGrid = rasterStore.GetGrid();
            CreateGrid(utmGrid, nullValue, utmCellsize, envelope, utmZone, accurate);
        }
       
        //* Create a rectangular grid of latitudes and longitudes from a 
        //* PADUS utm grid.  Uses the UTMGrid2LL grid array.  Instead of looking up each 
        //* lat lon, it calculates the approximate cell size of the llgrid and buils an empty grid.  to fill the LL grid, it
        //* grabs the first lat lon of the proper cell size, calculates its respective UTM coordinates, and examines
        //* the five corners of the rectanglular UTM coordinates (essentially a rough heuristic for checking for 
        //* crossing UTM Zones)*/
        public void CreateGrid(double[,] utmGrid, double nullValue, double cellSize, Rect envelope, string utmZone, bool accurate)
        {
            // Order matters: the extents size the blank grid, and CreateBlankLlGrid sets
            // LlCellsize, which the fill step reads for every cell centre.
            _extents = FindLlExtents(envelope, utmZone);
            double[,] emptyLlGrid = CreateBlankLlGrid(envelope, utmZone, cellSize, _extents, accurate);
            LlGrid = FillLlGrid(utmGrid, nullValue, envelope, utmZone, emptyLlGrid, _extents, accurate);
        }

        /// <summary>
        /// Look at the corners of the UTM Envelope, convert them to Lat Lon, and 
        /// create an Lat Lon envelope from them (i.e., grab the smallest Lat and 
        /// Lon, and the largest Lat and Lon)
        /// </summary>
        /// <param name="envelope">The envelope of the UTM Raster calculated by CCA</param>
        /// <param name="zone">The UTM zone the raster corresponds to</param>
        /// <returns></returns>
        private Tuple<Point,Point> FindLlExtents(Rect envelope, string zone)
        {
            // Starting from the infinities lets the first converted corner set both the minimum
            // and the maximum.
            double minLat = double.PositiveInfinity;
            double minLon = double.PositiveInfinity;
            double maxLat = double.NegativeInfinity;
            double maxLon = double.NegativeInfinity;

                double mylon = 0, mylat = 0, ux1, uy1, ux2, uy2, uxmax, uymax, uxmin, uymin;

                ux1 = envelope.X;
                uy1 = envelope.Y;
                ux2 = envelope.X + envelope.Width;
                uy2 = envelope.Y + envelope.Height;
                
                uxmin = Math.Min(ux1, ux2);
                uymin = Math.Min(uy1, uy2);
                uxmax = Math.Max(ux1, ux2);
                uymax = Math.Max(uy1, uy2);

          
                // Only the four envelope corners are converted; points along the edges between
                // them are not sampled.
                cCon.iUTM2LatLon(uymax, uxmin, zone, ref mylat, ref mylon);

                /*say min has not been set*/
                if (minLon > mylat)
                    minLon = mylat;

                /*say max has not been set*/
                if (maxLon < mylat)
                    maxLon = mylat;

                /*say min has not been set*/
                if (minLat > mylon)
                    minLat = mylon;

                /*say max has not been set*/
                if (maxLat < mylon)
                    maxLat = mylon;

                cCon.iUTM2LatLon(uymax, uxmax, zone, ref mylat, ref mylon);
 /*say min has not been set*/
                if (minLon > mylat)
                    minLon = mylat;

                /*say max has not been set*/
                if (maxLon < mylat)
                    maxLon = mylat;

                /*say min has not been set*/
                if (minLat > mylon)
                    minLat = mylon;

                /*say max has not been set*/
                if (maxLat < mylon)
                    maxLat = mylon;

                cCon.iUTM2LatLon(uymin, uxmin, zone, ref mylat, ref mylon);

                /*say min has not been set*/
                if (minLon > mylat)
                    minLon = mylat;

                /*say max has not been set*/
                if (maxLon < mylat)
                    maxLon = mylat;

                /*say min has not been set*/
                if (minLat > mylon)
                    minLat = mylon;

                /*say max has not been set*/
                if (maxLat < mylon)
                    maxLat = mylon;

                cCon.iUTM2LatLon(uymin, uxmax, zone, ref mylat, ref mylon);

                /*say min has not been set*/
                if (minLon > mylat)
                    minLon = mylat;

                /*say max has not been set*/
                if (maxLon < mylat)
                    maxLon = mylat;

                /*say min has not been set*/
                if (minLat > mylon)
                    minLat = mylon;

                /*say max has not been set*/
                if (maxLat < mylon)
                    maxLat = mylon;

            // Item1 holds the minima and Item2 the maxima; the public Min/Max properties read
            // their X and Y.
            return new Tuple<Point, Point> (new Point(minLat, minLon), new Point(maxLat, maxLon));
        }

        /// <summary>
        /// Create an empty grid dimensioned in x y per the approximated cell size of a NAD83 Lat/Lon grid with 
        /// roughly equal cells to that roughly implied by the source grid's UTMZone, envelope, and cell size (i.e.,
        /// while making sure to take into account that areas at the south and eastern margins of a UTM raster will 
        /// likely be smaller - GuessResolution, which is returned as LLGridSize)
        /// </summary>
        /// <returns>An x y dimensioned grid of bytes with empty values</returns>
        private double[,] CreateBlankLlGrid(Rect envelope, string utmZone, double cellSize, Tuple<Point,Point> extents, bool accurate)
        {
            //LLCellsize becomes the approximate, rough cell size
            LlCellsize = ApproximateLlCellSize(envelope, utmZone, cellSize, accurate);

            //add one to the ll grid size to make sure the fill algorithm doesn't run out of space
            int llx = 1 + (System.Convert.ToInt32((Math.Round((extents.Item2.X - extents.Item1.X) / LlCellsize, 0))));
            // The span divided by the cell size is rounded, and one is added, e.g. a span of 0.5
            // with LlCellsize 0.01 gives 50 + 1 = 51 cells.
            int lly = 1 + (System.Convert.ToInt32((Math.Round((extents.Item2.Y - extents.Item1.Y) / LlCellsize, 0))));
            return new double[llx, lly];
        }


        /// <summary>
        /// Converts the envelope centre and the point one UTM cell to the north-east, and measures
        /// how far apart they land.
        /// </summary>
        private double ApproximateLlCellSize(Rect envelope, string utmZone, double cellSize, bool accurate)
        {
            double xx = envelope.X + envelope.Width / 2;
            double yy = envelope.Y + envelope.Height / 2;
            double xx1 = xx + cellSize;
            double yy1 = yy + cellSize;
            double ux1 = xx;
            double uy1 = yy;
            double ux2 = xx1;
            double uy2 = yy1;
            // The UTM values preset in ux1, uy1, ux2 and uy2 are overwritten through the ref
            // outputs.
            cCon.iUTM2LatLon(yy, xx, utmZone, ref uy1, ref ux1);
            cCon.iUTM2LatLon(yy1, xx1, utmZone, ref uy2, ref ux2);

            // Accurate averages both differences, e.g. 0.0003 and 0.0004 give 0.00035; otherwise
            // 1.5 times the ux difference, 0.0004 giving 0.0006.
            if (accurate)
                return (Math.Abs(uy2 - uy1) + Math.Abs(ux2 - ux1)) / 2;
            else
                return 1.5 * Math.Abs(ux2 - ux1);
        }

        
        /// <summary>
        /// Approximation of a latitude/longitude grid from a source utm by creating a blank latitude/longitude grid 
        /// of an approximated equal cell size - i.e., as calculated in the GuessResolution routine - than converting
        /// the center latitude/longitude for each grid cell back to utm, checking for bounds errors, then filling
        /// the grid with the value located at the cell center.  The variability in the estimated value versus the 
        /// value that could have been calculated has not been approximated, but it is most likely a function of the
        /// UTM cell size over diagonals.  The returned grid size and latlon envelope are indeterminant.  The latlon
        /// envelope is that which was originally passed.
        /// </summary>
        /// <param name="utmGrid">The utm grid to convert to latitude/longitude</param>
        /// <param name="nullValue">The nullvalue of the utm grid</param>
        /// <param name="envelope">The utm envelope of the utm grid</param>
        /// <param name="utmZone">The utm zone of the utm grid</param>
        /// <param name="emptyGrid"> The grid of blank values to fill with latitude/longitude values</param>
        /// <param name="extents">MinLon, MinLat, MaxLon, MaxLatof the new latitude/longitude grid</param>
        /// <returns>A latitude/longitude grid</returns>
        private double[,] FillLlGrid(double[,] utmGrid, double nullValue, 
            Rect envelope, string utmZone, double[,] emptyGrid, Tuple<Point,Point> extents, bool accurate)
        {
            if (accurate)
            {
                emptyGrid =  FillLlGridAccurate(utmGrid, nullValue, envelope, utmZone, emptyGrid, extents);
            }
            else
            {
                emptyGrid = FillLlGridAccurate(utmGrid, nullValue, envelope, utmZone, emptyGrid, extents);
            }
            return emptyGrid;
        }

        private double[,] FillLlGridAccurate(double[,] utmGrid, double nullValue, Rect envelope, string utmZone, double[,] emptyGrid, 
            Tuple<Point,Point> extents)
        {
            double lat, lon;
            double ux1 = 0;
            double uy1 = 0;
            // The converter's zone stays set after this call and applies to every later conversion
            // through cCon.
            cCon.UTMZone = Convert.ToInt32(utmZone.Substring(0, utmZone.Length - 1));
            double zValue;
            //Envelope dimensions in local coordinates
            double ux2 = envelope.Width;
            double uy2 = envelope.Height;
            // Top edge of the envelope; raster rows are counted downward from here.
            double dummSy = envelope.Y + envelope.Height;
            int llGridY = emptyGrid.GetLength(1);
            int llGridX = emptyGrid.GetLength(0);
            // Despite the names, utmGridY is the first dimension, indexed by easting, and utmGridX
            // the second, indexed by rows counted from the top.
            int utmGridX = utmGrid.GetLength(1);
            int utmGridY = utmGrid.GetLength(0);
            //Start in UL corner, go southeast
            for (int y = 0; y < llGridY; y++) //y is actually x in our grid
            {
                for (int x = 0; x < llGridX; x++)
                {
                    int utmX;
                    int utmY;
                    //Add xmin to get "real" supplied envelope coordinates based upon raster grid.  Y's min is done below.
                    lat = extents.Item2.Y - y * LlCellsize - LlCellsize / 2;
                    lon = extents.Item1.X + x * LlCellsize + LlCellsize / 2; //yy is actually x in our grid.
                    // utmZone is passed by ref, so a value written back by the converter is used
                    // for every later cell.
                    cCon.iLatLon2UTM(lat, lon, ref uy1, ref ux1, ref utmZone);
                    /*within utm rect?*/
                    if ((ux1 - envelope.X < 0) || (uy1 - envelope.Y < 0) ||
                        (ux1 > envelope.X + envelope.Width) || (uy1 > envelope.Y + envelope.Height))
                    {
                        // Cell centres outside the envelope take nullValue; the envelope edges
                        // themselves count as inside.
                        zValue = nullValue;
                    }
                    else
                    {
                        // Example: first dimension 1000, width 30000 and an offset of 15015 give
                        // floor(500.5) = 500.
                        utmX = Convert.ToInt32(Math.Floor(utmGridY * (ux1 - envelope.X) / ux2));
                        utmY = Convert.ToInt32(Math.Floor(utmGridX * (dummSy - uy1) / uy2));
                        //Hack to prevent errors when the raster is exactly the size of a single utm zone, so that the final x and y will round down below zero.
                        if (utmX > utmGridY - 1)
                        {
                            // A point exactly on the east edge gives a ratio of 1, so the index
                            // equals the length and is clamped to the last column.
                            utmX = utmGridY - 1;
                        }
                        if (utmY > utmGridX - 1)
                        {
                            // A point exactly on the bottom edge gives an index equal to the
                            // length and is clamped to the last row.
                            utmY = utmGridX - 1;
                        }
                        zValue = utmGrid[utmX, utmY];
                    }
                    // The blank grid is filled in place, and the same array is returned.
                    emptyGrid[x, y] = zValue;
                }
            }
            return emptyGrid;
        }


        private void FillLlGridQuick(RasterStore rasterStore)
        {
            for (int i = 0; i < LlGrid.GetLength(0); i++)
            {
                for (int j = 0; j < LlGrid.GetLength(1); j++)
                {

                }
            }
        }

        /// <summary>
        /// Shared by all conversions in this instance, so the zone set in FillLlGridAccurate
        /// carries over to later calls.
        /// </summary>
        private CoordinateConversion cCon = new CoordinateConversion();

        string UtmZone = string.Empty;
    }
}
