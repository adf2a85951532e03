// Stand-in for SharpKml.Dom.LineStyle of the SharpKml library (not served): <LineStyle> colour and width.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public class LineStyle : Element
    {
        public Color32? Color { get; set; }

        public double? Width { get; set; }

        internal override string TagName
        {
            get { return "LineStyle"; }
        }

        /// <summary>
        /// Reads only color and width; SharpKml's LineStyle also reads colorMode and gx:outerColor.
        /// </summary>
        internal override void ReadXml(XElement xml, Parser parser)
        {
            var color = parser.Value(xml, "color");
            Color = color == null ? (Color32?)null : Color32.Parse(color);
            Width = Parser.ParseDouble(parser.Value(xml, "width"));
        }

        internal override void WriteXml(XElement xml)
        {
            xml.Add(Serializer.Value("color", Color), Serializer.Value("width", Width));
        }
    }
}
