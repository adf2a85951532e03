namespace Shapes.ShapeClasses
{
    /// <summary>
    /// Documents the namespace Shapes.ShapeClasses, which the Mapper imports; the shape classes live in Shapes.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    public static class NamespaceDoc
    {
    }
}
