// Stand-in for SharpKml.Dom.Data of the SharpKml library (not served): <Data name="..."> with displayName and value.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>
    /// SharpKml's Data is a KmlObject with an id; this stub keeps only name, not id.
    /// </summary>
    public class Data : Element
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Value { get; set; }

        internal override string TagName
        {
            get { return "Data"; }
        }

        internal override void ReadXml(XElement xml, Parser parser)
        {
            Name = (string)xml.Attribute("name");
            DisplayName = parser.Value(xml, "displayName");
            Value = parser.Value(xml, "value");
        }

        internal override void WriteXml(XElement xml)
        {
            if (Name != null)
            {
                xml.Add(new XAttribute("name", Name));
            }
            xml.Add(Serializer.Value("displayName", DisplayName), Serializer.Value("value", Value));
        }
    }
}
