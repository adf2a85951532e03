// Stand-in for SharpKml.Dom.Container of the SharpKml library (not served): a feature that holds features.
using System.Collections.Generic;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public abstract class Container : Feature
    {
        private readonly List<Feature> _features = new List<Feature>();

        public IEnumerable<Feature> Features
        {
            get { return _features; }
        }

        public void AddFeature(Feature feature)
        {
            _features.Add(Adopt(feature));
        }

        internal override void AddChild(Element child)
        {
            if (child is Feature)
            {
                AddFeature((Feature)child);
            }
            else
            {
                base.AddChild(child);
            }
        }

        // the gx simple extensions of the container, which follow ExtendedData in KML 2.2 order
        internal virtual void WriteSimpleExtensions(XElement xml)
        {
        }

        internal override void WriteXml(XElement xml)
        {
            base.WriteXml(xml);
            WriteSimpleExtensions(xml);
            foreach (var feature in _features)
            {
                xml.Add(Serializer.ToXml(feature));
            }
        }
    }
}
