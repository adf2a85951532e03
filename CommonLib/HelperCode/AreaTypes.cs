namespace CommonLib.HelperCode
{
    /// <summary>
    /// The units of area the user can choose.
    /// </summary>
    public enum AreaTypes
    {
        Hectares,
        Acres
    }
}
