using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="styleStateEnum")]
	[System.SerializableAttribute()]
	public enum StyleStateEnum {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("normal")]
		Normal,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("highlight")]
		Highlight,
	}
}
