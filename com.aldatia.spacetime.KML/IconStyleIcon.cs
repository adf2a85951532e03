/*
 * Holds an icon's location string, serialized as an href element typed anyURI.
 */
namespace com.aldatia.spacetime.KML
{
    using System.Xml.Serialization;

    [System.Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "IconStyleIconType")]
    public class IconStyleIcon : ObjectType
    {
        private string hrefField;

        [XmlElement(ElementName = "href", DataType = "anyURI")]
        public string href { get { return this.hrefField; } set { this.hrefField = value; } }
    }
}
