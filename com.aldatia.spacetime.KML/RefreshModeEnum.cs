using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="refreshModeEnum")]
	[System.SerializableAttribute()]
	public enum RefreshModeEnum {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("onChange")]
		OnChange,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("onInterval")]
		OnInterval,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("onExpire")]
		OnExpire,
	}
}
