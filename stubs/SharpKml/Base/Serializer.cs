// Stand-in for SharpKml.Base.Serializer of the SharpKml library (not served): writes the Dom elements as KML 2.2 text.
// Serialize gives an indented document with its XML declaration, SerializeRaw the bare element on one line.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SharpKml.Dom;

namespace SharpKml.Base
{
    public class Serializer
    {
        public string Xml { get; private set; }

        public void Serialize(Element root)
        {
            Xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + ToRootXml(root).ToString();
        }

        public void SerializeRaw(Element root)
        {
            Xml = ToRootXml(root).ToString(SaveOptions.DisableFormatting);
        }

        private static XElement ToRootXml(Element root)
        {
            var xml = ToXml(root);
            if (xml.DescendantsAndSelf().Any(e => e.Name.Namespace == Parser.GxNamespace))
            {
                xml.Add(new XAttribute(XNamespace.Xmlns + "gx", Parser.GxNamespace.NamespaceName));
            }
            return xml;
        }

        internal static XElement ToXml(Element element)
        {
            if (element == null)
            {
                return null;
            }

            var xml = new XElement(Parser.KmlNamespace + element.TagName);
            element.WriteXml(xml);
            return xml;
        }

        // A simple KML value element; null (left out) when there is no value
        internal static XElement Value(XName name, object value)
        {
            if (value == null)
            {
                return null;
            }

            string text;
            if (value is bool)
            {
                text = (bool)value ? "1" : "0";
            }
            else if (value is double)
            {
                text = ((double)value).ToString(CultureInfo.InvariantCulture);
            }
            else if (value is AltitudeMode)
            {
                text = value.ToString();
                text = char.ToLowerInvariant(text[0]) + text.Substring(1);
            }
            else if (value is Uri)
            {
                text = ((Uri)value).OriginalString;
            }
            else
            {
                text = value.ToString();
            }

            return new XElement(name.Namespace == XNamespace.None ? Parser.KmlNamespace + name.LocalName : name, text);
        }
    }
}
