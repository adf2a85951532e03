namespace MapLib.HelperCode.RectangleExtenders
{
    /// <summary>
    /// Documents the namespace MapLib.HelperCode.RectangleExtenders, which the Mapper imports; the classes it uses live in MapLib.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    public static class NamespaceDoc
    {
    }
}
