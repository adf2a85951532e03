namespace com.aldatia.spacetime.KML
{
	
	using System.Xml.Serialization;
	
	
	/// <remarks/>
	public enum LinkElementNameChoiceEnum {
		
		/// <remarks/>
		Link,
		
		/// <remarks/>
		Url,
	}
}
