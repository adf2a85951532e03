/*
 * Holds an x and a y scale as child elements, both starting at 1. That equals their marked default
 * of 1, so each is written only when set to another value. Any float is accepted.
 */
using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    public class XYScaleType
    {
        public XYScaleType()
        {
            xField = 1;
            yField = 1;
        }

        private float xField;
        private float yField;

        [XmlElement(ElementName = "x", DataType = "float")]
        [System.ComponentModel.DefaultValue(1f)]
        public float X
        {
            get { return this.xField; }
            set { this.xField = value; }
        }

        [XmlElement(ElementName = "y", DataType = "float")]
        [System.ComponentModel.DefaultValue(1f)]
        public float Y
        {
            get { return this.yField; }
            set { this.yField = value; }
        }
    }
}
