/*
 * Extends LatLonBox with a minimum and a maximum altitude, both starting at 0. The setters store
 * any value as given. Nothing here keeps the minimum below the maximum or either one non-negative.
 */
using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{    
    [Serializable]
    [XmlType(TypeName = "LatLonAltBoxType")]
    public class LatLonAltBox : LatLonBox
    {
        public LatLonAltBox()
        {
            minAlt = 0;
            maxAlt = 0;
        }

        private double minAlt;
        private double maxAlt;

        [XmlElement(ElementName = "minAltitude", DataType = "double")]
        [System.ComponentModel.DefaultValue(0)]
        public double MinimumAltitude
        {
            get { return minAlt; }
            set { minAlt = value; }
        }
        [XmlElement(ElementName = "maxAltitude", DataType = "double")]
        [System.ComponentModel.DefaultValue(0)]
        public double MaximumAltitude
        {
            get { return maxAlt; }
            set { maxAlt = value; }
        }
    }
}
