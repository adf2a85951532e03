/*
 * An open line through an array of points, with color, width, dash, end cap, curve tension and a
 * label flag. The constructor sets everything except the tension and the label flag.
 */
using System.Windows;
using System.Windows.Media;

namespace Shapes
{
    public class ShapePolyLine : ShapeBase
    {
        public Point[] Points { get; set; }
        public Color LineColor { get; set; }
        public double LineWidth { get; set; }
        public DashStyle Dash { get; set; }
        public PenLineCap EndCap { get; set; }
        /// <summary>
        /// Tension of the curve through the points (0 = straight segments).
        /// </summary>
        public float Tension { get; set; }
        public bool DisplayLabel { get; set; }

        public ShapePolyLine(Point[] points, Color lineColor, double lineWidth, DashStyle dash, PenLineCap endCap, string name)
        {
            Points = points;
            LineColor = lineColor;
            LineWidth = lineWidth;
            Dash = dash;
            EndCap = endCap;
            ShapeName = name;
        }

        public override Rect BoundingBox
        {
            // The bounds come from the points alone, so a curve drawn with nonzero tension can
            // bulge beyond them.
            get { return GetBoundingBox(Points); }
        }
    }
}
