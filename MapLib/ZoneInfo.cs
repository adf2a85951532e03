namespace MapLib
{
    /// <summary>
    /// A zone handed on with ExportShapefileEventArgs.
    /// </summary>
    public class ZoneInfo
    {
    }
}
