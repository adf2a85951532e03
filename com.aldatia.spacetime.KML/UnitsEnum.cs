using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="unitsEnum")]
	public enum UnitsEnum {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("fraction")]
		Fraction,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("pixels")]
		Pixels,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("insetPixels")]
		InsetPixels,
	}
}
