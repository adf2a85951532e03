// Stand-in for SharpKml.Dom.InnerBoundary of the SharpKml library (not served): <innerBoundaryIs>, a hole of a polygon.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public class InnerBoundary : Element
    {
        private LinearRing _linearRing;

        public LinearRing LinearRing
        {
            get { return _linearRing; }
            set { _linearRing = Adopt(value); }
        }

        internal override string TagName
        {
            get { return "innerBoundaryIs"; }
        }

        internal override void AddChild(Element child)
        {
            if (child is LinearRing)
            {
                LinearRing = (LinearRing)child;
            }
        }

        internal override void WriteXml(XElement xml)
        {
            xml.Add(Serializer.ToXml(LinearRing));
        }
    }
}
