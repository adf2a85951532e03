namespace com.aldatia.spacetime.KML
{
	
	using System.Xml.Serialization;
	
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="gridOriginEnum")]
	public enum gridOriginEnum {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("lowerLeft")]
		lowerLeft,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("upperLeft")]
		upperLeft,
	}
}
