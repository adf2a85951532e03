namespace MapLib.GeoReferenceTransforms
{
    /// <summary>
    /// Documents the namespace MapLib.GeoReferenceTransforms, which the Mapper imports; the classes it uses live in MapLib.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    public static class NamespaceDoc
    {
    }
}
