// Stand-in for SharpKml.Dom.MultipleGeometry of the SharpKml library (not served): <MultiGeometry>.
using System.Collections.Generic;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>
    /// Children come only through parsing here; SharpKml also offers a public AddGeometry method.
    /// </summary>
    public class MultipleGeometry : Geometry
    {
        private readonly List<Geometry> _geometry = new List<Geometry>();

        public IEnumerable<Geometry> Geometry
        {
            get { return _geometry; }
        }

        internal override string TagName
        {
            get { return "MultiGeometry"; }
        }

        internal override void AddChild(Element child)
        {
            if (child is Geometry)
            {
                _geometry.Add(Adopt((Geometry)child));
            }
        }

        internal override void WriteXml(XElement xml)
        {
            foreach (var geometry in _geometry)
            {
                xml.Add(Serializer.ToXml(geometry));
            }
        }
    }
}
