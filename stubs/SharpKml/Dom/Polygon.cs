// Stand-in for SharpKml.Dom.Polygon of the SharpKml library (not served): <Polygon> with its outer and inner boundaries.
using System.Collections.Generic;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>
    /// SharpKml's Polygon also has Extrude, which this stub neither stores nor reads or writes.
    /// </summary>
    public class Polygon : Geometry
    {
        private OuterBoundary _outerBoundary;
        private readonly List<InnerBoundary> _innerBoundaries = new List<InnerBoundary>();

        public AltitudeMode? AltitudeMode { get; set; }

        public bool? Tessellate { get; set; }

        public OuterBoundary OuterBoundary
        {
            get { return _outerBoundary; }
            set { _outerBoundary = Adopt(value); }
        }

        public IEnumerable<InnerBoundary> InnerBoundary
        {
            get { return _innerBoundaries; }
        }

        public void AddInnerBoundary(InnerBoundary innerBoundary)
        {
            _innerBoundaries.Add(Adopt(innerBoundary));
        }

        internal override string TagName
        {
            get { return "Polygon"; }
        }

        internal override void ReadXml(XElement xml, Parser parser)
        {
            Tessellate = Parser.ParseBool(parser.Value(xml, "tessellate"));
            AltitudeMode = Parser.ParseAltitudeMode(parser.Value(xml, "altitudeMode"));
        }

        internal override void AddChild(Element child)
        {
            if (child is OuterBoundary)
            {
                OuterBoundary = (OuterBoundary)child;
            }
            else if (child is InnerBoundary)
            {
                AddInnerBoundary((InnerBoundary)child);
            }
        }

        internal override void WriteXml(XElement xml)
        {
            xml.Add(Serializer.Value("tessellate", Tessellate), Serializer.Value("altitudeMode", AltitudeMode), Serializer.ToXml(OuterBoundary));
            foreach (var innerBoundary in _innerBoundaries)
            {
                xml.Add(Serializer.ToXml(innerBoundary));
            }
        }
    }
}
