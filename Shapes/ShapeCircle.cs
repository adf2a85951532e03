/*
 * A circle shape given by center and radius, with fill and boundary brushes. The short constructor
 * sets only center, radius, fill and name; the long one chains to it and then adds the boundary
 * brush, boundary width and id.
 */
using System.Windows;
using System.Windows.Media;

namespace Shapes
{
    public class ShapeCircle : ShapeBase
    {
        public Point Center { get; set; }
        public double Radius { get; set; }
        public SolidColorBrush FillBrush { get; set; }
        public SolidColorBrush BoundaryBrush { get; set; }
        public double BoundaryWidth { get; set; }
        public bool DisplayLabel { get; set; }

        public ShapeCircle(Point center, double radius, SolidColorBrush fill, string name)
        {
            Center = center;
            Radius = radius;
            FillBrush = fill;
            ShapeName = name;
        }

        public ShapeCircle(Point center, double radius, SolidColorBrush fill, SolidColorBrush boundary, double boundaryWidth, string name, int id)
            : this(center, radius, fill, name)
        {
            BoundaryBrush = boundary;
            BoundaryWidth = boundaryWidth;
            Id = id;
        }

        public override Rect BoundingBox
        {
            // The box is a square of side 2·Radius centered on Center: center (5, 5) and radius 2
            // give Rect(3, 3, 4, 4).
            get { return new Rect(Center.X - Radius, Center.Y - Radius, 2 * Radius, 2 * Radius); }
        }
    }
}
