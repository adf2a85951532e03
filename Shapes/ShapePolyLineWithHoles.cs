/*
 * A filled polygon made of several rings. Its stroke color, fill brush, width, dash, end cap, name
 * and id are all set through the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Shapes
{
    /// <summary>
    /// A polygon: the outer ring first in PolyParts, then its holes; PolyPartsAreas holds the area of each ring.
    /// </summary>
    public class ShapePolyLineWithHoles : ShapeBase
    {
        public List<Point[]> PolyParts { get; set; }
        /// <summary>
        /// The array is kept as given; nothing here checks that its length matches the number of
        /// rings in PolyParts.
        /// </summary>
        public double[] PolyPartsAreas { get; set; }
        public Color LineColor { get; set; }
        public Brush Fill { get; set; }
        public double LineWidth { get; set; }
        public DashStyle Dash { get; set; }
        public PenLineCap EndCap { get; set; }
        public bool DisplayLabel { get; set; }

        public ShapePolyLineWithHoles(List<Point[]> polyParts, double[] polyPartsAreas, Color lineColor, Brush fill, double lineWidth, DashStyle dash, PenLineCap endCap, string name, int id)
        {
            PolyParts = polyParts;
            PolyPartsAreas = polyPartsAreas;
            LineColor = lineColor;
            Fill = fill;
            LineWidth = lineWidth;
            Dash = dash;
            EndCap = endCap;
            ShapeName = name;
            Id = id;
        }

        public override Rect BoundingBox
        {
            // SelectMany flattens every ring into one sequence of points, so the box covers the
            // outer ring and the holes alike; a null PolyParts throws here.
            get { return GetBoundingBox(PolyParts.SelectMany(part => part)); }
        }
    }
}
