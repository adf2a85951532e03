/*
 * Compile-time defaults for which map overlays start visible. Crosshairs start hidden; the
 * inspection area, selection, drawn path, measurement, AB lines, test strips, grid lines and
 * draggable points start shown. Being const, these values are built into any code that reads them.
 */
namespace Mapper
{
    /// <summary>
    /// Defaults for the overlay layers of the map control.
    /// </summary>
    public static class Header
    {
        public const bool DefaultShowCrosshairs = false;
        public const bool DefaultShowInspectionArea = true;
        public const bool DefaultShowSelectionLayer = true;
        public const bool DefaultShowDrawPathLayer = true;
        public const bool DefaultShowMeasurementLayer = true;
        public const bool DefaultShowABLinesLayer = true;
        public const bool DefaultShowTestStripsLayer = true;
        public const bool DefaultShowGridLinesLayer = true;
        public const bool DefaultShowDraggablePointsLayer = true;
    }
}
