namespace Shapes2DHelper.Utility
{
    /// <summary>
    /// Documents the namespace Shapes2DHelper.Utility, which the Mapper imports; its classes live in Shapes2DHelper.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    public static class NamespaceDoc
    {
    }
}
