// Stand-in for SharpKml.Dom.Document of the SharpKml library (not served): <Document>, with gx:balloonVisibility.
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public class Document : Container
    {
        public bool? GXBalloonVisibility { get; set; }

        internal override string TagName
        {
            get { return "Document"; }
        }

        internal override void ReadXml(XElement xml, Parser parser)
        {
            base.ReadXml(xml, parser);
            GXBalloonVisibility = Parser.ParseBool(parser.Value(xml, "balloonVisibility"));
        }

        internal override void WriteSimpleExtensions(XElement xml)
        {
            xml.Add(Serializer.Value(Parser.GxNamespace + "balloonVisibility", GXBalloonVisibility));
        }
    }
}
