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

        public Brush BinColor { get; set; }

        public double BinArea { get; set; }

        public double BinAreaPercent { get; set; }

        public string BinTitle { get; set; }
    }
}
