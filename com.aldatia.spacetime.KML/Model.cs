/*
 * Holds a 3D model placement as geometry: altitude mode, orientation, location, scale, a link and
 * a resource map. The constructor sets only the altitude mode, to ClampToGround. That matches its
 * marked default, so the mode is left out of the XML until changed. The five child objects start
 * null and stay out of the output until assigned. Every property stores whatever it is given,
 * without checks.
 */
using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    [XmlType(TypeName = "ModelType")]
    public class Model : Geometry
    {
        public Model()
        {
            altitudeModeField = AltitudeModeEnum.ClampToGround;
        }

        private AltitudeModeEnum altitudeModeField; 
        private Orientation orientationField; 
        private Location locationField; 
        private Scale scaleField; 
        private Link linkField; 
        private ResourceMap resourceMapField;

        [XmlElement(ElementName = "altitudeMode", Type = typeof(AltitudeModeEnum))]
        [System.ComponentModel.DefaultValue(AltitudeModeEnum.ClampToGround)]
        public AltitudeModeEnum AltitudeMode 
        {
          get {return this.altitudeModeField;}
          set {this.altitudeModeField = value;}
        }

        [XmlElement(ElementName = "Orientation", Type = typeof(Orientation))]
        public Orientation Orientation 
        {
          get {return this.orientationField;}
          set {this.orientationField = value;}
        }

        [XmlElement(ElementName = "Location", Type = typeof(Location))]
        public Location Location 
        {
          get {return this.locationField;}
          set {this.locationField = value;}
        }

        [XmlElement(ElementName = "Scale", Type = typeof(Scale))]
        public Scale Scale 
        {
          get {return this.scaleField;}
          set {this.scaleField = value;}
        }

        [XmlElement(ElementName = "Link", Type = typeof(Link))]
        public Link Link 
        {
          get {return this.linkField;}
          set {this.linkField = value;}
        }

        [XmlElement(ElementName = "ResourceMap", Type = typeof(ResourceMap))]
        public ResourceMap ResourceMap 
        {
          get {return this.resourceMapField;}
         set {this.resourceMapField = value;}
        }
    }
}
