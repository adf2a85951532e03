namespace CommonLib.HelperCode
{
    /// <summary>
    /// The ways a layer can be split into classes (zones).
    /// </summary>
    public enum ClassificationMethods
    {
        EqualInterval,
        EqualArea,
        StdDeviation,
        SetBreaks,
        Quantile,
        Continuous,
        Manual
    }
}
