using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="itemIconStateEnum")]
	[System.SerializableAttribute()]
	public enum ItemIconStateEnum {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("open")]
		Open,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("closed")]
		Closed,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("error")]
		Error,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("fetching0")]
		Fetching0,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("fetching1")]
		Fetching1,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("fetching2")]
		Fetching2,
	}
}
