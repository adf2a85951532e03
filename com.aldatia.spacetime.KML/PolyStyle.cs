/*
 * Adds fill and outline flags to the inherited color settings. Both start true, matching their
 * marked defaults, so the XML carries them only when one is set to false.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    [XmlType(TypeName = "PolyStyleType")]
    public class PolyStyle : ColorStyle
    {
       public PolyStyle() { this.fillField = true; this.outlineField = true; }

      private bool fillField;
      private bool outlineField;

      [DefaultValue(true)]
      [XmlElement(ElementName = "fill", DataType = "boolean")]
      public bool Fill { get { return this.fillField; } set { this.fillField = value; } }

      [DefaultValue(true)]
      [XmlElement(ElementName = "outline", DataType = "boolean")]
      public bool Outline { get { return this.outlineField; } set { this.outlineField = value; } }
   }
}
