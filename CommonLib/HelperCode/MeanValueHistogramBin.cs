/*
 * A histogram bin that folds each added value into a running minimum, maximum, count, sum and sum
 * of squares on its own DataStatistics, without keeping the values themselves. It also exposes the
 * band one standard deviation either side of the mean, as read from those statistics.
 */
namespace CommonLib.HelperCode
{
    /// <summary>
    /// A histogram bin that keeps the statistics of the values added to it (e.g. the yield values in a zone).
    /// </summary>
    public class MeanValueHistogramBin : HistogramBin
    {
        /// <summary>
        /// Created with the bin and never replaced, so Stats always returns the object that
        /// AddValue updates.
        /// </summary>
        private DataStatistics _stats = new DataStatistics();

        public DataStatistics Stats
        {
            get { return _stats; }
        }

        public int Index { get; set; }

        public double TrueArea { get; set; }

        /// <summary>
        /// With mean 10 and standard deviation 2, this gives 12 and MeanMinus1Sd gives 8.
        /// </summary>
        public double MeanPlus1Sd
        {
            get { return _stats.Mean + _stats.StandardDeviation; }
        }

        public double MeanMinus1Sd
        {
            get { return _stats.Mean - _stats.StandardDeviation; }
        }

        public void AddValue(double value)
        {
            // The first value seeds both extremes. After that, a value can only exceed the maximum
            // or fall below the minimum, so one else-if is enough. Adding 5, 2 and 8 gives minimum
            // 2, maximum 8, count 3, sum 15 and sum of squares 93.
            if (_stats.Count == 0)
            {
                _stats.Maximum = value;
                _stats.Minimum = value;
            }
            else if (value > _stats.Maximum)
                _stats.Maximum = value;
            else if (value < _stats.Minimum)
                _stats.Minimum = value;

            _stats.Count++;
            _stats.Sum += value;
            _stats.SumOfSquares += value * value;
        }
    }
}
