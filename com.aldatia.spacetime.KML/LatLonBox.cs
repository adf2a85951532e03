/*
 * Holds a bounding box as north, south, east and west edges plus a rotation. North and South are
 * clamped to -90..90. East, West and Rotation are wrapped into -180..180 with
 * Coordinate.NormalizeToRepeatingLimits, so every value set, including during deserialization,
 * lands in range. Each edge is normalized on its own, and the setters never compare North with
 * South or East with West.
 */
using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    [XmlType(TypeName = "LatLonBoxType")]
    [XmlInclude(typeof(LatLonAltBox))]
    public class LatLonBox : ObjectType
    {
        public LatLonBox()
        {
            // default is viewable entire globe.
           this.North = 90;
           this.South = -90;
           this.East = 180;
           this.West = -180;
        }

        public LatLonBox(double north, double south, double east, double west)
        {
            this.North = north;
            this.South = south;
            this.East = east;
            this.West = west;
        }

        /// <summary>
        /// Works like the four-value constructor but also sets Rotation, which is wrapped like the
        /// edges. Example: 270 becomes -90.
        /// </summary>
        public LatLonBox(double north, double south, double east, double west, double rotation)      
        {
            this.North = north;
            this.South = south;
            this.East = east;
            this.West = west;
            this.Rotation = rotation;
        }

        [XmlElement(ElementName = "north", DataType = "double")]
        [System.ComponentModel.DefaultValue(181)]
        public double North
        {
            get { return this.northField; }
            // Example: 100 becomes 90, and -95 becomes -90.
            set { this.northField = Math.Max(-90, Math.Min(90, value)); }
        }
        [XmlElement(ElementName = "south", DataType = "double")]
        [System.ComponentModel.DefaultValue(-181)]
        public double South
        {
            get { return this.southField; }
            set { this.southField = Math.Max(-90, Math.Min(90, value)); }
        }
        [System.ComponentModel.DefaultValue(181)]
        [XmlElement(ElementName = "east", DataType = "double")]
        public double East
        {
            get { return this.eastField; }
            // Example: 200 wraps to -160 and -190 to 170, while exactly 180 or -180 is kept.
            set { this.eastField = Coordinate.NormalizeToRepeatingLimits(value, -180, 180); }
        }
        [System.ComponentModel.DefaultValue(-181)]
        [XmlElement(ElementName = "west", DataType = "double")]
        public double West
        {
            get { return this.westField; }
            set { this.westField = Coordinate.NormalizeToRepeatingLimits(value, -180, 180); }
        }
        [System.ComponentModel.DefaultValue(0)]
        [XmlElement(ElementName = "rotation", DataType = "double")]
        public double Rotation
        {
            get { return this.rotationField; }
            set { this.rotationField = Coordinate.NormalizeToRepeatingLimits(value, -180, 180); }
        }

        private double northField;
        private double southField;
        private double eastField;
        private double westField;
        private double rotationField;
    }
}
