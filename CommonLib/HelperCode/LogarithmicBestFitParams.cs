/*
 * Holds the intercept, the slope on ln(x) and the r-squared of a logarithmic fit, and renders them
 * as readable text or as a culture-invariant formula.
 */
using System.Globalization;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// y = YIntercept + Slope * ln(x)
    /// </summary>
    public class LogarithmicBestFitParams : ILinearBestFitParams
    {
        public double YIntercept { get; set; }

        public double Slope { get; set; }

        public double R2 { get; set; }

        public override string ToString()
        {
            // The slope's sign becomes the operator, so intercept 1.2 and slope -0.5 read "y = 1.2
            // - 0.5 * ln(x) [r2 = …]".
            return "y = " + YIntercept.ToString("G4") + (Slope < 0 ? " - " : " + ") + System.Math.Abs(Slope).ToString("G4") + " * ln(x) [r2 = " + R2.ToString("F2") + "]";
        }

        public string ToMapMathString()
        {
            // Round-trip invariant digits, with the slope bracketed: "1.2 + (-0.5) * ln(x)".
            return YIntercept.ToString("R", CultureInfo.InvariantCulture) + " + (" + Slope.ToString("R", CultureInfo.InvariantCulture) + ") * ln(x)";
        }
    }
}
