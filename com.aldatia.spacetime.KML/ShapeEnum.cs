using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="shapeEnumType")]
	public enum ShapeEnum {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("rectangle")]
		Rectangle,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("cylinder")]
		Cylinder,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("sphere")]
		Sphere,
	}
}
