namespace CommonLib.HelperCode
{
    /// <summary>
    /// The best fit used along a strip: linear, quadratic or cubic.
    /// </summary>
    public enum DirectionalBestFitMethods
    {
        /// <summary>
        /// The values 0 to 2 follow the polynomial degree, from one to three.
        /// </summary>
        Linear,
        Quadratic,
        Cubic
    }
}
