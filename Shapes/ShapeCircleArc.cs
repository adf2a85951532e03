using System.Windows;
using System.Windows.Media;

namespace Shapes
{
    /// <summary>
    /// An arc of the circle round (X, Y); angles in degrees.
    /// </summary>
    public class ShapeCircleArc : ShapeBase
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double SweepAngle { get; set; }
        public SolidColorBrush BoundaryBrush { get; set; }
        public double BoundaryWidth { get; set; }

        public override Rect BoundingBox
        {
            get { return new Rect(X - Radius, Y - Radius, 2 * Radius, 2 * Radius); }
        }
    }
}
