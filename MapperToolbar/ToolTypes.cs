/*
 * Lists the tools of the map toolbar, together with alias names that share the value of the tool
 * they stand for.
 */
namespace MapperToolbar
{
    /// <summary>
    /// The tools of the map toolbar.
    /// </summary>
    public enum ToolTypes
    {
        Pointer,
        Pan,
        Zoom,
        RECTANGLEZOOMOUT,
        FullExtent,
        Crosshairs,
        Measure,
        Rotate,
        SelectRectangle,
        SelectFreehand,
        SelectByAttribute,
        LayerWindow,
        SnapShot,
        ExportKmz,
        PrintMap,

        // other names the hosts use for the same tools
        Identify = Pointer,
        /// <summary>
        /// Because an alias has the same value as its target, a switch cannot list both as separate
        /// cases, and ToString on such a value may return either name.
        /// </summary>
        PAN = Pan,
        RECTANGLEZOOMIN = Zoom,
        FULLEXTENT = FullExtent,
        ZoomMax = FullExtent,
        CENTERZOOM = Crosshairs,
        ToggleCrosshairs = Crosshairs,
        MEASURE_DISTANCE = Measure,
        ROTATE_MAP = Rotate,
        RotateNinetyDegCCW = Rotate,
        REGION_SELECTOR = SelectRectangle,
        SHOWHIDE_LAYERWINDOW = LayerWindow,
        SAVE_IMAGE = SnapShot,
        SaveSnapshot = SnapShot,
        GOOGLE_EARTH = ExportKmz,
        GenerateKMZ = ExportKmz
    }
}
