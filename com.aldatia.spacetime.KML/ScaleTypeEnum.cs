namespace com.aldatia.spacetime.KML
{
	
	using System.Xml.Serialization;
	
	
	/// <remarks/>
	public enum ScaleTypeEnum {
		
		/// <remarks/>
		Single,
		
		/// <remarks/>
		XY,
	}
}
