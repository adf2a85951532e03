// Stand-in for SharpKml.Dom.PolygonStyle of the SharpKml library (not served): <PolyStyle> colour and fill.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>
    /// SharpKml's PolygonStyle also has Outline and ColorMode, which are not kept here.
    /// </summary>
    public class PolygonStyle : Element
    {
        public Color32? Color { get; set; }

        public bool? Fill { get; set; }

        internal override string TagName
        {
            get { return "PolyStyle"; }
        }

        internal override void ReadXml(XElement xml, Parser parser)
        {
            var color = parser.Value(xml, "color");
            Color = color == null ? (Color32?)null : Color32.Parse(color);
            Fill = Parser.ParseBool(parser.Value(xml, "fill"));
        }

        internal override void WriteXml(XElement xml)
        {
            xml.Add(Serializer.Value("color", Color), Serializer.Value("fill", Fill));
        }
    }
}
