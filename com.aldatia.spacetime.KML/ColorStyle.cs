/*
 * Holds a style's color and color mode for XML serialization. One KMLColor field sits behind three
 * views: a System.Drawing.Color, a string and a byte array. Each setter builds a fresh KMLColor
 * from its input, so whichever view was set last decides what all three return. Only the byte
 * array is serialized, as the hexBinary color element; the other two views are for code only.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;

using System.ComponentModel;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    [XmlInclude(typeof(LabelStyle))]
    [XmlInclude(typeof(PolyStyle))]
    [XmlInclude(typeof(IconStyle))]
    [XmlInclude(typeof(LineStyle))]
    [XmlType(TypeName = "ColorStyleType")]
    public class ColorStyle: ObjectType
    {
        // default, white.
        public ColorStyle()
        {
            // Normal matches the DefaultValue on ColorMode, so a new style writes no colorMode
            // element until the mode is changed.
            this.colorModeField = ColorModeEnum.Normal;
            this.colorField = new KMLColor("ffffffff");
        }

        private ColorModeEnum colorModeField;
        private KMLColor colorField;
        
        [XmlIgnore]
        public System.Drawing.Color Color {
            get { return this.colorField.Color; }
            set { this.colorField = new KMLColor(value); }
        }
        
        [XmlIgnore]
        public string ColorString {
            get { return this.colorField.ToString(); }
            set { this.colorField = new KMLColor(value); }
        }
        
        [XmlElement(DataType="hexBinary", ElementName = "color", Type=typeof(byte[]))]
        public byte[] ColorComponents
        {
            get { return this.colorField.ToByteArray();}
            set { this.colorField = new KMLColor(value);}
        }    

        [XmlElement(ElementName = "colorMode", Type = typeof(ColorModeEnum))]
        [DefaultValue(ColorModeEnum.Normal)]
        public ColorModeEnum ColorMode {
            get { return this.colorModeField; }
            set { this.colorModeField = value; }
        } 
    }
}
