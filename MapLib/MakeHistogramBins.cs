using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using CommonLib.HelperCode;

namespace MapLib
{
    /// <summary>
    /// Given a RasterStore, make a histogram that conveys how much of the raster contains 
    /// each cell value.
    /// </summary>
    public class MakeHistogramBins
    {
        /// <summary>
        /// Make the histogram bins
        /// </summary>
        public static ObservableCollection<HistogramBin> MakeBins(RasterStore rasterStore)
        {
            ObservableCollection<HistogramBin> bins;
            // The order matters. Indexed category data wins over a discrete color table, and plain
            // equal-width bins are the fallback.
            if(rasterStore.DataIndex != null && rasterStore.DataIndex.Count > 0)
            {
                bins = MakeIndexedBins(rasterStore);

            }
            else if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore))
            {
                // if more than 100 entries, to many to plot on histogram
                if (rasterStore.ColorTableList.Count > 100)
                {
                    // With binCountCanVary false, the count stays at 100 equal-width bins even
                    // when fewer distinct values occur.
                    bins = MakeBins(rasterStore, 100, false);
                }
                else
                {
                    bins = MakeBins(rasterStore, rasterStore.ColorTableList);
                }
            }
            else
            {
                bins = MakeBins(rasterStore, 45, false);
            }
            return bins;
        }

        /// <summary>
        /// Given a RasterStore, make a histogram of the values. Round the BinValue
        /// based on the range of the raster.
        /// @param RasterStore -- rasterStore to make the histogram from.
        /// @param numBins -- number of histogram bins to use.
        /// @param binCountCanVary -- if true and the number of unique data values in 
        /// the raster is less then numBins, then the number of bins will reduce
        /// to the number of unique data values.
        /// </summary>
        public static ObservableCollection<HistogramBin> MakeBins(RasterStore rasterStore, int numBins,
                                                                      bool binCountCanVary)
        {
            double[,] zarr = rasterStore.GetGrid();
            double yres = rasterStore.CellHeight;
            double xres = rasterStore.CellWidth;
            double pixelArea = yres * xres;
            DataStatistics stats = rasterStore.ZStatistics;
            int count = stats.Count;
            double sum = stats.Sum;
            double sum2 = stats.SumOfSquares;
            double minimum = stats.Minimum;
            double maximum = stats.Maximum;
            double range = stats.Range;

            // If all the values are the same then the number of bins can vary
            if (range == 0) binCountCanVary = true;

            // Count the number of rows and columns
            int numRows = zarr.GetLength(0);
            int numCols = zarr.GetLength(1);

            double nullValue = rasterStore.NullValue;

            bool useDataForBins = false;
            List<double> uniqueVals = new List<double>();

            // A zero range forces this path, giving one bin and avoiding the zero divisor in the
            // equal-width formula below. Null cells are left out of the distinct values.
            if(binCountCanVary)
            {
                HashSet<double> uniqueValues = new HashSet<double>();
                for(int row=0; row<numRows; row++)
                {
                    for(int col=0; col<numCols; col++)
                    {
                        if(zarr[row, col].CompareTo(nullValue) != 0 && !(uniqueValues.Contains(zarr[row,col])))
                            uniqueValues.Add(zarr[row,col]);
                    }
                }
                // Bins follow the data only when the distinct values fit within numBins. Otherwise
                // equal-width bins are kept.
                if (uniqueValues.Count <= numBins)
                {
                    numBins = uniqueValues.Count;
                    useDataForBins = true;
                    uniqueVals = new List<double>(uniqueValues);
                    uniqueVals.Sort();
                }
            }

            // Create a list of HistogramBins
            List<HistogramBin> bins = new List<HistogramBin>();
            for (int i = 0; i < numBins; i++)
            {
                bins.Add(new HistogramBin());
                if(useDataForBins)
                {
                    bins[i].BinValueActual = uniqueVals[i];
                    bins[i].BinValue = RoundBinValue(uniqueVals[i], range);
                }
                else
                {
                    // Each bin is labelled by its lower edge. With minimum 0, maximum 90 and 45
                    // bins, the edges are 0, 2, 4 and so on up to 88.
                    bins[i].BinValueActual = minimum + i * (maximum - minimum) / (numBins);
                    bins[i].BinValue = RoundBinValue(minimum + i * (maximum - minimum) / (numBins), range);
                }

                ByteColor bc = new ByteColor(255,0,0,0);
                if (rasterStore.ColorTableList == null || rasterStore.ColorTableList.Count == 0)
                {
                    // Continuous tables are looked up by an index from 1 to 255, computed as 1 +
                    // round(254 * (value - minimum) / range). A flat raster uses the middle index,
                    // 128.
                    int j = range == 0 ? 128 : 1 + Convert.ToInt32(254 * (bins[i].BinValueActual - minimum) / range);
                    bc = BitmapHelpers.MatchByteColorToContinuousColorTable(rasterStore.ContinuousColorTable, j);
                }
                else
                {
                    // Discrete tables are matched on the rounded BinValue.
                    bc = BitmapHelpers.MatchByteColorToDiscreteColorTable(rasterStore.ColorTableList, bins[i].BinValue);
                }
                bins[i].BinColor = new SolidColorBrush(Color.FromArgb(bc.A, bc.R, bc.G, bc.B));
            }

            // For each cell, find out which bin it belongs too. Add the valueAreaToTheBin.
            for (int row = 0; row < numRows; row++)
            {
                for (int col = 0; col < numCols; col++)
                {
                    // Only cells inside the statistics' range are counted, which leaves out the
                    // null value when it lies outside that range.
                    if (zarr[row, col] >= minimum && zarr[row, col] <= maximum)
                    {
                        double v = zarr[row, col];
                        int binInd = 0;

                        if(useDataForBins)
                        {
                            binInd = uniqueVals.IndexOf(v);
                        }
                        else
                        {
                            // A cell equal to the maximum gives numBins, one past the end, so it
                            // is clamped into the last bin. With 45 bins over 0 to 90, the value
                            // 90 goes to bin 44.
                            binInd = (int)Math.Min(Math.Floor(numBins * (v - minimum) / (maximum-minimum)), bins.Count - 1);
                        }
                        if (binInd < 0)
                            binInd = 0;
                        bins[binInd].BinArea += pixelArea;
                    }

                }
            }

            // For each bin update the AreaPercent
            for (int i = 0; i < numBins; i++)
            {
                // pixelArea cancels, so this is each bin's share of the counted cells. Because of
                // the 0.1 floor below, the percentages can add up to more than 100.
                bins[i].BinAreaPercent = 100.0 * bins[i].BinArea / (count * pixelArea);

                // hard to see things with an area smaller then 0.1%, call it 0.1%
                if (bins[i].BinAreaPercent < 0.1) bins[i].BinAreaPercent = 0.1;
            }

            return new ObservableCollection<HistogramBin>(bins);
        }

        /// <summary>
        /// Given a list of values, make a histogram of the values. Round the BinValue
        /// based on the range of the raster.
        /// @param List<double> -- list of values to make the histogram from.
        /// @param stats -- the DataStatistics of the list of values.
        /// @param continuousColorTables -- the continuous colortables.
        /// @param colorTableList -- the discrete colortables.
        /// @param pixelArea -- the area of a pixel. Needed to keep track of the area percentage per 
        /// histogram bin.
        /// @param numBins -- number of histogram bins to use.
        /// @param binCountCanVary -- if true and the number of unique data values in 
        /// the raster is less then numBins, then the number of bins will reduce
        /// to the number of unique data values.
        /// </summary>
        public static ObservableCollection<HistogramBin> MakeBins(List<double> values,
                                                                      DataStatistics stats,
                                                                      ContinuousColorTables continuousColorTables,
                                                                      List<DiscreteColorTableEntry> colortableList,
                                                                      double pixelArea,
                                                                      int numBins, bool binCountCanVary)
        {
            double sum = stats.Sum;
            double sum2 = stats.SumOfSquares;

            double minimum = stats.Minimum;
            double maximum = stats.Maximum;
            double range = stats.Range;


            Hashtable uniqueValues = new Hashtable();
            List<double> uniqueVals = new List<double>();
            // Occurrences are counted, but only the keys (the distinct values) are used below.
            for(int i=0; i<values.Count; i++)
            {
                if(uniqueValues.ContainsKey(values[i]))
                {
                    int count2 = (int)uniqueValues[values[i]];
                    count2++;
                    uniqueValues[values[i]] = count2;
                }
                else
                {
                    uniqueValues[values[i]] = 1;
                }
            }

            bool useDataForBins = false;
            // Unlike the raster overload, a zero range does not force binCountCanVary here.
            if (uniqueValues.Count <= numBins)
            {
                if (binCountCanVary)
                {
                    numBins = uniqueValues.Count;
                    useDataForBins = true;

                    IDictionaryEnumerator en = uniqueValues.GetEnumerator();
                    while (en.MoveNext())
                    {
                        uniqueVals.Add(Convert.ToDouble(en.Key));
                    }
                    uniqueVals.Sort();
                }
            }

            // Create a list of HistogramBins
            List<HistogramBin> bins = new List<HistogramBin>();
            for (int i = 0; i < numBins; i++)
            {
                bins.Add(new HistogramBin());
                if (useDataForBins)
                {
                    bins[i].BinValueActual = uniqueVals[i];
                    bins[i].BinValue = RoundBinValue(uniqueVals[i], range);
                }
                else
                {
                    bins[i].BinValueActual = minimum + i * (maximum - minimum) / (numBins);
                    bins[i].BinValue = RoundBinValue(minimum + i * (maximum - minimum) / (numBins), range);
                }

                if (colortableList == null || colortableList.Count == 0)
                {
                    ByteColor bc = new ByteColor(255, 0, 0, 0);
                    int j = range == 0 ? 128 : 1 + Convert.ToInt32(254 * (bins[i].BinValueActual - minimum) / range);
                    bc = BitmapHelpers.MatchByteColorToContinuousColorTable(continuousColorTables, j);
                    bins[i].BinColor = new SolidColorBrush(Color.FromArgb(bc.A, bc.R, bc.G, bc.B));
                }
                else
                {
                    // Discrete colors here are matched on the unrounded BinValueActual.
                    bins[i].BinColor = BitmapHelpers.MatchBrushToDiscreteColorTable(colortableList, bins[i].BinValueActual);
                }
            }

            // For each item, find out which bin it belongs too. Add the valueAreaToTheBin.
            for (int i = 0; i < values.Count; i++)
            {
                double v = values[i];
                int binInd = 0;

                if(useDataForBins)
                {
                    binInd = uniqueVals.IndexOf(v);
                }
                else
                {
                    binInd = (int)Math.Min(Math.Floor(numBins * (v - minimum) / (maximum - minimum)), bins.Count - 1);
                }
                
                if (binInd < 0) binInd = 0;
                bins[binInd].BinArea += pixelArea;
            }

            // For each bin update the AreaPercent
            for (int i = 0; i < numBins; i++)
            {
                // This is a share of the values given rather than of a statistics count; pixelArea
                // cancels.
                bins[i].BinAreaPercent = 100.0 * bins[i].BinArea / (values.Count * pixelArea);

                // hard to see things with an area smaller then 0.1%, call it 0.1%
                if (bins[i].BinAreaPercent < 0.1) bins[i].BinAreaPercent = 0.1;
            }

            return new ObservableCollection<HistogramBin>(bins);
        }

        /// <summary>
        /// Given a list of x,y points, make a histogram of the x values, and fill
        /// out the bins with the mean of the y values for that x value. 
        /// Round the BinValue based on the range of the data.
        /// @param points -- points to make the histogram from.
        /// @param numBins -- number of histogram bins you want to display.
        /// Output is MeanValueHistogramBin which is a class derived from HistogramBin.
        /// </summary>
        public static ObservableCollection<MeanValueHistogramBin> MakeBins(List<Point> points, int numBins)
        {
            List<double> listVals = new List<double>();
            foreach (Point p in points)
                listVals.Add(p.X);

            DataStatistics stats = StatsHelpers.GetStatisticsFromList(listVals);
            int count = stats.Count;
            double sum = stats.Sum;
            double sum2 = stats.SumOfSquares;

            double minimum = stats.Minimum;
            double maximum = stats.Maximum;
            double range = stats.Range;

            // Create a list of HistogramBins
            List<MeanValueHistogramBin> bins = new List<MeanValueHistogramBin>();
            // Bins are equal-width over the X values. Each gathers the Y values of its points
            // through AddValue and reports their mean.
            for (int i = 0; i < numBins; i++)
            {
                bins.Add(new MeanValueHistogramBin());

                bins[i].BinValueActual = minimum + i * (maximum - minimum) / (numBins);
                bins[i].BinValue = RoundBinValue(minimum + i * (maximum - minimum) / (numBins), stats.Range);
            }

            // For each item, find out which bin it belongs too. Add the valueAreaToTheBin.
            foreach (Point p in points)
            {
                // An X equal to the maximum is clamped into the last bin.
                int binInd = (int)Math.Min(Math.Floor(numBins * (p.X - minimum) / (maximum - minimum)), bins.Count - 1);
                if (binInd < 0) binInd = 0;
                bins[binInd].AddValue(p.Y);
            }

            return new ObservableCollection<MeanValueHistogramBin>(bins);
        }

        /// <summary>
        /// Given a list of x,y points, and a list of x bin ranges, make a histogram of the x values, and fill
        /// out the bins with the mean of the y values for that x value. 
        /// Round the BinValue based on the range of the data.
        /// @param points -- points to make the histogram from.
        /// @param classBoundList -- list of bin ranges. for discharge = Q2,Q5,Q10,Q25,Q50,Q100,Q500
        /// Output is MeanValueHistogramBin which is a class derived from HistogramBin.
        /// </summary>
        public static ObservableCollection<MeanValueHistogramBin> MakeBins(List<Point> points, List<Point> classBoundList)
        {
            // Each Point in classBoundList is an inclusive range from X to Y.
            List<double> listVals = new List<double>();
            foreach (Point p in points)
                listVals.Add(p.X);

            DataStatistics stats = StatsHelpers.GetStatisticsFromList(listVals);
            int count = stats.Count;

            double minimum = stats.Minimum;
            double maximum = stats.Maximum;

            // Create a list of HistogramBins
            List<MeanValueHistogramBin> bins = new List<MeanValueHistogramBin>();
            for(int i=0; i<classBoundList.Count; i++)
            {
                bins.Add(new MeanValueHistogramBin());
            }

            foreach(Point p in points)
            {
                for(int i=0; i<classBoundList.Count; i++)
                {
                    // A point goes to the first range that contains it, so overlapping ranges
                    // count it once. Points that fall in no range are dropped.
                    if (p.X >= classBoundList[i].X && p.X <= classBoundList[i].Y)
                    { 
                        bins[i].AddValue(p.Y); 
                        break; 
                    }
                }
            }

            // Set the binValueActual to the first value that falls within the class bound
            for(int i = 0; i < classBoundList.Count; i++)
            {
                // Open-ended ranges take the data minimum or maximum as their representative
                // value. For a closed range it is the first X in input order that falls inside,
                // not the smallest one. A range containing no X keeps the default value.
                if(classBoundList[i].X == double.NegativeInfinity)
                {
                    bins[i].BinValueActual = minimum;
                }
                else if(classBoundList[i].Y == double.PositiveInfinity)
                {
                    bins[i].BinValueActual = maximum;
                }
                else
                {
                    foreach(double p in listVals)
                    {
                        if (p >= classBoundList[i].X && p <= classBoundList[i].Y)
                        {
                            bins[i].BinValueActual = p;
                            break;
                        }
                    }
                }

                // each bin is just identified by its index 1,2,3,4 etc which corresponds to 
                // Q2,Q5,Q10,Q25,Q50,Q75,Q100 etc
                bins[i].BinValue = i+1;
            }

            return new ObservableCollection<MeanValueHistogramBin>(bins);
        }

        /// <summary>
        /// Given a list of x,y points, make a histogram of the x values, and fill
        /// out the bins with the mean of the y values for that x value. 
        /// Round the BinValue based on the range of the data.
        /// @param points -- points to make the histogram from.
        /// Output is MeanValueHistogramBin which is a class derived from HistogramBin.
        /// </summary>
        public static ObservableCollection<MeanValueHistogramBin> MakeBins(List<Point> points)
        {
            // There is one bin per distinct X, in ascending order, and each point finds its bin by
            // an exact X match.
            List<double> listVals = new List<double>();
            List<double> listUniqueVals = new List<double>();
            foreach (Point p in points)
            {
                listVals.Add(p.X);
                if(!listUniqueVals.Contains(p.X))
                    listUniqueVals.Add(p.X);
            }
            listUniqueVals.Sort();

            DataStatistics stats = StatsHelpers.GetStatisticsFromList(listVals);
            int count = stats.Count;

            double minimum = stats.Minimum;
            double maximum = stats.Maximum;

            // Create a list of HistogramBins
            List<MeanValueHistogramBin> bins = new List<MeanValueHistogramBin>();
            for(int i = 0; i < listUniqueVals.Count; i++)
            {
                bins.Add(new MeanValueHistogramBin());
                bins[i].BinValueActual = listUniqueVals[i];
                bins[i].BinValue = i+1; // BinValue goes from 1 to num
            }

            foreach(Point p in points)
            {
                bins[listUniqueVals.IndexOf(p.X)].AddValue(p.Y);
            }
            return new ObservableCollection<MeanValueHistogramBin>(bins);
        }

        #region Privates

        /// <summary>
        /// Given a colortablelist (discrete) return the index into that list for the passed in value.
        /// </summary>
        /// <param name="colorTableList">Discrete colortable list</param>
        /// <param name="val">Value to match with the colortable</param>
        /// <returns>Index into the list</returns>
        static int IndexOfColorTableEntry(List<DiscreteColorTableEntry> colorTableList, double val)
        {
            // Returns the first entry whose inclusive Minimum to Maximum range holds val. For a
            // value in no entry, the result is the last entry checked whose Maximum is at or below
            // it, but any later entry starting above the value resets the result to 0. With
            // ascending entries, a value above all entries maps to the last one and any other miss
            // maps to 0.
            int prevDec = 0;
            int count = 0;
            foreach (DiscreteColorTableEntry dcte in colorTableList)
            {
                if (val >= dcte.Minimum && val <= dcte.Maximum)
                {
                    return count;
                }
                if (val < dcte.Minimum)
                    prevDec = 0;
                else if (val >= dcte.Maximum)
                    prevDec = count;

                count++;
            }

            return prevDec;
        }

        /// <summary>
        /// Given a colortablelist (discrete), make a histogram of cell values in the rasterStore.
        /// @param colorTableList -- the discrete colortables.
        /// </summary>
        public static ObservableCollection<HistogramBin> MakeBins(RasterStore rasterStore, 
            List<DiscreteColorTableEntry> colorTableList)
        {
            double[,] zarr = rasterStore.GetGrid();
            double yres = rasterStore.CellHeight;
            double xres = rasterStore.CellWidth;
            double pixelArea = yres * xres;
            DataStatistics stats = rasterStore.ZStatistics;
            int count = stats.Count;
            double sum = stats.Sum;
            double sum2 = stats.SumOfSquares;

            double minimum = stats.Minimum;
            double maximum = stats.Maximum;
            double range = stats.Range;

            // Count the number of rows and columns
            int numRows = zarr.GetLength(0);
            int numCols = zarr.GetLength(1);

            double nullValue = rasterStore.NullValue;

            List<DiscreteColorTableEntry> trimEntryList = new List<DiscreteColorTableEntry>(colorTableList.Count);

            //handle negative infinity first
            if (colorTableList[0].Minimum == 0) colorTableList[0].Minimum = Double.NegativeInfinity;

            foreach (DiscreteColorTableEntry dcte in colorTableList)
            {
                // Only entries that overlap the data range get bins. Bins are built in the order
                // of trimEntryList, so an index into one is also an index into the other.
                if (dcte.Maximum >= minimum && dcte.Minimum <= maximum)
                    trimEntryList.Add(dcte);
            }

            List<HistogramBin> bins = new List<HistogramBin>(colorTableList.Count);

            foreach (DiscreteColorTableEntry dcte in trimEntryList)
            {
                HistogramBin bin = new HistogramBin();

                bin.BinColor = new SolidColorBrush(Color.FromArgb((byte)dcte.Opacity, (byte)dcte.Red, (byte)dcte.Green, (byte)dcte.Blue));

                // The representative value is the entry's midpoint after clipping to the data
                // range, which keeps open bounds finite. An entry from negative infinity to 10,
                // with a data minimum of 2, gives 6.
                if (dcte.Minimum < minimum)
                {
                    bin.BinValueActual = (minimum + dcte.Maximum) / 2;
                }
                else if (dcte.Maximum > maximum)
                {
                    bin.BinValueActual = (dcte.Minimum + maximum) / 2;
                }
                else
                {
                    bin.BinValueActual = (dcte.Minimum + dcte.Maximum) / 2;
                }

                bin.BinValue = RoundBinValue(bin.BinValueActual, range);

                bins.Add(bin);
            }

            for (int row = 0; row < numRows; row++)
            {
                for (int col = 0; col < numCols; col++)
                {
                    double val = zarr[row, col];
                    if (val >= minimum && val <= maximum)
                    {
                        int inx = IndexOfColorTableEntry(trimEntryList, val);
                        bins[inx].BinArea += pixelArea;
                    }
                }
            }

            // For each bin update the AreaPercent
            int numBins = bins.Count;
            for (int i = 0; i < numBins; i++)
            {
                bins[i].BinAreaPercent = 100.0 * bins[i].BinArea / (count * pixelArea);

                // hard to see things with an area smaller then 0.1%, call it 0.1%
                if (bins[i].BinAreaPercent < 0.1) bins[i].BinAreaPercent = 0.1;
            }

            return new ObservableCollection<HistogramBin>(bins);
        }

        /// <summary>
        /// Given a data catalog (indexed) dataset, make a histogram.
        /// </summary>
        /// <param name="rasterStore">rasterStore containing (indexed) data</param>
        /// <returns>ObservableCollection<HistogramBin></returns>
        public static ObservableCollection<HistogramBin> MakeIndexedBins(RasterStore rasterStore)
        {
            double[,] zarr = rasterStore.GetGrid();
            double yres = rasterStore.CellHeight;
            double xres = rasterStore.CellWidth;
            double pixelArea = yres * xres;
            DataStatistics stats = rasterStore.ZStatistics;
            int count = stats.Count;
            double sum = stats.Sum;
            double sum2 = stats.SumOfSquares;

            double minimum = stats.Minimum;
            double maximum = stats.Maximum;
            double range = stats.Range;
            int numBins = rasterStore.DataIndex.Count();

            // Count the number of rows and columns
            int numRows = zarr.GetLength(0);
            int numCols = zarr.GetLength(1);

            double nullValue = rasterStore.NullValue;

            Dictionary<int, int> numCellsPerIndex = new Dictionary<int, int>();

            List<int> indexes = new List<int>();
            // Each code in DataIndex, truncated to int, becomes one bin. A code repeated under two
            // names makes Dictionary.Add throw.
            foreach(KeyValuePair<string, double> kvp in rasterStore.DataIndex)
            {
                numCellsPerIndex.Add((int)kvp.Value, 0);
                indexes.Add((int)kvp.Value);
            }

            for(int row=0; row<numRows; row++)
            {
                for(int col=0; col<numCols; col++)
                {
                    if (zarr[row, col] >= minimum && zarr[row, col] <= maximum) 
                    {
                        // Every cell inside the data range must truncate to a listed code;
                        // otherwise this lookup throws KeyNotFoundException.
                        numCellsPerIndex[(int)zarr[row, col]]++;
                    }
                }
            }

            List<HistogramBin> bins = new List<HistogramBin>();

            for(int i = 0; i < numBins; i++)
            {
                bins.Add(new HistogramBin());
                bins[i].BinValueActual = indexes[i];
                bins[i].BinValue = indexes[i];
                bins[i].BinArea = numCellsPerIndex[indexes[i]] * pixelArea;
                // The title is the first name mapped to this code.
                bins[i].BinTitle = rasterStore.DataIndex.Where(di => di.Value == indexes[i]).FirstOrDefault().Key;

                ByteColor bc = new ByteColor(255, 0, 0, 0);
                if (rasterStore.ColorTableList == null || rasterStore.ColorTableList.Count == 0)
                {
                    int j = range == 0 ? 128 : 1 + Convert.ToInt32(254 * (bins[i].BinValueActual - minimum) / range);
                    bc = BitmapHelpers.MatchByteColorToContinuousColorTable(rasterStore.ContinuousColorTable, j);
                }
                else
                {
                    bc = BitmapHelpers.MatchByteColorToDiscreteColorTable(rasterStore.ColorTableList, bins[i].BinValue);
                }
                bins[i].BinColor = new SolidColorBrush(Color.FromArgb(bc.A, bc.R, bc.G, bc.B));
            }

            // For each bin update the AreaPercent
            for (int i = 0; i < numBins; i++)
            {
                bins[i].BinAreaPercent = 100.0 * bins[i].BinArea / (count * pixelArea);

                // hard to see things with an area smaller then 0.1%, call it 0.1%
                if (bins[i].BinAreaPercent < 0.1) bins[i].BinAreaPercent = 0.1;
            }

            return new ObservableCollection<HistogramBin>(bins);

        }

        /// <summary>
        /// Round value based on range input
        /// </summary>
        static double RoundBinValue(double val, double range)
        {
            // Wider ranges get fewer decimals. A range above 100 rounds to whole numbers, above 10
            // to 1 decimal, above 1 to 2, and otherwise to 3. Math.Round here rounds midpoints to
            // even, so 2.5 becomes 2.
            if (range > 100) val = Math.Round(val, 0);
            else if (range > 10) val = Math.Round(val, 1);
            else if (range > 1) val = Math.Round(val, 2);
            else val = Math.Round(val, 3);

            return val;
        }
        #endregion

        /// <summary>
        /// Creates a copy of the obeservable collection of bins passed in. Use this only with Legend bins
        /// and fills the bins with the values passed in.
        /// </summary>
        /// <param name="bins">bins to fill</param>
        /// <param name="listOfValues">list of data values (unclassified)</param>
        /// <param name="pixelArea">unit area, which if multiplied by the number of value will give the total area of that value</param>
        /// <returns>ObservableCollection<HistogramBin> souped up version of the passed in collection of bins</returns>
        public static ObservableCollection<HistogramBin> CopyAndFillExistingDataLegendBins(
            ObservableCollection<HistogramBin> bins, List<double> listOfValues, double pixelArea)
        {
            // 1. Copy them
            List<HistogramBin> copiedBins = new List<HistogramBin>();

            foreach(HistogramBin bin in bins)
            {
                // The copies start with zero area, and the original bins are not changed.
                copiedBins.Add(new HistogramBin(bin.BinValue, bin.BinColor, 0) { BinTitle=bin.BinTitle, BinValueActual = bin.BinValueActual});
            }

            // 2. Fill then
            foreach(double val in listOfValues)
            {
                // Each value goes to the bin with the nearest rounded BinValue, and on a tie the
                // earlier bin wins. At least one bin is needed.
                double minDistance = copiedBins.Min(x => Math.Abs(x.BinValue - val));
                HistogramBin bin = copiedBins.First(x => Math.Abs(x.BinValue - val) == minDistance);
                bin.BinArea = bin.BinArea + pixelArea;
            }

            // 3. Fill the percents
            foreach(HistogramBin bin in copiedBins)
            {
                // There is no 0.1 floor here, unlike in the other builders.
                bin.BinAreaPercent = 100.0 * bin.BinArea / (listOfValues.Count * pixelArea);
            }

            return new ObservableCollection<HistogramBin>(copiedBins);
        }

        /// <summary>
        /// Returns the mode value for the histogram region with the highest count percentage
        /// </summary>
        public static string GetModeFromHistogramBins(ObservableCollection<HistogramBin> bins, RasterStore rasterStore)
        {
            string sLabel, sAssignValue;

            // On equal percentages the earlier bin wins, since OrderByDescending keeps ties in
            // their original order. An empty collection throws.
            HistogramBin bin = bins.OrderByDescending(x => x.BinAreaPercent).First();
            sLabel = string.Empty;
            sAssignValue = string.Empty;

            // For rasters that are non indexed, we want to get the units on the data. For values in terms of time units (seconds, hours, days etc)
            // the raster value is stored in seconds, but should be presented in hours etc based on the raster.DataUnits and the magnitude of the 
            // value. For example 1000 s is close to 17 minutes or 17*60 s = 1020 s which is < 1% change in a value, so we choose minutes as the 
            // appropriate display value.
            if (rasterStore.DataIndex != null && rasterStore.DataIndex.Count > 0)
            {
                // If no name maps to the bin's value, the null Key of the default pair is
                // returned.
                sAssignValue = rasterStore.DataIndex.FirstOrDefault(k => k.Value == bin.BinValueActual).Key;
            }
            else
            {
                sAssignValue = Math.Round(RasterMorphs.GetRasterValueConvertedToSelectedUnits(bin.BinValueActual, rasterStore.DataUnits, ref sLabel), 2) + sLabel;

            }

            return sAssignValue;
        }
    }
}
