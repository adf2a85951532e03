namespace com.aldatia.spacetime.KML
{
	
	using System.Xml.Serialization;
	
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="colorModeEnum")]
	public enum ColorModeEnum {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("normal")]
		Normal,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("random")]
		Random,
	}
}
