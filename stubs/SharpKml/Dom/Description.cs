// Stand-in for SharpKml.Dom.Description of the SharpKml library (not served): a feature's <description> text.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public class Description : Element
    {
        public string Text { get; set; }

        internal override string TagName
        {
            get { return "description"; }
        }

        internal override void ReadXml(XElement xml, Parser parser)
        {
            Text = xml.Value;
        }

        internal override void WriteXml(XElement xml)
        {
            xml.Add(Text);
        }
    }
}
