using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="viewRefreshModeEnum")]
	[System.SerializableAttribute()]
	public enum ViewRefreshModeEnum {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("never")]
		Never,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("onRequest")]
		OnRequest,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("onStop")]
		OnStop,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("onRegion")]
		OnRegion,
	}
}
