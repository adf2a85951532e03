/*
 * Summarises numeric lists. The double overload folds the values into a DataStatistics holding
 * count, minimum, maximum, sum and sum of squares, and the string and int overloads convert to
 * doubles and delegate to it. GetValueCounts tallies how often each value occurs, and
 * FormatDataStatisticsAsString renders a DataStatistics as labelled lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CommonLib.HelperCode
{
    public static class StatsHelpers
    {
        /// <summary>
        /// Returns the statistics of a list of values.
        /// </summary>
        public static DataStatistics GetStatisticsFromList(List<double> values)
        {
            // An empty list returns these fresh statistics with Count 0.
            DataStatistics stats = new DataStatistics();
            foreach (double val in values)
            {
                // The first value seeds both extremes, so the minimum and maximum always come from
                // the data.
                if (stats.Count == 0)
                {
                    stats.Maximum = val;
                    stats.Minimum = val;
                }
                else
                {
                    stats.Maximum = Math.Max(val, stats.Maximum);
                    stats.Minimum = Math.Min(val, stats.Minimum);
                }

                // Only running totals are kept. For 1, 2 and 3 this gives count 3, sum 6 and sum
                // of squares 14.
                stats.Count++;
                stats.Sum += val;
                stats.SumOfSquares += val * val;
            }
            return stats;
        }

        /// <summary>
        /// Returns the statistics of a list of numeric strings (invariant culture).
        /// </summary>
        public static DataStatistics GetStatisticsFromList(List<string> values)
        {
            // Each string is parsed before any statistics are taken, so one non-numeric entry
            // throws and no result is returned. "1.5" gives 1.5.
            return GetStatisticsFromList(values.Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToList());
        }

        public static DataStatistics GetStatisticsFromList(List<int> values)
        {
            // Each int is widened to double, so the sums run in floating point.
            return GetStatisticsFromList(values.Select(v => (double)v).ToList());
        }

        /// <summary>
        /// Returns how many times each value occurs in the list.
        /// </summary>
        public static Dictionary<double, int> GetValueCounts(List<double> values)
        {
            Dictionary<double, int> valueCounts = new Dictionary<double, int>();
            foreach (double val in values)
            {
                int count;
                // A missing key leaves count at 0, so one lookup covers both new and repeated
                // values. {2, 2, 3} gives {2: 2, 3: 1}.
                valueCounts.TryGetValue(val, out count);
                // Keys are matched by exact double equality, so nearly equal values are counted
                // apart.
                valueCounts[val] = count + 1;
            }
            return valueCounts;
        }

        /// <summary>
        /// Returns the statistics as text, one per line, rounded to the given number of decimals.
        /// </summary>
        public static string FormatDataStatisticsAsString(DataStatistics stats, int decimals)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Count: " + stats.Count);
            // Math.Round rounds halves to even, so 2.5 with 0 decimals shows as 2.
            sb.AppendLine("Minimum: " + Math.Round(stats.Minimum, decimals));
            sb.AppendLine("Maximum: " + Math.Round(stats.Maximum, decimals));
            sb.AppendLine("Range: " + Math.Round(stats.Range, decimals));
            sb.AppendLine("Mean: " + Math.Round(stats.Mean, decimals));
            sb.AppendLine("Standard deviation: " + Math.Round(stats.StandardDeviation, decimals));
            // The coefficient of variance is scaled to a percent before rounding, so 0.125 with 1
            // decimal shows "12.5%".
            sb.AppendLine("CV: " + Math.Round(100.0 * stats.CoefficientOfVariance, decimals) + "%");
            // Append is used instead of AppendLine, so the text has no trailing newline.
            sb.Append("Sum: " + Math.Round(stats.Sum, decimals));
            return sb.ToString();
        }
    }
}
