// Stand-in for SharpKml.Dom.LineString of the SharpKml library (not served): <LineString>.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>
    /// SharpKml's LineString also has Extrude, which this stub neither stores nor reads or writes.
    /// </summary>
    public class LineString : Geometry
    {
        private CoordinateCollection _coordinates;

        public AltitudeMode? AltitudeMode { get; set; }

        public bool? Tessellate { get; set; }

        public CoordinateCollection Coordinates
        {
            get { return _coordinates; }
            set { _coordinates = Adopt(value); }
        }

        internal override string TagName
        {
            get { return "LineString"; }
        }

        internal override void ReadXml(XElement xml, Parser parser)
        {
            Tessellate = Parser.ParseBool(parser.Value(xml, "tessellate"));
            AltitudeMode = Parser.ParseAltitudeMode(parser.Value(xml, "altitudeMode"));
        }

        internal override void AddChild(Element child)
        {
            if (child is CoordinateCollection)
            {
                Coordinates = (CoordinateCollection)child;
            }
        }

        internal override void WriteXml(XElement xml)
        {
            xml.Add(Serializer.Value("tessellate", Tessellate), Serializer.Value("altitudeMode", AltitudeMode), Serializer.ToXml(Coordinates));
        }
    }
}
