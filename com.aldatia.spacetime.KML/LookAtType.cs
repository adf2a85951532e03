/*
 * Describes a viewpoint by position, altitude mode, range, tilt and heading. The setters clamp
 * latitude to -90..90 and tilt to 0..90. They wrap longitude into -180..180 and heading into
 * -360..360 with the Coordinate helpers. Altitude and range are stored as given.
 */
using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
	 [XmlType(TypeName = "LookAtType")]
	 public class LookAtType: ObjectType
    {
        private AltitudeModeEnum altitudeModeField;
        private double altitudeField;
        private double latitudeField;
        private double longitudeField;
        private double rangeField;
        private double tiltField;
        private double headingField;

        public LookAtType()
        {
            // ClampToGround matches AltitudeMode's marked default, so it is left out of the XML
            // until changed. Range is not set here and keeps the field default of 0; it has no
            // marked default, so it is always written.
            altitudeModeField = AltitudeModeEnum.ClampToGround;
            altitudeField = 0;
            latitudeField = 0;
            longitudeField = 0;
            tiltField = 0;
            headingField = 0;
        }

        [XmlElement(ElementName = "altitudeMode", Type = typeof(AltitudeModeEnum))]
        [System.ComponentModel.DefaultValue(AltitudeModeEnum.ClampToGround)]
        public AltitudeModeEnum AltitudeMode
        {
            get { return this.altitudeModeField; }
            set { this.altitudeModeField = value; }
        }

        [XmlElement(ElementName = "altitude", DataType = "double")]
        [System.ComponentModel.DefaultValue(0)]
        public double Altitude
        {
            get { return this.altitudeField;}
            set { this.altitudeField = value;}
        }

        [XmlElement(ElementName = "latitude", DataType = "double")]
        [System.ComponentModel.DefaultValue(0)]
        public double Latitude
        {
            get { return this.latitudeField; }
            // Example: 95 becomes 90, and -100 becomes -90.
            set { this.latitudeField = Coordinate.NormalizeToFixedLimits(value, -90, 90); }
        }

        [XmlElement(ElementName = "longitude", DataType = "double")]
        [System.ComponentModel.DefaultValue(0)]
        public double Longitude
        {
            get { return this.longitudeField; }
            set { this.longitudeField = Coordinate.NormalizeToRepeatingLimits(value, -180, 180); }
        }

        [XmlElement(ElementName = "range", DataType = "double")]
        public double Range
        {
            get { return this.rangeField; }
            set { this.rangeField = value; }
        }

        [XmlElement(ElementName = "tilt", DataType = "double")]
        [System.ComponentModel.DefaultValue(0)]
        public double Tilt
        {
            get { return this.tiltField; }
            // Example: 120 becomes 90, and -10 becomes 0.
            set { this.tiltField = Coordinate.NormalizeToFixedLimits(value, 0, 90); }
        }

        [XmlElement(ElementName = "heading", DataType = "double")]
        [System.ComponentModel.DefaultValue(0)]
        public double Heading
        {
            get { return this.headingField; }
            // The span is 720, so 400 becomes -320 and -370 becomes 350, while 360 and -360 stay
            // as given.
            set { this.headingField = Coordinate.NormalizeToRepeatingLimits(value, -360, 360); }
        }
    }
}
