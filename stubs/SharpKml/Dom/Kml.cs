// Stand-in for SharpKml.Dom.Kml of the SharpKml library (not served): the <kml> root and its one Feature.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public class Kml : Element
    {
        private Feature _feature;

        public Feature Feature
        {
            get { return _feature; }
            set { _feature = Adopt(value); }
        }

        internal override string TagName
        {
            get { return "kml"; }
        }

        internal override void AddChild(Element child)
        {
            if (child is Feature)
            {
                Feature = (Feature)child;
            }
        }

        internal override void WriteXml(XElement xml)
        {
            xml.Add(Serializer.ToXml(Feature));
        }
    }
}
