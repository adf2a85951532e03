// Stand-in for SharpKml.Dom.Style of the SharpKml library (not served): <Style> with its line and polygon styles.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>
    /// Only line and polygon styles are held here; SharpKml's Style also holds icon, label, balloon
    /// and list styles.
    /// </summary>
    public class Style : StyleSelector
    {
        private LineStyle _line;
        private PolygonStyle _polygon;

        public LineStyle Line
        {
            get { return _line; }
            set { _line = Adopt(value); }
        }

        public PolygonStyle Polygon
        {
            get { return _polygon; }
            set { _polygon = Adopt(value); }
        }

        internal override string TagName
        {
            get { return "Style"; }
        }

        internal override void AddChild(Element child)
        {
            if (child is LineStyle)
            {
                Line = (LineStyle)child;
            }
            else if (child is PolygonStyle)
            {
                Polygon = (PolygonStyle)child;
            }
        }

        internal override void WriteXml(XElement xml)
        {
            xml.Add(Serializer.ToXml(Line), Serializer.ToXml(Polygon));
        }
    }
}
