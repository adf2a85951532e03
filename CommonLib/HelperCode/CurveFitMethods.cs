namespace CommonLib.HelperCode
{
    /// <summary>
    /// Ways of fitting a curve to data; None means that no fit is made.
    /// </summary>
    public enum CurveFitMethods
    {
        None,
        StraightLine,
        Polynomial,
        Exponential,
        ExponentialWeighted,
        Logarithmic,
        Power
    }
}
