/*
 * Keeps a container's child features in one list and exposes it two ways. Items is an array view
 * for XmlSerializer, in which each element name selects the concrete Feature type to create.
 * Features hands code the live list itself.
 */
using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    [XmlType(TypeName = "ContainerType")]
    [XmlInclude(typeof(Folder))]
    [XmlInclude(typeof(Document))]
    public abstract class Container : Feature
    {
        public Container()
        {
            featuresField = new SimpleGenericList<Feature>();
        }

        private SimpleGenericList<Feature> featuresField;

        [XmlElement(ElementName = "ScreenOverlay", Type = typeof(ScreenOverlay))]
        [XmlElement(ElementName = "Folder", Type = typeof(Folder))]
        [XmlElement(ElementName = "PhotoOverlay", Type = typeof(PhotoOverlay))]
        [XmlElement(ElementName = "NetworkLink", Type = typeof(NetworkLink))]
        [XmlElement(ElementName = "Placemark", Type = typeof(Placemark))]
        [XmlElement(ElementName = "GroundOverlay", Type = typeof(GroundOverlay))]
        [XmlElement(ElementName = "Document", Type = typeof(Document))]
        public Feature[] Items
        {
            get { return this.featuresField.ToArray(); }
            // This replaces the list object, so a list reference taken earlier from Features no
            // longer belongs to this container once Items is set.
            set { this.featuresField = new SimpleGenericList<Feature>(value); }
        }

        [XmlIgnore]
        public SimpleGenericList<Feature> Features
        {
            get { return this.featuresField; }
        }
    }
}
