using System.Windows.Media;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// One bar of a histogram / data legend.
    /// </summary>
    public class HistogramBin
    {
        public HistogramBin()
        { }

        /// <summary>
        /// BinValueActual, BinAreaPercent and BinTitle keep their defaults and must be set
        /// separately.
        /// </summary>
        public HistogramBin(double binValue, Brush binColor, double binArea)
        {
            BinValue = binValue;
            BinColor = binColor;
            BinArea = binArea;
        }

        /// <summary>
        /// Value shown for the bin (rounded).
        /// </summary>
        public double BinValue { get; set; }

        /// <summary>
        /// Value the bin stands for.
        /// </summary>
        public double BinValueActual { get; set; }

        private Brush _binColor;
        /// <summary>
        /// Frozen, so that bins made on a worker thread can be drawn on the UI thread.
        /// </summary>
        public Brush BinColor
        {
            get { return _binColor; }
            // The caller's own brush is frozen, so it can no longer be changed afterwards, and a
            // brush that cannot be frozen throws here. A null brush is stored without freezing.
            set
            {
                _binColor = value;
                if (value != null)
                    value.Freeze();
            }
        }

        public double BinArea { get; set; }

        public double BinAreaPercent { get; set; }

        public string BinTitle { get; set; }
    }
}
