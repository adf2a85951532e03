using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using CommonLib.HelperCode;

namespace MapLib
{
    /// <summary>
    /// Colour tables of rasters. A continuous table has 256 entries: entry 0 is kept for null cells,
    /// entries 1..255 run from the minimum to the maximum value.
    /// </summary>
    public static class ColorTablesLib
    {
        /// <summary>
        /// True when the discrete table has at least one entry with a value range (not all limits zero).
        /// </summary>
        public static bool DiscreteColorTablesContainValues(List<DiscreteColorTableEntry> colorTableList)
        {
            // An entry whose Minimum and Maximum are both zero counts as empty. A null or empty
            // list gives false.
            return colorTableList != null && colorTableList.Any(entry => entry.Minimum != 0 || entry.Maximum != 0);
        }

        /// <summary>
        /// True when the raster is to be drawn with its discrete (thematic) colour table.
        /// </summary>
        public static bool DiscreteColorTablesAreValid(RasterStore rasterStore)
        {
            return rasterStore != null && rasterStore.ColorTableList != null && rasterStore.ColorTableList.Count > 0
                   && DiscreteColorTablesContainValues(rasterStore.ColorTableList);
        }

        public static ContinuousColorTables CreateContinuousColorTablesFromColorTableList(RasterStore rasterStore)
        {
            return CreateContinuousColorTablesFromColorTableList(rasterStore.ZStatistics, rasterStore.ColorTableList);
        }

        public static ContinuousColorTables CreateContinuousColorTablesFromColorTableList(DataStatistics stats, List<DiscreteColorTableEntry> colorTableList)
        {
            return CreateContinuousColorTablesFromColorTableList(stats.Minimum, stats.Maximum, colorTableList);
        }

        /// <summary>
        /// Samples the discrete table at 255 values from min to max; double.MinValue / double.MaxValue stand for the table's own limits.
        /// </summary>
        public static ContinuousColorTables CreateContinuousColorTablesFromColorTableList(double min, double max, List<DiscreteColorTableEntry> colorTableList)
        {
            // double.MinValue and double.MaxValue are sentinels meaning "take the limit from the
            // table". With an empty list, the LINQ Min/Max calls throw InvalidOperationException.
            if (min == double.MinValue)
            {
                min = colorTableList.Min(entry => entry.Minimum);
            }
            if (max == double.MaxValue)
            {
                max = colorTableList.Max(entry => entry.Maximum);
            }
            ContinuousColorTables table = new ContinuousColorTables();
            // Entry 0 is never written here; it stays reserved for null cells. Entry i samples min
            // + (max - min)(i - 1)/254, so i = 1 gives min and i = 255 gives max. With min 0 and
            // max 254, entry 128 samples 127.
            for (int i = 1; i < 256; i++)
            {
                ByteColor color = BitmapHelpers.MatchByteColorToDiscreteColorTable(colorTableList, min + (max - min) * (i - 1) / 254.0);
                table.ColorTableRed[i] = color.R;
                table.ColorTableGreen[i] = color.G;
                table.ColorTableBlue[i] = color.B;
            }
            return table;
        }

        /// <summary>
        /// A two-colour table over [min, max]: loColor up to mean - standardDeviation, hiColor from mean + standardDeviation, graded between.
        /// </summary>
        public static ContinuousColorTables CreateContinuousColorTable(Color loColor, Color hiColor, double min, double mean, double max, double standardDeviation)
        {
            ContinuousColorTables table = new ContinuousColorTables();
            for (int i = 1; i < 256; i++)
            {
                double value = min + (max - min) * (i - 1) / 254.0;
                // t is 0 at mean - sd and 1 at mean + sd, and is clamped outside that band. A zero
                // or negative sd gives a hard step at the mean. With mean 10 and sd 2, a value of
                // 11 gives t = 0.75.
                double t = standardDeviation > 0 ? (value - (mean - standardDeviation)) / (2 * standardDeviation) : (value < mean ? 0 : 1);
                t = Math.Max(0, Math.Min(1, t));
                table.ColorTableRed[i] = (int)Math.Round(loColor.R + t * (hiColor.R - loColor.R));
                table.ColorTableGreen[i] = (int)Math.Round(loColor.G + t * (hiColor.G - loColor.G));
                table.ColorTableBlue[i] = (int)Math.Round(loColor.B + t * (hiColor.B - loColor.B));
            }
            return table;
        }

        /// <summary>
        /// The thermal table: blue, cyan, green, yellow, red from low to high.
        /// </summary>
        public static ContinuousColorTables DefaultThermalContinuousColorTable()
        {
            int[][] stops = { new[] { 0, 0, 255 }, new[] { 0, 255, 255 }, new[] { 0, 255, 0 }, new[] { 255, 255, 0 }, new[] { 255, 0, 0 } };
            ContinuousColorTables table = new ContinuousColorTables();
            for (int i = 1; i < 256; i++)
            {
                // Five stops make four segments, so position runs from 0 to 4. Entry 128 gives
                // 127/254 × 4 = 2.0, which is pure green.
                double position = (i - 1) / 254.0 * (stops.Length - 1);
                // At entry 255, position is 4.0. Clamping to the last segment with t = 1 keeps
                // stops[stop + 1] in range.
                int stop = Math.Min((int)position, stops.Length - 2);
                double t = position - stop;
                table.ColorTableRed[i] = (int)Math.Round(stops[stop][0] + t * (stops[stop + 1][0] - stops[stop][0]));
                table.ColorTableGreen[i] = (int)Math.Round(stops[stop][1] + t * (stops[stop + 1][1] - stops[stop][1]));
                table.ColorTableBlue[i] = (int)Math.Round(stops[stop][2] + t * (stops[stop + 1][2] - stops[stop][2]));
            }
            return table;
        }
    }
}
