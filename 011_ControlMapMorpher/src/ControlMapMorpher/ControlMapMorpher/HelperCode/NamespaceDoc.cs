namespace ControlMapMorpher.HelperCode
{
    /// <summary>
    /// Documents the namespace ControlMapMorpher.HelperCode, which Module_Compare imports; the classes it uses live in ControlMapMorpher.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    public static class NamespaceDoc
    {
    }
}
