namespace com.aldatia.spacetime.KML
{
	
	using System.Xml.Serialization;
	
	
	/// <remarks/>
	public enum displayModeEnum {
		
		/// <remarks/>
		@default,
		
		/// <remarks/>
		hide,
	}
}
