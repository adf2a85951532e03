// Stand-in for SharpKml.Dom.Feature of the SharpKml library (not served): id, name, description, style and extended data
// that placemarks, folders and documents share.
using System;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>
    /// This stub keeps only id, name, description, styleUrl, style selector and extended data,
    /// while SharpKml's Feature also holds visibility, open, snippet, region, time and other
    /// children.
    /// </summary>
    public abstract class Feature : Element
    {
        private Description _description;
        private StyleSelector _styleSelector;
        private ExtendedData _extendedData;

        public string Id { get; set; }

        public string Name { get; set; }

        public Description Description
        {
            get { return _description; }
            set { _description = Adopt(value); }
        }

        public Uri StyleUrl { get; set; }

        public StyleSelector StyleSelector
        {
            get { return _styleSelector; }
            set { _styleSelector = Adopt(value); }
        }

        public ExtendedData ExtendedData
        {
            get { return _extendedData; }
            set { _extendedData = Adopt(value); }
        }

        internal override void ReadXml(XElement xml, Parser parser)
        {
            Id = (string)xml.Attribute("id");
            Name = parser.Value(xml, "name");
            var styleUrl = parser.Value(xml, "styleUrl");
            StyleUrl = styleUrl == null ? null : new Uri(styleUrl, UriKind.RelativeOrAbsolute);
        }

        internal override void AddChild(Element child)
        {
            if (child is Description)
            {
                Description = (Description)child;
            }
            else if (child is StyleSelector)
            {
                StyleSelector = (StyleSelector)child;
            }
            else if (child is ExtendedData)
            {
                ExtendedData = (ExtendedData)child;
            }
        }

        internal override void WriteXml(XElement xml)
        {
            if (Id != null)
            {
                xml.Add(new XAttribute("id", Id));
            }
            xml.Add(Serializer.Value("name", Name), Serializer.ToXml(Description), Serializer.Value("styleUrl", StyleUrl),
                Serializer.ToXml(StyleSelector), Serializer.ToXml(ExtendedData));
        }
    }
}
