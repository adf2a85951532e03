// Stand-in for SharpKml.Dom.Placemark of the SharpKml library (not served): <Placemark> and its Geometry.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public class Placemark : Feature
    {
        private Geometry _geometry;

        public Geometry Geometry
        {
            get { return _geometry; }
            set { _geometry = Adopt(value); }
        }

        internal override string TagName
        {
            get { return "Placemark"; }
        }

        internal override void AddChild(Element child)
        {
            if (child is Geometry)
            {
                Geometry = (Geometry)child;
            }
            else
            {
                base.AddChild(child);
            }
        }

        internal override void WriteXml(XElement xml)
        {
            base.WriteXml(xml);
            xml.Add(Serializer.ToXml(Geometry));
        }
    }
}
