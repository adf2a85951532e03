namespace ControlRegionSelector.HelperCode
{
    /// <summary>
    /// Documents the namespace ControlRegionSelector.HelperCode, which Module_Compare imports; the classes it uses live in ControlRegionSelector.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    public static class NamespaceDoc
    {
    }
}
