namespace IgnoreThisKML22
{
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.2", IncludeInSchema = false)]
	public enum Item3ChoiceType
	{

		/// <remarks/>
		Link,

		/// <remarks/>
		Url,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.2", IncludeInSchema = false)]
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
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.2", IncludeInSchema = false)]
	public enum ItemsChoiceType
	{

		/// <remarks/>
		Alias,

		/// <remarks/>
		Data,

		/// <remarks/>
		Icon,

		/// <remarks/>
		ImagePyramid,

		/// <remarks/>
		ItemIcon,

		/// <remarks/>
		LatLonAltBox,

		/// <remarks/>
		LatLonBox,

		/// <remarks/>
		Link,

		/// <remarks/>
		Location,

		/// <remarks/>
		Lod,

		/// <remarks/>
		Orientation,

		/// <remarks/>
		Pair,

		/// <remarks/>
		Region,

		/// <remarks/>
		ResourceMap,

		/// <remarks/>
		Scale,

		/// <remarks/>
		SchemaData,

		/// <remarks/>
		Url,

		/// <remarks/>
		ViewVolume,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.2")]
	[System.Xml.Serialization.XmlRootAttribute("altitudeMode", Namespace = "http://earth.google.com/kml/2.2", IsNullable = false)]
	public enum altitudeModeEnumType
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
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.2")]
	[System.Xml.Serialization.XmlRootAttribute("colorMode", Namespace = "http://earth.google.com/kml/2.2", IsNullable = false)]
	public enum colorModeEnumType
	{

		/// <remarks/>
		normal,

		/// <remarks/>
		random,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.2")]
	[System.Xml.Serialization.XmlRootAttribute("displayMode", Namespace = "http://earth.google.com/kml/2.2", IsNullable = false)]
	public enum displayModeEnumType
	{

		/// <remarks/>
		@default,

		/// <remarks/>
		hide,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://earth.google.com/kml/2.2")]
	[System.Xml.Serialization.XmlRootAttribute("gridOrigin", Namespace = "http://earth.google.com/kml/2.2", IsNullable = false)]
	public enum gridOriginEnumType
	{

		/// <remarks/>
		lowerLeft,

		/// <remarks/>
		upperLeft,
	}
}
