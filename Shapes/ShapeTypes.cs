/*
 * Names the kinds of shape a ShapeHolder can tag its untyped Shape object with.
 */
namespace Shapes
{
    public enum ShapeTypes
    {
        Text,
        Circle,
        CircleArc,
        Line,
        Box,
        PolyLine,
        PolyLineClosed,
        PolyLineClosedFilled,
        PolyLineClosedWithHoles,
        Polygon,
        PolygonFromPolyLine,
        PolygonFilledFromPolyLine,
        PolygonWithHoles
    }
}
