using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="altitudeModeEnum")]
	public enum AltitudeModeEnum {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("clampToGround")]
		ClampToGround,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("relativeToGround")]
		RelativeToGround,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("absolute")]
		Absolute,
	}
}
