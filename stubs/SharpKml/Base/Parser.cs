// Stand-in for SharpKml.Base.Parser of the SharpKml library (not served): reads KML 2.2 text into the Dom elements.
// With namespaces the elements must be in the KML 2.2 (or gx) namespace; without, only their local names count.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SharpKml.Dom;

namespace SharpKml.Base
{
    public class Parser
    {
        internal static readonly XNamespace KmlNamespace = "http://www.opengis.net/kml/2.2";
        internal static readonly XNamespace GxNamespace = "http://www.google.com/kml/ext/2.2";

        private bool _namespaces = true;

        public Element Root { get; private set; }

        public void ParseString(string xml, bool namespaces)
        {
            _namespaces = namespaces;
            Root = Create(XDocument.Parse(xml).Root);
        }

        // Makes the element for a KML tag, reads its values and adds its child elements; null for anything it does not know
        internal Element Create(XElement xml)
        {
            Element element;
            switch (xml.Name.LocalName)
            {
                case "kml": element = new Kml(); break;
                case "Document": element = new Document(); break;
                case "Folder": element = new Folder(); break;
                case "Placemark": element = new Placemark(); break;
                case "Point": element = new Dom.Point(); break;
                case "LineString": element = new LineString(); break;
                case "LinearRing": element = new LinearRing(); break;
                case "Polygon": element = new Polygon(); break;
                case "outerBoundaryIs": element = new OuterBoundary(); break;
                case "innerBoundaryIs": element = new InnerBoundary(); break;
                case "MultiGeometry": element = new MultipleGeometry(); break;
                case "coordinates": element = new CoordinateCollection(); break;
                case "description": element = new Description(); break;
                case "ExtendedData": element = new ExtendedData(); break;
                case "Data": element = new Data(); break;
                case "Style": element = new Style(); break;
                case "LineStyle": element = new LineStyle(); break;
                case "PolyStyle": element = new PolygonStyle(); break;
                // SharpKml keeps a tag it does not know as an UnknownElement; here it is dropped
                // with everything inside it.
                default: return null;
            }

            if (!IsKml(xml))
            {
                return null;
            }

            element.ReadXml(xml, this);

            foreach (var child in xml.Elements().Where(IsKml))
            {
                var childElement = Create(child);
                if (childElement != null)
                {
                    element.AddChild(childElement);
                }
            }

            return element;
        }

        internal string Value(XElement xml, string name)
        {
            var child = xml.Elements().FirstOrDefault(e => e.Name.LocalName == name && IsKml(e));
            return child == null ? null : child.Value.Trim();
        }

        internal static bool? ParseBool(string text)
        {
            if (text == null)
            {
                return null;
            }
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        internal static double? ParseDouble(string text)
        {
            return text == null ? (double?)null : double.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static AltitudeMode? ParseAltitudeMode(string text)
        {
            AltitudeMode mode;
            return Enum.TryParse(text, true, out mode) ? mode : (AltitudeMode?)null;
        }

        private bool IsKml(XElement xml)
        {
            return !_namespaces || xml.Name.Namespace == KmlNamespace || xml.Name.Namespace == GxNamespace;
        }
    }
}
