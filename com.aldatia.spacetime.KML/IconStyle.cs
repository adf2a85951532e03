/*
 * Adds icon scale, heading, icon reference and hot spot to the inherited color settings. Scale
 * starts at 1 and has no marked default, so it is always written. Heading starts at 0, equal to
 * its marked default, so it is left out until changed. Icon and HotSpot stay null until set.
 */
namespace com.aldatia.spacetime.KML
{
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Drawing;
    using System;

    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "IconStyleType")]
    public class IconStyle : ColorStyle
    {
        public IconStyle() { this.scaleField = 1F; this.headingField = 0F; }

        private float scaleField;
        private float headingField;
        private IconStyleIcon iconField;

        private Vec2Type hotSpotField;

        [XmlElement(ElementName = "scale", DataType = "float")]
        public float Scale { get { return this.scaleField; } set { this.scaleField = value; } }

        [XmlElement(ElementName = "heading", DataType = "float")]
        [DefaultValue(typeof(float), "0")]
        public float Heading { get { return this.headingField; } set { this.headingField = value; } }

        [XmlElement(ElementName = "Icon", Type = typeof(IconStyleIcon))]
        public IconStyleIcon Icon { get { return this.iconField; } set { this.iconField = value; } }

        [XmlElement(ElementName = "hotSpot", Type = typeof(Vec2Type))]
        public Vec2Type HotSpot { get { return this.hotSpotField; } set { this.hotSpotField = value; } }
    }
}
