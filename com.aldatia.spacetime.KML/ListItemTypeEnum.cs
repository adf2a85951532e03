using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="listItemTypeEnum")]
	[System.SerializableAttribute()]
	public enum ListItemTypeEnum {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("radioFolder")]
		RadioFolder,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("check")]
		Check,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("checkHideChildren")]
		CheckHideChildren,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("checkOffOnly")]
		CheckOffOnly,
	}
}
