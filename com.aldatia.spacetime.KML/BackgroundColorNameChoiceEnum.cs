namespace com.aldatia.spacetime.KML
{
	
	using System.Xml.Serialization;
	
	
	/// <remarks/>
	public enum BackgroundColorNameChoiceEnum {
		
		/// <remarks/>
		bgColor,
		
		/// <remarks/>
		color,
	}
}
