/*
 * Fits straight-line, polynomial, exponential, logarithmic and power curves to points by least
 * squares and returns their parameters with an r2. The exponential, logarithmic and power fits
 * take natural logs of x, y or both so that the straight-line fit can be reused. Each of those
 * fits keeps only the points whose values can be logged. Polynomial fits build the normal
 * equations and solve them by Gaussian elimination. The methods ending in FitPoints sample a
 * fitted curve across the X range of the points so it can be drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// Least squares curve fitting. The List&lt;Point&gt; methods hand the X and Y values on to the double[] methods.
    /// </summary>
    public static class LineOfBestFit
    {
        #region Straight line

        public static LinearBestFitParams GetLineOfBestFit(List<Point> points)
        {
            return GetLineOfBestFit(points.Select(p => p.X).ToArray(), points.Select(p => p.Y).ToArray());
        }

        /// <summary>
        /// y = slope * x + yIntercept
        /// </summary>
        public static LinearBestFitParams GetLineOfBestFit(double[] x, double[] y)
        {
            // Every weight is 1, so the weighted regression reduces to ordinary least squares.
            double[] constants = WeightedLinearRegression(x, y, x.Select(v => 1.0).ToArray());
            return new LinearBestFitParams()
            {
                YIntercept = constants[0],
                Slope = constants[1],
                R2 = GetR2(y, x.Select(v => constants[0] + constants[1] * v).ToArray())
            };
        }

        public static List<Point> GetLineOfBestFitPoints(List<Point> points, LinearBestFitParams linearBestFitParams, int pointCount)
        {
            return GetFitPoints(points, x => linearBestFitParams.Slope * x + linearBestFitParams.YIntercept, pointCount);
        }

        /// <summary>
        /// Weighted least squares line through (x, y).
        /// </summary>
        /// <returns>{ intercept, slope }</returns>
        public static double[] WeightedLinearRegression(double[] x, double[] y, double[] w)
        {
            // Accumulates all the weighted sums in one pass. y and w are indexed by the positions
            // of x, so each must be at least as long as x.
            double sumW = 0, sumWX = 0, sumWY = 0, sumWXX = 0, sumWXY = 0;
            for (int i = 0; i < x.Length; i++)
            {
                sumW += w[i];
                sumWX += w[i] * x[i];
                sumWY += w[i] * y[i];
                sumWXX += w[i] * x[i] * x[i];
                sumWXY += w[i] * x[i] * y[i];
            }

            // Example with unit weights, x {0, 1, 2} and y {1, 3, 5}: the sums are 3, 3, 9, 5 and
            // 13, so slope = (39 - 27) / (15 - 9) = 2 and intercept = (9 - 2 * 3) / 3 = 1. When
            // all x are equal, the denominator is 0 and the division gives NaN or infinity rather
            // than an exception.
            double slope = (sumW * sumWXY - sumWX * sumWY) / (sumW * sumWXX - sumWX * sumWX);
            double intercept = (sumWY - slope * sumWX) / sumW;
            return new double[] { intercept, slope };
        }

        #endregion

        #region Polynomial

        public static PolynomialBestFitParams GetPolynomialBestFit(List<Point> points, int order)
        {
            return GetPolynomialBestFit(points.Select(p => p.X).ToArray(), points.Select(p => p.Y).ToArray(), order);
        }

        /// <summary>
        /// y = c0 + c1 * x + ... + cn * x ^ order, from the normal equations.
        /// </summary>
        public static PolynomialBestFitParams GetPolynomialBestFit(double[] x, double[] y, int order)
        {
            // There are n unknowns, c0 to c(order), and the matrix has one extra column for the
            // right-hand side.
            int n = order + 1;
            double[,] a = new double[n, n + 1];
            // Row r, column c holds the sum of x^(r + c), and the last column holds the sum of y *
            // x^r. For order 1 this is the 2 x 3 system [count, Σx | Σy; Σx, Σx² | Σxy], made of
            // the same sums the straight-line fit uses.
            for (int i = 0; i < x.Length; i++)
            {
                for (int row = 0; row < n; row++)
                {
                    for (int col = 0; col < n; col++)
                        a[row, col] += Math.Pow(x[i], row + col);
                    a[row, n] += y[i] * Math.Pow(x[i], row);
                }
            }

            // coefficients[i] multiplies x^i.
            double[] coefficients = SolveLinearSystem(a, n);
            return new PolynomialBestFitParams()
            {
                Coefficients = coefficients,
                R2 = GetR2(y, x.Select(v => EvaluatePolynomial(coefficients, v)).ToArray())
            };
        }

        public static List<Point> GetPolynomialFitPoints(List<Point> points, PolynomialBestFitParams polynomialBestFitParams, int pointCount)
        {
            return GetFitPoints(points, x => EvaluatePolynomial(polynomialBestFitParams.Coefficients, x), pointCount);
        }

        #endregion

        #region Exponential, logarithmic and power

        public static ExponentialBestFitParams GetExponentialBestFit(List<Point> points)
        {
            return GetExponentialBestFit(points.Select(p => p.X).ToArray(), points.Select(p => p.Y).ToArray());
        }

        /// <summary>
        /// y = yIntercept * e ^ (slope * x), a straight line through (x, ln y); points with y &lt;= 0 are left out.
        /// </summary>
        public static ExponentialBestFitParams GetExponentialBestFit(double[] x, double[] y)
        {
            // These are the indices of the usable points. xs and ys keep each x paired with its y
            // after filtering, and r2 is then measured on the kept points only.
            int[] use = Enumerable.Range(0, x.Length).Where(i => y[i] > 0).ToArray();
            double[] xs = use.Select(i => x[i]).ToArray();
            double[] ys = use.Select(i => y[i]).ToArray();

            // Fits ln y against x. The line's slope is the rate in the exponent, and its intercept
            // is ln of yIntercept, hence the Exp on the next line.
            LinearBestFitParams line = GetLineOfBestFit(xs, ys.Select(v => Math.Log(v)).ToArray());
            double yIntercept = Math.Exp(line.YIntercept);
            // r2 is measured on y itself, not on ln y, so it differs from the r2 of the line
            // fitted above.
            return new ExponentialBestFitParams()
            {
                YIntercept = yIntercept,
                Slope = line.Slope,
                R2 = ExponentialFitR2(yIntercept, line.Slope, xs, ys)
            };
        }

        public static List<Point> GetExponentialBestFitPoints(List<Point> points, ExponentialBestFitParams exponentialBestFitParams, int pointCount)
        {
            return GetFitPoints(points, x => exponentialBestFitParams.YIntercept * Math.Exp(exponentialBestFitParams.Slope * x), pointCount);
        }

        /// <summary>
        /// r2 of y = yIntercept * e ^ (slope * x) against the points.
        /// </summary>
        public static double ExponentialFitR2(double yIntercept, double slope, List<Point> points)
        {
            return ExponentialFitR2(yIntercept, slope, points.Select(p => p.X).ToArray(), points.Select(p => p.Y).ToArray());
        }

        public static double ExponentialFitR2(double yIntercept, double slope, double[] x, double[] y)
        {
            return GetR2(y, x.Select(v => yIntercept * Math.Exp(slope * v)).ToArray());
        }

        public static LogarithmicBestFitParams GetLogarithmicBestFit(List<Point> points)
        {
            return GetLogarithmicBestFit(points.Select(p => p.X).ToArray(), points.Select(p => p.Y).ToArray());
        }

        /// <summary>
        /// y = yIntercept + slope * ln(x), a straight line through (ln x, y); points with x &lt;= 0 are left out.
        /// </summary>
        public static LogarithmicBestFitParams GetLogarithmicBestFit(double[] x, double[] y)
        {
            int[] use = Enumerable.Range(0, x.Length).Where(i => x[i] > 0).ToArray();
            double[] ys = use.Select(i => y[i]).ToArray();

            // y is not transformed, so the line's r2 against y is already the r2 of the
            // logarithmic curve and is reused as it stands.
            LinearBestFitParams line = GetLineOfBestFit(use.Select(i => Math.Log(x[i])).ToArray(), ys);
            return new LogarithmicBestFitParams() { YIntercept = line.YIntercept, Slope = line.Slope, R2 = line.R2 };
        }

        public static List<Point> GetLogarithmicBestFitPoints(List<Point> points, LogarithmicBestFitParams logarithmicBestFitParams, int pointCount)
        {
            // When the points' X range reaches 0 or below, Math.Log gives negative infinity or NaN
            // for the sampled points there.
            return GetFitPoints(points, x => logarithmicBestFitParams.YIntercept + logarithmicBestFitParams.Slope * Math.Log(x), pointCount);
        }

        public static PowerBestFitParams GetPowerBestFit(List<Point> points)
        {
            return GetPowerBestFit(points.Select(p => p.X).ToArray(), points.Select(p => p.Y).ToArray());
        }

        /// <summary>
        /// y = coefficient * x ^ exponent, a straight line through (ln x, ln y); points with x or y &lt;= 0 are left out.
        /// </summary>
        public static PowerBestFitParams GetPowerBestFit(double[] x, double[] y)
        {
            int[] use = Enumerable.Range(0, x.Length).Where(i => x[i] > 0 && y[i] > 0).ToArray();
            double[] xs = use.Select(i => x[i]).ToArray();
            double[] ys = use.Select(i => y[i]).ToArray();

            // ln y = ln(coefficient) + exponent * ln x, so Exp of the line's intercept gives the
            // coefficient and its slope is the exponent. As with the exponential fit, r2 is then
            // taken on y itself for the kept points.
            LinearBestFitParams line = GetLineOfBestFit(xs.Select(v => Math.Log(v)).ToArray(), ys.Select(v => Math.Log(v)).ToArray());
            double coefficient = Math.Exp(line.YIntercept);
            return new PowerBestFitParams()
            {
                Coefficient = coefficient,
                Exponent = line.Slope,
                R2 = GetR2(ys, xs.Select(v => coefficient * Math.Pow(v, line.Slope)).ToArray())
            };
        }

        public static List<Point> GetPowerBestFitPoints(List<Point> points, PowerBestFitParams powerBestFitParams, int pointCount)
        {
            // For a negative x with a non-integer exponent, Math.Pow gives NaN.
            return GetFitPoints(points, x => powerBestFitParams.Coefficient * Math.Pow(x, powerBestFitParams.Exponent), pointCount);
        }

        #endregion

        #region Private

        /// <summary>
        /// pointCount + 1 points of the curve, evenly spaced over the X range of the points.
        /// </summary>
        private static List<Point> GetFitPoints(List<Point> points, Func<double, double> curve, int pointCount)
        {
            // The range comes from every point passed in, including any that a fit left out.
            double minX = points.Min(p => p.X);
            double maxX = points.Max(p => p.X);

            List<Point> fitPoints = new List<Point>();
            for (int i = 0; i <= pointCount; i++)
            {
                // Example: minX 0, maxX 10 and pointCount 5 give x = 0, 2, 4, 6, 8 and 10, which
                // is six points ending exactly at maxX.
                double x = minX + i * (maxX - minX) / pointCount;
                fitPoints.Add(new Point(x, curve(x)));
            }
            return fitPoints;
        }

        private static double EvaluatePolynomial(double[] coefficients, double x)
        {
            double y = 0;
            // Horner's rule, from the highest coefficient down. For {1, 2, 3} at x = 2 it runs 3,
            // then 3 * 2 + 2 = 8, then 8 * 2 + 1 = 17, which equals 1 + 2 * 2 + 3 * 4.
            for (int i = coefficients.Length - 1; i >= 0; i--)
                y = y * x + coefficients[i];
            return y;
        }

        /// <summary>
        /// 1 - (residual sum of squares / total sum of squares).
        /// </summary>
        private static double GetR2(double[] y, double[] yFit)
        {
            // Example: y {1, 2, 3} with fit {1, 2, 4} gives mean 2, ssTotal 2 and ssResidual 1, so
            // r2 = 0.5. When all y are equal, ssTotal is 0 and the result is not a finite number.
            // Empty y makes Average throw.
            double mean = y.Average();
            double ssTotal = 0, ssResidual = 0;
            for (int i = 0; i < y.Length; i++)
            {
                ssTotal += (y[i] - mean) * (y[i] - mean);
                ssResidual += (y[i] - yFit[i]) * (y[i] - yFit[i]);
            }
            return 1 - ssResidual / ssTotal;
        }

        /// <summary>
        /// Gaussian elimination with partial pivoting of the n x (n + 1) augmented matrix.
        /// </summary>
        private static double[] SolveLinearSystem(double[,] a, int n)
        {
            // Forward elimination makes the matrix upper triangular, one column at a time.
            for (int col = 0; col < n; col++)
            {
                // Picks the row at or below col with the largest absolute value in this column, so
                // the divisor used below is as large as possible and rounding error stays small.
                int pivot = col;
                for (int row = col + 1; row < n; row++)
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                        pivot = row;

                // Swaps the whole row, including the right-hand side column. When pivot equals
                // col, the row is swapped with itself.
                for (int k = 0; k <= n; k++)
                {
                    double temp = a[col, k];
                    a[col, k] = a[pivot, k];
                    a[pivot, k] = temp;
                }

                for (int row = col + 1; row < n; row++)
                {
                    // If every remaining entry in the column is 0, the divisor is 0 and the
                    // results become NaN or infinity rather than an error. This happens when there
                    // are fewer distinct x values than order + 1.
                    double factor = a[row, col] / a[col, col];
                    for (int k = col; k <= n; k++)
                        a[row, k] -= factor * a[col, k];
                }
            }

            double[] solution = new double[n];
            // Back substitution from the last row upward, so each solution[k] it uses has already
            // been found.
            for (int row = n - 1; row >= 0; row--)
            {
                double sum = a[row, n];
                for (int k = row + 1; k < n; k++)
                    sum -= a[row, k] * solution[k];
                solution[row] = sum / a[row, row];
            }
            return solution;
        }

        #endregion
    }
}
