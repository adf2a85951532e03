using System;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// Summary statistics of a set of values. The callers fill Count, Sum, SumOfSquares, Minimum,
    /// Maximum and NullCount; Mean, Range, StandardDeviation and CoefficientOfVariance are worked out from them.
    /// </summary>
    public class DataStatistics
    {
        #region Private Fields
        private int _count = 0;
        private int _nullCount = 0;
        private double _sum = 0.0;
        private double _sumOfSquares = 0.0;
        private double _minimum = 0.0;
        private double _maximum = 0.0;
        #endregion

        /// <summary>
        /// Number of values (nulls not counted).
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        /// <summary>
        /// Number of null values left out.
        /// </summary>
        public int NullCount
        {
            get { return _nullCount; }
            set { _nullCount = value; }
        }

        public double Sum
        {
            get { return _sum; }
            set { _sum = value; }
        }

        public double SumOfSquares
        {
            get { return _sumOfSquares; }
            set { _sumOfSquares = value; }
        }

        public double Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }

        public double Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }

        public double Range
        {
            // Zero while Minimum and Maximum are left at their defaults.
            get { return _maximum - _minimum; }
        }

        public double Mean
        {
            // With Count zero this is double division, so it gives NaN (0/0) or infinity rather
            // than an exception.
            get { return _sum / _count; }
        }

        /// <summary>
        /// Population standard deviation of the values.
        /// </summary>
        public double StandardDeviation
        {
            // Uses the mean of the squares minus the square of the mean. For example, values 2 and
            // 4 give 20/2 - 3*3 = 1, so the deviation is 1. Rounding can push the difference a
            // little below zero, so it is clamped at 0 before the square root.
            get { return Math.Sqrt(Math.Max(0.0, _sumOfSquares / _count - Mean * Mean)); }
        }

        /// <summary>
        /// Standard deviation as a fraction of the mean (multiply by 100 for a percentage).
        /// </summary>
        public double CoefficientOfVariance
        {
            // Infinity or NaN when Mean is zero. Abs keeps the result positive for a negative
            // mean.
            get { return StandardDeviation / Math.Abs(Mean); }
        }
    }
}
