using System.Globalization;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// y = YIntercept * e ^ (Slope * x)
    /// </summary>
    public class ExponentialBestFitParams : ILinearBestFitParams
    {
        public double YIntercept { get; set; }

        public double Slope { get; set; }

        public double R2 { get; set; }

        public override string ToString()
        {
            // For display only: G4 and F2 round the numbers, and the current culture formats them.
            return "y = " + YIntercept.ToString("G4") + " * e ^ (" + Slope.ToString("G4") + " * x) [r2 = " + R2.ToString("F2") + "]";
        }

        public string ToMapMathString()
        {
            // R with the invariant culture round-trips the doubles and always uses '.', so the
            // expression text does not depend on the machine.
            return YIntercept.ToString("R", CultureInfo.InvariantCulture) + " * exp(" + Slope.ToString("R", CultureInfo.InvariantCulture) + " * x)";
        }
    }
}
