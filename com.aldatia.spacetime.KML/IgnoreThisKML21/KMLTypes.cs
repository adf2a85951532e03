namespace IgnoreThisKML21
{
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1")]
	public enum altitudeModeEnum
	{

		/// <remarks/>
		clampToGround,

		/// <remarks/>
		relativeToGround,

		/// <remarks/>
		absolute,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1", IncludeInSchema = false)]
	public enum Item1ChoiceType
	{

		/// <remarks/>
		Link,

		/// <remarks/>
		Url,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1", IncludeInSchema = false)]
	public enum ItemChoiceType
	{

		/// <remarks/>
		bgColor,

		/// <remarks/>
		color,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1", IncludeInSchema = false)]
	public enum ItemsChoiceType
	{

		/// <remarks/>
		BalloonStyle,

		/// <remarks/>
		Document,

		/// <remarks/>
		Feature,

		/// <remarks/>
		Folder,

		/// <remarks/>
		Geometry,

		/// <remarks/>
		GroundOverlay,

		/// <remarks/>
		Icon,

		/// <remarks/>
		IconStyle,

		/// <remarks/>
		LabelStyle,

		/// <remarks/>
		LatLonBox,

		/// <remarks/>
		LineString,

		/// <remarks/>
		LineStyle,

		/// <remarks/>
		LinearRing,

		/// <remarks/>
		Link,

		/// <remarks/>
		ListStyle,

		/// <remarks/>
		Location,

		/// <remarks/>
		Lod,

		/// <remarks/>
		LookAt,

		/// <remarks/>
		Model,

		/// <remarks/>
		MultiGeometry,

		/// <remarks/>
		NetworkLink,

		/// <remarks/>
		Object,

		/// <remarks/>
		Orientation,

		/// <remarks/>
		Placemark,

		/// <remarks/>
		Point,

		/// <remarks/>
		PolyStyle,

		/// <remarks/>
		Polygon,

		/// <remarks/>
		Region,

		/// <remarks/>
		Scale,

		/// <remarks/>
		ScreenOverlay,

		/// <remarks/>
		Style,

		/// <remarks/>
		StyleMap,

		/// <remarks/>
		StyleSelector,

		/// <remarks/>
		TimePrimitive,

		/// <remarks/>
		TimeSpan,

		/// <remarks/>
		TimeStamp,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1")]
	public enum colorModeEnum
	{

		/// <remarks/>
		normal,

		/// <remarks/>
		random,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1")]
	public enum listItemTypeEnum
	{

		/// <remarks/>
		radioFolder,

		/// <remarks/>
		check,

		/// <remarks/>
		checkHideChildren,

		/// <remarks/>
		checkOffOnly,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1")]
	public enum refreshModeEnum
	{

		/// <remarks/>
		onChange,

		/// <remarks/>
		onInterval,

		/// <remarks/>
		onExpire,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1")]
	public enum styleStateEnum
	{

		/// <remarks/>
		normal,

		/// <remarks/>
		highlight,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1")]
	public enum unitsEnum
	{

		/// <remarks/>
		fraction,

		/// <remarks/>
		pixels,

		/// <remarks/>
		insetPixels,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.1")]
	public enum viewRefreshModeEnum
	{

		/// <remarks/>
		never,

		/// <remarks/>
		onRequest,

		/// <remarks/>
		onStop,

		/// <remarks/>
		onRegion,
	}
}
