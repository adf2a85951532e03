// Stand-in for SharpKml.Dom.Point of the SharpKml library (not served): <Point> with one coordinate.
using System.Linq;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>
    /// SharpKml's Point also has Extrude and AltitudeMode; only the coordinate is kept here.
    /// </summary>
    public class Point : Geometry
    {
        public Vector Coordinate { get; set; }

        internal override string TagName
        {
            get { return "Point"; }
        }

        internal override void AddChild(Element child)
        {
            if (child is CoordinateCollection)
            {
                Coordinate = ((CoordinateCollection)child).FirstOrDefault();
            }
        }

        internal override void WriteXml(XElement xml)
        {
            if (Coordinate != null)
            {
                var coordinates = new CoordinateCollection();
                coordinates.Add(Coordinate);
                xml.Add(Serializer.ToXml(coordinates));
            }
        }
    }
}
