using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="ItemsChoiceType")]
	[System.SerializableAttribute()]
	public enum ItemsChoice {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("BalloonStyle")]
		BalloonStyle,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Document")]
		Document,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Feature")]
		Feature,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Folder")]
		Folder,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Geometry")]
		Geometry,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("GroundOverlay")]
		GroundOverlay,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Icon")]
		Icon,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("IconStyle")]
		IconStyle,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("LabelStyle")]
		LabelStyle,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("LatLonBox")]
		LatLonBox,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("LineString")]
		LineString,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("LineStyle")]
		LineStyle,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("LinearRing")]
		LinearRing,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Link")]
		Link,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("ListStyle")]
		ListStyle,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Location")]
		Location,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Lod")]
		Lod,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("LookAt")]
		LookAt,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Model")]
		Model,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("MultiGeometry")]
		MultiGeometry,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("NetworkLink")]
		NetworkLink,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Object")]
		Object,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Orientation")]
		Orientation,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Placemark")]
		Placemark,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Point")]
		Point,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("PolyStyle")]
		PolyStyle,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Polygon")]
		Polygon,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Region")]
		Region,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Scale")]
		Scale,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("ScreenOverlay")]
		ScreenOverlay,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("Style")]
		Style,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("StyleMap")]
		StyleMap,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("StyleSelector")]
		StyleSelector,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("TimePrimitive")]
		TimePrimitive,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("TimeSpan")]
		TimeSpan,
		
		/// <remarks/>
		[System.Xml.Serialization.XmlEnumAttribute("TimeStamp")]
		TimeStamp,
	}
}
