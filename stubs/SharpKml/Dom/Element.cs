// Stand-in for SharpKml.Dom.Element of the SharpKml library (not served): the base of every KML element,
// with its Parent; each element reads and writes its own part of the KML 2.2 XML.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public abstract class Element
    {
        public Element Parent { get; internal set; }

        internal abstract string TagName { get; }

        // the element's own values (attributes and simple child elements)
        internal virtual void ReadXml(XElement xml, Parser parser)
        {
        }

        // a child element the parser made
        internal virtual void AddChild(Element child)
        {
        }

        internal virtual void WriteXml(XElement xml)
        {
        }

        internal T Adopt<T>(T child) where T : Element
        {
            if (child != null)
            {
                child.Parent = this;
            }
            return child;
        }
    }
}
