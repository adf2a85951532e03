/*
 * A straight line shape between two points; its constructor sets the color, width, dash style, end
 * cap and name.
 */
using System.Windows;
using System.Windows.Media;

namespace Shapes
{
    public class ShapeLine : ShapeBase
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public Color LineColor { get; set; }
        public double LineWidth { get; set; }
        public DashStyle Dash { get; set; }
        public PenLineCap EndCap { get; set; }

        public ShapeLine(Point startPoint, Point endPoint, Color lineColor, double lineWidth, DashStyle dash, PenLineCap endCap, string name)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            LineColor = lineColor;
            LineWidth = lineWidth;
            Dash = dash;
            EndCap = endCap;
            ShapeName = name;
        }

        public override Rect BoundingBox
        {
            // Rect(Point, Point) spans the two points in either order: a line from (4, 1) to (1,
            // 3) gives Rect(1, 1, 3, 2).
            get { return new Rect(StartPoint, EndPoint); }
        }
    }
}
