// Stand-in for SharpKml.Dom.LinearRing of the SharpKml library (not served): <LinearRing>.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>
    /// SharpKml's LinearRing also has altitudeMode, extrude and tessellate; this stub keeps only
    /// coordinates.
    /// </summary>
    public class LinearRing : Geometry
    {
        private CoordinateCollection _coordinates;

        public CoordinateCollection Coordinates
        {
            get { return _coordinates; }
            set { _coordinates = Adopt(value); }
        }

        internal override string TagName
        {
            get { return "LinearRing"; }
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
            xml.Add(Serializer.ToXml(Coordinates));
        }
    }
}
