/*
 * Holds the coefficients of a polynomial fit, in ascending powers of x, with its r-squared. It
 * renders them from the highest power down, either as readable text with signs folded into the
 * operators or as a culture-invariant formula with every coefficient bracketed.
 */
using System.Globalization;
using System.Text;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// y = Coefficients[0] + Coefficients[1] * x + ... + Coefficients[n] * x ^ n
    /// </summary>
    public class PolynomialBestFitParams : ILinearBestFitParams
    {
        public double[] Coefficients { get; set; }

        public double R2 { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("y = ");
            // Coefficients {1, -2, 3} give order 2.
            int order = Coefficients.Length - 1;
            for (int i = order; i >= 0; i--)
            {
                // The leading term keeps its own sign, and each later term shows its absolute
                // value after a sign operator. {1, -2, 3} reads "y = 3 * x ^ 2 - 2 * x + 1 [r2 =
                // …]".
                if (i < order)
                    sb.Append(Coefficients[i] < 0 ? " - " : " + ");
                sb.Append((i < order ? System.Math.Abs(Coefficients[i]) : Coefficients[i]).ToString("G4"));
                // Power 1 prints as plain "x", and power 0 gets no x at all.
                if (i > 1)
                    sb.Append(" * x ^ " + i);
                else if (i == 1)
                    sb.Append(" * x");
            }
            sb.Append(" [r2 = " + R2.ToString("F2") + "]");
            return sb.ToString();
        }

        public string ToMapMathString()
        {
            // Every term, even the x ^ 1 term, gets an explicit power. {1, -2, 3} gives "(3) * x ^
            // 2 + (-2) * x ^ 1 + (1)".
            StringBuilder sb = new StringBuilder();
            for (int i = Coefficients.Length - 1; i >= 0; i--)
            {
                sb.Append("(" + Coefficients[i].ToString("R", CultureInfo.InvariantCulture) + ")");
                if (i > 0)
                    sb.Append(" * x ^ " + i + " + ");
            }
            return sb.ToString();
        }
    }
}
