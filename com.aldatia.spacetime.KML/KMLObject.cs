using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace com.aldatia.spacetime.KML
{
	#region ICON

	/// <summary>
	/// Adds nothing to Link. It exists so the serializer writes it under its own type name,
	/// IconType.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "IconType")]
	public class Icon : Link
	{
		public Icon()
		{
		}
	}

	#endregion

	#region SCALE

	[Serializable]
	[XmlType(TypeName = "ScaleType")]
	public class Scale : ObjectType
	{
		private double xField;
		private double yField;
		private double zField;

		public Scale()
		{
			// These must equal the DefaultValue of 1. XmlSerializer skips writing a component
			// equal to the default and leaves the field untouched when the element is absent, so
			// an omitted x, y or z reads back as 1.0.
			xField = 1.0;
			yField = 1.0;
			zField = 1.0;
		}

		/// <summary>
		/// Scale factor along the X axis. Values greater than 1.0 increase the model size along the X axis. Values between 0.0 and 1.0 shrink the model.
		/// </summary>
		[XmlElement(ElementName = "x", DataType = "double")]
		[DefaultValue(1)]
		public double X
		{
			get { return xField; }
			set { xField = value; }
		}

		/// <summary>
		/// Scale factor along the Y axis. Values greater than 1.0 increase the model size along the Y axis. Values between 0.0 and 1.0 shrink the model.
		/// </summary>
		[XmlElement(ElementName = "y", DataType = "double")]
		[DefaultValue(1)]
		public double Y
		{
			get { return yField; }
			set { yField = value; }
		}

		/// <summary>
		/// Scale factor along the Z axis. Values greater than 1.0 increase the model size along the Z axis. Values between 0.0 and 1.0 shrink the model.
		/// </summary>
		[XmlElement(ElementName = "z", DataType = "double")]
		[DefaultValue(1)]
		public double Z
		{
			get { return zField; }
			set { zField = value; }
		}
	}

	#endregion

	#region TIMESPANS
	[Serializable]
	[XmlType(TypeName = "TimeSpanType")]
	public class TimeSpan : TimePrimitive
	{
		private string beginField;
		private string endField;

		[XmlElement(ElementName = "begin", DataType = "string")]
		public string Begin
		{
			get { return beginField; }
			set { beginField = value; }
		}

		[XmlElement(ElementName = "end", DataType = "string")]
		public string End
		{
			get { return endField; }
			set { endField = value; }
		}

		/// <summary>
		/// The beginning of this TimeSpan as a DateTime
		/// </summary>
		[XmlIgnore]
		public DateTime BeginDate
		{
			get
			{
				// Begin must hold text XmlConvert can parse as a date. Utc mode returns the value
				// as UTC.
				return System.Xml.XmlConvert.ToDateTime(beginField, System.Xml.XmlDateTimeSerializationMode.Utc);
			}
			set
			{
				// Utc mode converts the value to UTC before formatting, so the stored text carries
				// a Z suffix.
				beginField = System.Xml.XmlConvert.ToString(value, System.Xml.XmlDateTimeSerializationMode.Utc); 
			}
		}

		/// <summary>
		/// The end of this timespan
		/// </summary>
		[XmlIgnore]
		public DateTime EndDate
		{
			get
			{
				return System.Xml.XmlConvert.ToDateTime(endField, System.Xml.XmlDateTimeSerializationMode.Utc);
			}
			set
			{
				endField = System.Xml.XmlConvert.ToString(value, System.Xml.XmlDateTimeSerializationMode.Utc);
			}
		}
	}
	#endregion

	#region RESOURCE MAPS
	[Serializable]
	[XmlType(TypeName = "ResourceMapType")]
	public class ResourceMap : ObjectType
	{
		/// <summary>
		/// The XmlElement mapping writes each alias as a repeated Alias element with no wrapping
		/// element.
		/// </summary>
		private Alias[] aliasField;

		/// <summary>
		/// Contains one or more kml:Alias elements, which identify alternatives for a texture filename (or other resource like audio)
		/// </summary>
		[XmlElement(ElementName = "Alias", Type = typeof(Alias))]
		public Alias[] Alias
		{
			get { return aliasField; }
			set { aliasField = value; }
		}
	}
	#endregion

	#region SCHEMA DATA
	[Serializable]
	[XmlType(TypeName = "SchemaDataType")]
	public class SchemaDataType : ObjectType
	{
		private SimpleDataType[] simpleDataField;
		private string schemaUrlField;

		[XmlElement("SimpleData")]
		public SimpleDataType[] SimpleData
		{
			get { return simpleDataField; }
			set { simpleDataField = value; }
		}
		[XmlAttribute(DataType = "anyURI")]
		public string schemaUrl
		{
			get { return schemaUrlField; }
			set { schemaUrlField = value; }
		}
	}
	#endregion

	#region ALIASES
	[Serializable]
	[XmlType(TypeName = "AliasType")]
	public class Alias : ObjectType
	{
		private string targetHrefField;
		private string sourceHrefField;

		/// <summary>
		/// Relateive path to a file designeted by this alias.
		/// </summary>
		[XmlElement(ElementName = "targetHref", DataType = "anyURI")]
		public string targetHref
		{
			get { return targetHrefField; }
			set { targetHrefField = value; }
		}

		[XmlElement(ElementName = "sourceHref", DataType = "anyURI")]
		public string sourceHref
		{
			get { return sourceHrefField; }
			set { sourceHrefField = value; }
		}

		public Alias()
		{
		}
	}
	#endregion
}
