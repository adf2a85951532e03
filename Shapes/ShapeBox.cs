/*
 * A rectangle shape with line color, width and dash style; its bounding box is the rectangle
 * itself.
 */
using System.Windows;
using System.Windows.Media;

namespace Shapes
{
    public class ShapeBox : ShapeBase
    {
        public Rect Rectangle { get; set; }
        public Color LineColor { get; set; }
        public double LineWidth { get; set; }
        public DashStyle Dash { get; set; }

        public override Rect BoundingBox
        {
            get { return Rectangle; }
        }
    }
}
