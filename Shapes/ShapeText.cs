/*
 * A named, colored text placed at a point and set wholly by its constructor; it has no base class
 * and no bounding box.
 */
using System.Windows;
using System.Windows.Media;

namespace Shapes
{
    public class ShapeText
    {
        public string Name { get; set; }
        public Point Location { get; set; }
        public string Text { get; set; }
        public Color TextColor { get; set; }

        public ShapeText(Point location, string text, Color color, string name)
        {
            Location = location;
            Text = text;
            TextColor = color;
            Name = name;
        }
    }
}
