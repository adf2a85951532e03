/*
 * Holds the coefficient, exponent and r-squared of a power-law fit, and renders them as readable
 * text or as a culture-invariant formula with the exponent bracketed.
 */
using System.Globalization;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// y = Coefficient * x ^ Exponent
    /// </summary>
    public class PowerBestFitParams : ILinearBestFitParams
    {
        public double Coefficient { get; set; }

        public double Exponent { get; set; }

        public double R2 { get; set; }

        public override string ToString()
        {
            // A coefficient of 2.5 and an exponent of -0.3 read "y = 2.5 * x ^ -0.3 [r2 = …]".
            return "y = " + Coefficient.ToString("G4") + " * x ^ " + Exponent.ToString("G4") + " [r2 = " + R2.ToString("F2") + "]";
        }

        public string ToMapMathString()
        {
            // Round-trip invariant digits; the brackets keep a negative exponent in one group:
            // "2.5 * x ^ (-0.3)".
            return Coefficient.ToString("R", CultureInfo.InvariantCulture) + " * x ^ (" + Exponent.ToString("R", CultureInfo.InvariantCulture) + ")";
        }
    }
}
