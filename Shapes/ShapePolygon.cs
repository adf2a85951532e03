/*
 * A polygon made from an array of points, with a fill color and a line width; its bounding box
 * comes from those points.
 */
using System.Windows;
using System.Windows.Media;

namespace Shapes
{
    public class ShapePolygon : ShapeBase
    {
        public Point[] Points { get; set; }
        public Color FillColor { get; set; }
        public double LineWidth { get; set; }

        public override Rect BoundingBox
        {
            get { return GetBoundingBox(Points); }
        }
    }
}
