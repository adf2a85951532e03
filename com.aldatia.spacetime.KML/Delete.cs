/*
 * Lists the features named in a delete request. Items starts null, and each entry is serialized
 * under the element name of its concrete type, limited to the five types listed.
 */
using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    [XmlType(TypeName = "DeleteType")]
    public class Delete
    {
        [XmlElement(ElementName = "ScreenOverlay", Type = typeof(ScreenOverlay))]
        [XmlElement(ElementName = "GroundOverlay", Type = typeof(GroundOverlay))]
        [XmlElement(ElementName = "Placemark", Type = typeof(Placemark))]
        [XmlElement(ElementName = "Folder", Type = typeof(Folder))]
        [XmlElement(ElementName = "Document", Type = typeof(Document))]
        public Feature[] Items { get; set; }
        public Delete() { }
    }
}
