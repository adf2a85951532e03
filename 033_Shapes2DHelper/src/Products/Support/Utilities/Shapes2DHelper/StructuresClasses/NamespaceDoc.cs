namespace Shapes2DHelper.StructuresClasses
{
    /// <summary>
    /// Documents the namespace Shapes2DHelper.StructuresClasses, which the Mapper imports; its classes live in Shapes2DHelper.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    public static class NamespaceDoc
    {
    }
}
