/*
 * Base class that derives the minimum and maximum coordinates of IShape from each subclass's
 * bounding box, and gives subclasses a helper that builds that box from their points.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Shapes
{
    /// <summary>
    /// What every shape has: id, name, attributes and a bounding box.
    /// </summary>
    public abstract class ShapeBase : IShape
    {
        public int Id { get; set; }
        public string ShapeName { get; set; }
        public List<Tuple<string, string>> Attributes { get; set; }

        public abstract Rect BoundingBox { get; }

        public double MinX { get { return BoundingBox.Left; } }
        /// <summary>
        /// In a WPF Rect, Top is the smaller Y value, so MinY is the lower coordinate.
        /// </summary>
        public double MinY { get { return BoundingBox.Top; } }
        public double MaxX { get { return BoundingBox.Right; } }
        public double MaxY { get { return BoundingBox.Bottom; } }

        protected static Rect GetBoundingBox(IEnumerable<Point> points)
        {
            // Starting from Rect.Empty, the first Union gives a zero-size box at that point. With
            // no points the box stays Empty, whose Left and Top are positive infinity and whose
            // Right and Bottom are negative infinity.
            Rect box = Rect.Empty;
            foreach (Point p in points)
            {
                box.Union(p);
            }
            return box;
        }
    }
}
