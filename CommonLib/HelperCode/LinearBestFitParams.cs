/*
 * Holds the slope, intercept and r-squared of a straight-line fit, and renders them as readable
 * text or as a culture-invariant formula in x.
 */
using System.Globalization;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// y = Slope * x + YIntercept
    /// </summary>
    public class LinearBestFitParams : ILinearBestFitParams
    {
        public double Slope { get; set; }

        public double YIntercept { get; set; }

        public double R2 { get; set; }

        public override string ToString()
        {
            // The intercept's sign becomes the operator, so slope 2 and intercept -3.5 read "y = 2
            // * x - 3.5 [r2 = …]".
            return "y = " + Slope.ToString("G4") + " * x " + (YIntercept < 0 ? "- " : "+ ") + System.Math.Abs(YIntercept).ToString("G4") +
                " [r2 = " + R2.ToString("F2") + "]";
        }

        public string ToMapMathString()
        {
            // Round-trip invariant digits, and the intercept is bracketed so that a negative value
            // stays valid: "2 * x + (-3.5)".
            return Slope.ToString("R", CultureInfo.InvariantCulture) + " * x + (" + YIntercept.ToString("R", CultureInfo.InvariantCulture) + ")";
        }
    }
}
