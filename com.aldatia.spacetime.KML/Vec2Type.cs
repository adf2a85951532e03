/*
 * Holds a two-axis value as x and y attributes, each with its own units attribute. New instances
 * start at 1 and 1 in Fraction units. No member has a marked default, so all four attributes are
 * always written, and values are stored without checks.
 */
namespace com.aldatia.spacetime.KML
{
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlType(TypeName = "vec2Type")]
    public class Vec2Type : ObjectType
    {
        public Vec2Type() { this.xField = 1; this.yField = 1; this.xUnitsField = UnitsEnum.Fraction; this.yUnitsField = UnitsEnum.Fraction; }
        private double xField;
        private double yField;
        private UnitsEnum xUnitsField;
        private UnitsEnum yUnitsField;

        [XmlAttribute(AttributeName = "x", DataType = "double")]
        public double x { get { return this.xField; } set { this.xField = value; } }


        [XmlAttribute(AttributeName = "y", DataType = "double")]
        public double y { get { return this.yField; } set { this.yField = value; } }


        [XmlAttribute()]
        public UnitsEnum xunits { get { return this.xUnitsField; } set { this.xUnitsField = value; } }


        [XmlAttribute()]
        public UnitsEnum yunits { get { return this.yUnitsField; } set { this.yUnitsField = value; } }
    }
}
