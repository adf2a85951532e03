namespace CommonLib.HelperCode
{
    /// <summary>
    /// The parameters of a fitted curve.
    /// </summary>
    public interface ILinearBestFitParams
    {
        /// <summary>
        /// The equation and its r2, for display.
        /// </summary>
        string ToString();

        /// <summary>
        /// The equation in x at full precision, for MapMath.
        /// </summary>
        string ToMapMathString();
    }
}
