/*
 * Data classes for KML 2.1 that XmlSerializer maps to and from XML, with attributes fixing each
 * element name, XML data type and omitted default. Each class keeps its state in private fields
 * behind public properties, and constructors set the same defaults that the DefaultValue
 * attributes declare, so untouched values are left out of the output. Colors are held as KMLColor
 * objects and exposed both as System.Drawing.Color and as hexBinary byte arrays, and only the
 * byte-array form is serialized. The list wrappers keep their items in an untyped ArrayList and
 * hand out typed arrays, which lets Polygon serialize its inner boundaries as an array while
 * callers edit a live list. Properties that can hold several element kinds choose the element name
 * from the runtime type or from a choice-identifier member.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections;
using System.ComponentModel;
using System.Drawing;

namespace com.aldatia.spacetime.KML
{
	/// <summary>
	/// Camera view volume: four field-of-view extents and a near distance, each serialized as its
	/// own element and all zero after construction.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "ViewVolumeType")]
	public class ViewVolume : ObjectType
	{
		private double leftFovField;

		private double rightFovField;

		private double bottomFovField;

		private double topFovField;

		private double nearField;

		[XmlElement(ElementName = "leftFov", DataType = "double")]
		[DefaultValue(0)]
		public double leftFov
		{
			get
			{
				return this.leftFovField;
			}
			set
			{
				this.leftFovField = value;
			}
		}

		[XmlElement(ElementName = "rightFov", DataType = "double")]
		[DefaultValue(0)]
		public double rightFov
		{
			get
			{
				return this.rightFovField;
			}
			set
			{
				this.rightFovField = value;
			}
		}

		[XmlElement(ElementName = "bottomFov", DataType = "double")]
		[DefaultValue(0)]
		public double bottomFov
		{
			get
			{
				return this.bottomFovField;
			}
			set
			{
				this.bottomFovField = value;
			}
		}

		[XmlElement(ElementName = "topFov", DataType = "double")]
		[DefaultValue(0)]
		public double topFov
		{
			get
			{
				return this.topFovField;
			}
			set
			{
				this.topFovField = value;
			}
		}

		[XmlElement(ElementName = "near", DataType = "double")]
		[DefaultValue(0)]
		public double near
		{
			get
			{
				return this.nearField;
			}
			set
			{
				this.nearField = value;
			}
		}

		/// <summary>
		/// Sets every field to zero explicitly, which equals the declared defaults, so a fresh
		/// instance writes none of these elements.
		/// </summary>
		public ViewVolume()
		{
			this.leftFovField = 0;
			this.rightFovField = 0;
			this.bottomFovField = 0;
			this.topFovField = 0;
			this.nearField = 0;
		}
	}

	/// <summary>
	/// Time instant kept as the raw "when" string, so text that is not a full dateTime still
	/// round-trips unchanged through When.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "TimeStampType")]
	public class TimeStamp : TimePrimitive
	{
		private string whenField;

		[XmlElement(ElementName = "when", DataType = "string")]
		public string When
		{
			get
			{
				return this.whenField;
			}
			set
			{
				this.whenField = value;
			}
		}

		/// <summary>
		/// Typed view over the same string: each read parses whenField again, and each write
		/// replaces it, so When and WhenDate never disagree.
		/// </summary>
		public DateTime WhenDate
		{
			get
			{
				// XmlConvert throws FormatException when the stored text is not a valid
				// xsd:dateTime, and the Utc mode returns the value converted to UTC.
				return XmlConvert.ToDateTime(whenField, XmlDateTimeSerializationMode.Utc);
			}
			set
			{
				// The value is converted to UTC before formatting, so the stored text ends in "Z"
				// whatever the Kind of the DateTime passed in.
				whenField = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);
			}
		}
	}

	/// <summary>
	/// Balloon appearance whose background color can be written under either of two element names,
	/// picked by BackgroundColorName.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "BalloonStyleType")]
	public class BalloonStyle : ObjectType
	{
		/// <summary>
		/// Choice identifier for BackgroundColorComponents: on write it picks the element name
		/// used, and on read the serializer sets it to the name found.
		/// </summary>
		private BackgroundColorNameChoiceEnum bgColorName;

		private KMLColor bgColorField;

		private KMLColor textColorField;

		private string textField;

		private displayModeEnum displayModeField;

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public BackgroundColorNameChoiceEnum BackgroundColorName
		{
			get
			{
				return this.bgColorName;
			}
			set
			{
				this.bgColorName = value;
			}
		}

		/// <summary>
		/// Color-typed access to the background; the setter builds a new KMLColor, so the previous
		/// object is dropped rather than changed.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public Color BackgroundColor
		{
			get
			{
				return this.bgColorField.Color;
			}
			set
			{
				this.bgColorField = new KMLColor(value);
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public Color TextColor
		{
			get
			{
				return this.textColorField.Color;
			}
			set
			{
				this.textColorField = new KMLColor(value);
			}
		}

		/// <summary>
		/// String form of the text color; the setter hands the string to the KMLColor constructor,
		/// and the getter returns that object's ToString.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public string TextColorString
		{
			get
			{
				return this.textColorField.ToString();
			}
			set
			{
				this.textColorField = new KMLColor(value);
			}
		}

		/// <summary>
		/// The two element attributes, together with the choice identifier, let one property read
		/// either element name and write whichever BackgroundColorName selects. The getter creates
		/// the byte array from the KMLColor on each call.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("bgColor", Type = typeof(byte[]), DataType = "hexBinary")]
		[System.Xml.Serialization.XmlElementAttribute("color", DataType = "hexBinary", Type = typeof(byte[]))]
		[System.Xml.Serialization.XmlChoiceIdentifierAttribute("BackgroundColorName")]
		public byte[] BackgroundColorComponents
		{
			get
			{
				return this.bgColorField.ToByteArray();
			}
			set
			{
				this.bgColorField = new KMLColor(value);
			}
		}

		[XmlElement(ElementName = "text", DataType = "string")]
		public string text
		{
			get
			{
				return this.textField;
			}
			set
			{
				this.textField = value;
			}
		}

		[XmlElement(ElementName = "textColor", DataType = "hexBinary", Type = typeof(byte[]))]
		public byte[] TextColorComponents
		{
			get
			{
				return this.textColorField.ToByteArray();
			}
			set
			{
				this.textColorField = new KMLColor(value);
			}
		}

		[XmlElement(ElementName = "displayMode", Type = typeof(displayModeEnum))]
		public displayModeEnum displayMode
		{
			get
			{
				return this.displayModeField;
			}
			set
			{
				this.displayModeField = value;
			}
		}

		/// <summary>
		/// Both colors are created here, so the color getters have an object to read even when no
		/// color element was parsed.
		/// </summary>
		public BalloonStyle()
		{

			this.bgColorField = new KMLColor("ffffffff");
			this.textColorField = new KMLColor("ff000000");
			this.displayModeField = displayModeEnum.@default;
		}
	}



	/// <summary>
	/// Geometry collection backed by an untyped ArrayList; Add accepts only Geometry, so the casts
	/// in the indexer and ToArray succeed.
	/// </summary>
	public class GeometryList
	{
		ArrayList geometryList;

		[XmlIgnore()]
		public int Count
		{
			get
			{
				return geometryList.Count;
			}
		}

		[XmlIgnore()]
		public Geometry this[int index]
		{
			get
			{
				return (Geometry)geometryList[index];
			}
		}

		public GeometryList()
		{
			geometryList = new ArrayList();
		}

		/// <summary>
		/// ArrayList copies the array's elements, and a null array makes it throw
		/// ArgumentNullException, unlike SimpleGenericList below.
		/// </summary>
		public GeometryList(Geometry[] geometries)
		{
			geometryList = new ArrayList(geometries);
		}

		public void Clear()
		{
			geometryList.Clear();
		}

		public void Add(Geometry g)
		{
			geometryList.Add(g);
		}

		/// <summary>
		/// ArrayList.Remove drops only the first item that Equals the argument and does nothing
		/// when none matches.
		/// </summary>
		public void Remove(Geometry g)
		{
			geometryList.Remove(g);
		}

		/// <summary>
		/// ToArray(typeof(Geometry)) creates a new Geometry[] in insertion order; changes to it do
		/// not reach the list.
		/// </summary>
		public Geometry[] ToArray()
		{
			return (Geometry[])geometryList.ToArray(typeof(Geometry));
		}
	}


    /// <summary>
    /// Same wrapper as GeometryList but for Feature: a null array passed to the constructor throws,
    /// and null items are accepted by Add.
    /// </summary>
    public class FeatureList
    {
        ArrayList featureList;

        public int Count
        {
            get
            {
                return featureList.Count;
            }
        }

        public Feature this[int index]
        {
            get
            {
                return (Feature)featureList[index];
            }
        }

        public FeatureList()
        {
            featureList = new ArrayList();
        }

        public FeatureList(Feature[] features)
        {
            featureList = new ArrayList(features);
        }

        public void Clear()
        {
            featureList.Clear();
        }

        public void Add(Feature f)
        {
            featureList.Add(f);
        }

        public void Remove(Feature f)
        {
            featureList.Remove(f);
        }

        public Feature[] ToArray()
        {
            return (Feature[])featureList.ToArray(typeof(Feature));
        }
    }

	/// <summary>
	/// Feature that carries a single geometry.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "PlacemarkType")]
	public class Placemark : Feature
	{
		private Geometry geometryInstance;

		/// <summary>
		/// The serializer writes the element name that matches the geometry's runtime type, for
		/// example "Point" for a Point. A Geometry subclass not listed here cannot be serialized
		/// through this property, and reading picks the type from the element name.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("Model", Type = typeof(Model))]
		[System.Xml.Serialization.XmlElementAttribute("Polygon", Type = typeof(Polygon))]
		[System.Xml.Serialization.XmlElementAttribute("LinearRing", Type = typeof(LinearRing))]
		[System.Xml.Serialization.XmlElementAttribute("Point", Type = typeof(Point))]
		[System.Xml.Serialization.XmlElementAttribute("LineString", Type = typeof(LineString))]
		[System.Xml.Serialization.XmlElementAttribute("MultiGeometry", Type = typeof(MultiGeometry))]
		public Geometry Geometry
		{
			get
			{
				return this.geometryInstance;
			}
			set
			{
				this.geometryInstance = value;
			}
		}

		public Placemark()
		{
		}
        
        /// <summary>
        /// Constructors only set the inherited Name and Id and this class's Geometry; anything not
        /// passed keeps its default, so Geometry stays null unless given.
        /// </summary>
        public Placemark(Geometry g)
        {
            this.Geometry = g;
        }

        public Placemark(string name)
        {
			this.Name = name;
        }

        public Placemark(string name, string id)
        {
            this.Id = id;
            this.Name = name;
        }

        public Placemark(string name, Geometry g)
        {
			this.Name = name;
            this.Geometry = g;
        }

        public Placemark(string name, string id, Geometry g)
        {
            this.Id = id;
			this.Name = name;
            this.Geometry = g;
        }
	}

	/// <summary>
	/// Batch of edits aimed at the object addressed by targetHref.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "UpdateType")]
	public class Update : ObjectType
	{
		private string targetHrefField;

		private System.Object[] itemsField;

		[XmlElement(ElementName = "targetHref", DataType = "anyURI")]
		public string targetHref
		{
			get
			{
				return this.targetHrefField;
			}
			set
			{
				this.targetHrefField = value;
			}
		}

		/// <summary>
		/// Mixed array of Delete, Change and Create entries; each is written under the name of its
		/// runtime type, in array order.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("Delete", Type = typeof(Delete))]
		[System.Xml.Serialization.XmlElementAttribute("Change", Type = typeof(Change))]
		[System.Xml.Serialization.XmlElementAttribute("Create", Type = typeof(Create))]
		public System.Object[] Items
		{
			get
			{
				return this.itemsField;
			}
			set
			{
				this.itemsField = value;
			}
		}
	}

	/// <summary>
	/// Schema declaration: a list of SimpleField children plus name and id written as XML
	/// attributes, not elements.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "Schema")]
	public class SchemaType
	{
		private SimpleFieldType[] simpleFieldField;

		private string nameField;

		private string idField;

		[System.Xml.Serialization.XmlElementAttribute("SimpleField")]
		public SimpleFieldType[] SimpleField
		{
			get
			{
				return this.simpleFieldField;
			}
			set
			{
				this.simpleFieldField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "name", DataType = "string")]
		public string name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "id", DataType = "ID")]
		public string ID
		{
			get
			{
				return this.idField;
			}
			set
			{
				this.idField = value;
			}
		}
	}

	/// <summary>
	/// Network link settings; XmlInclude lets the serializer accept an Icon wherever a Link is
	/// expected.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "LinkType")]
	[XmlInclude(typeof(Icon))]
	public class Link : ObjectType
	{
		private float refreshIntervalField;

		private float viewRefreshTimeField;

		private float viewBoundScaleField;

		private string hrefField;

		private string viewFormatField;

		private string httpQueryField;

		private ViewRefreshModeEnum viewRefreshModeField;

		private RefreshModeEnum refreshModeField;

		[XmlElement(ElementName = "href", DataType = "string")]
		public string Href
		{
			get
			{
				return this.hrefField;
			}
			set
			{
				this.hrefField = value;
			}
		}

		[XmlElement(ElementName = "viewFormat", DataType = "string")]
		public string ViewFormat
		{
			get
			{
				return this.viewFormatField;
			}
			set
			{
				this.viewFormatField = value;
			}
		}

		[XmlElement(ElementName = "httpQuery", DataType = "string")]
		public string HttpQuery
		{
			get
			{
				return this.httpQueryField;
			}
			set
			{
				this.httpQueryField = value;
			}
		}

		/// <summary>
		/// RefreshInterval has no DefaultValue, so the serializer writes it every time, including
		/// the value 0.
		/// </summary>
		[XmlElement(ElementName = "refreshInterval", DataType = "float")]
		public float RefreshInterval
		{
			get
			{
				return this.refreshIntervalField;
			}
			set
			{
				this.refreshIntervalField = value;
			}
		}

		[XmlElement(ElementName = "viewRefreshTime", DataType = "float")]
		[DefaultValue(4f)]
		public float ViewRefreshTime
		{
			get
			{
				return this.viewRefreshTimeField;
			}
			set
			{
				this.viewRefreshTimeField = value;
			}
		}

		[XmlElement(ElementName = "viewBoundScale", DataType = "float")]
		[DefaultValue(1f)]
		public float ViewBoundScale
		{
			get
			{
				return this.viewBoundScaleField;
			}
			set
			{
				this.viewBoundScaleField = value;
			}
		}

		[XmlElement(ElementName = "viewRefreshMode", Type = typeof(ViewRefreshModeEnum))]
		[DefaultValue(ViewRefreshModeEnum.Never)]
		public ViewRefreshModeEnum ViewRefreshMode
		{
			get
			{
				return this.viewRefreshModeField;
			}
			set
			{
				this.viewRefreshModeField = value;
			}
		}

		[XmlElement(ElementName = "refreshMode", Type = typeof(RefreshModeEnum))]
		[DefaultValue(RefreshModeEnum.OnChange)]
		public RefreshModeEnum RefreshMode
		{
			get
			{
				return this.refreshModeField;
			}
			set
			{
				this.refreshModeField = value;
			}
		}

		/// <summary>
		/// These four assignments must keep matching the DefaultValue attributes above: 4, 1, Never
		/// and OnChange. Values equal to them are omitted when written, and a reader that leaves
		/// them unset then sees the same defaults.
		/// </summary>
		public Link()
		{
			this.viewRefreshTimeField = 4;
			this.viewBoundScaleField = 1;
			this.viewRefreshModeField = ViewRefreshModeEnum.Never;
			this.refreshModeField = RefreshModeEnum.OnChange;
		}
	}

	/// <summary>
	/// Line style that adds a width to the inherited color settings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "LineStyleType")]
	public class LineStyle : ColorStyle
	{
		private float widthField;

		/// <summary>
		/// The typeof(float),"1" form converts the string into the float 1, which matches the
		/// constructor default, so a width of 1 is not written.
		/// </summary>
		[XmlElement(ElementName = "width", DataType = "float")]
		[DefaultValue(typeof(float),"1")]
		public float Width
		{
			get
			{
				return this.widthField;
			}
			set
			{
				this.widthField = value;
			}
		}

		public LineStyle()
		{
			this.widthField = 1;
		}
	}

	/// <summary>
	/// Polygon made of one outer boundary and any number of inner boundaries, each boundary
	/// wrapping a LinearRing.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "PolygonType")]
	public class Polygon : GeometryElementsGeometry
	{
		private Boundary outerBoundaryField;

		/// <summary>
		/// Live list used by code; created in the constructor and replaced only by the
		/// InnerBoundaryArray setter.
		/// </summary>
		private SimpleGenericList<Boundary> innerBoundariesField;

		[System.Xml.Serialization.XmlElementAttribute("outerBoundaryIs", Type = typeof(Boundary))]
		public Boundary OuterBoundary
		{
			get
			{
				return this.outerBoundaryField;
			}
			set
			{
				this.outerBoundaryField = value;
			}
		}

		/// <summary>
		/// Array view used only for serialization: each innerBoundaryIs element becomes one
		/// Boundary, and the whole array comes back through the setter.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("innerBoundaryIs", Type = typeof(Boundary))]
		public Boundary[] InnerBoundaryArray
		{
			get
			{
				// Returns a new copy on each call, so writing into the returned array does not
				// change the polygon; use InnerBoundaries to edit.
				return innerBoundariesField.ToArray();
			}
			set
			{
				// Replaces the list outright; a null array gives an empty list because the
				// SimpleGenericList constructor skips null.
				innerBoundariesField = new SimpleGenericList<Boundary>(value);
			}
		}

		/// <summary>
		/// Read-only reference to the live list; Add and Remove on it change what
		/// InnerBoundaryArray returns next.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public SimpleGenericList<Boundary> InnerBoundaries
		{
			get
			{
				return innerBoundariesField;
			}
		}

		/// <summary>
		/// Shortcut that reads or replaces the ring inside OuterBoundary.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public LinearRing OuterRing
		{
			get
			{
				// Throws NullReferenceException when no outer boundary has been set, since the
				// constructor leaves it null.
				return this.outerBoundaryField.LinearRing;
			}
			set
			{
				// Wraps the ring in a new Boundary, so a Boundary set earlier through
				// OuterBoundary is replaced, not edited.
				this.outerBoundaryField = new Boundary(value);
			}
		}

		public Polygon()
		{

			this.innerBoundariesField = new SimpleGenericList<Boundary>();
		}
	}

	/// <summary>
	/// Custom data attached to a feature: typed Data and SchemaData entries, plus any other
	/// elements.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "ExtendedDataType")]
	public class ExtendedData
	{
		private DataType[] dataField;

		private SchemaDataType[] schemaDataField;

		private System.Xml.XmlElement[] anyField;

		[System.Xml.Serialization.XmlElementAttribute("Data")]
		public DataType[] Data
		{
			get
			{
				return this.dataField;
			}
			set
			{
				this.dataField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("SchemaData")]
		public SchemaDataType[] SchemaData
		{
			get
			{
				return this.schemaDataField;
			}
			set
			{
				this.schemaDataField = value;
			}
		}

		/// <summary>
		/// XmlAnyElement collects child elements that match neither Data nor SchemaData, so unknown
		/// content is kept and written back.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement[] Any
		{
			get
			{
				return this.anyField;
			}
			set
			{
				this.anyField = value;
			}
		}
	}

	/// <summary>
	/// Change request whose Items may be any of the KML object kinds listed below.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "ChangeType")]
	public class Change
	{
		private ObjectType[] itemsField;

		private ItemsChoice[] itemsElementNameField;

		/// <summary>
		/// Several listed types are related (Placemark is a Feature, Folder is a Container), so the
		/// runtime type alone cannot fix the element name. The serializer takes the name for
		/// Items[i] from ItemsElementName[i], so both arrays must have the same length and order.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("Feature", Type = typeof(Feature))]
		[System.Xml.Serialization.XmlElementAttribute("Folder", Type = typeof(Folder))]
		[System.Xml.Serialization.XmlElementAttribute("Geometry", Type = typeof(Geometry))]
		[System.Xml.Serialization.XmlElementAttribute("GroundOverlay", Type = typeof(GroundOverlay))]
		[System.Xml.Serialization.XmlElementAttribute("Icon", Type = typeof(Icon))]
		[System.Xml.Serialization.XmlElementAttribute("IconStyle", Type = typeof(IconStyle))]
		[System.Xml.Serialization.XmlElementAttribute("LatLonBox", Type = typeof(LatLonBox))]
		[System.Xml.Serialization.XmlElementAttribute("LabelStyle", Type = typeof(LabelStyle))]
		[System.Xml.Serialization.XmlElementAttribute("LinearRing", Type = typeof(LinearRing))]
		[System.Xml.Serialization.XmlElementAttribute("Link", Type = typeof(Link))]
		[System.Xml.Serialization.XmlElementAttribute("ListStyle", Type = typeof(ListStyle))]
		[System.Xml.Serialization.XmlElementAttribute("Location", Type = typeof(Location))]
		[System.Xml.Serialization.XmlElementAttribute("Lod", Type = typeof(LevelOfDetail))]
		[System.Xml.Serialization.XmlElementAttribute("LookAt", Type = typeof(LookAtType))]
		[System.Xml.Serialization.XmlElementAttribute("Model", Type = typeof(Model))]
		[System.Xml.Serialization.XmlElementAttribute("NetworkLink", Type = typeof(NetworkLink))]
		[System.Xml.Serialization.XmlElementAttribute("Style", Type = typeof(Style))]
		[System.Xml.Serialization.XmlElementAttribute("BalloonStyle", Type = typeof(BalloonStyle))]
		[System.Xml.Serialization.XmlElementAttribute("Placemark", Type = typeof(Placemark))]
		[System.Xml.Serialization.XmlElementAttribute("Point", Type = typeof(Point))]
		[System.Xml.Serialization.XmlElementAttribute("PolyStyle", Type = typeof(PolyStyle))]
		[System.Xml.Serialization.XmlElementAttribute("Polygon", Type = typeof(Polygon))]
		[System.Xml.Serialization.XmlElementAttribute("Region", Type = typeof(Region))]
		[System.Xml.Serialization.XmlElementAttribute("Scale", Type = typeof(Scale))]
		[System.Xml.Serialization.XmlElementAttribute("ScreenOverlay", Type = typeof(ScreenOverlay))]
		[System.Xml.Serialization.XmlElementAttribute("TimeStamp", Type = typeof(TimeStamp))]
		[System.Xml.Serialization.XmlElementAttribute("TimeSpan", Type = typeof(TimeSpan))]
		[System.Xml.Serialization.XmlElementAttribute("StyleSelector", Type = typeof(StyleSelector))]
		[System.Xml.Serialization.XmlElementAttribute("TimePrimitive", Type = typeof(TimePrimitive))]
		[System.Xml.Serialization.XmlElementAttribute("StyleMap", Type = typeof(StyleMap))]
		[System.Xml.Serialization.XmlElementAttribute("Object", Type = typeof(ObjectType))]
		[System.Xml.Serialization.XmlElementAttribute("Document", Type = typeof(Document))]
		[System.Xml.Serialization.XmlElementAttribute("LineString", Type = typeof(LineString))]
		[System.Xml.Serialization.XmlElementAttribute("LineStyle", Type = typeof(LineStyle))]
		[System.Xml.Serialization.XmlElementAttribute("MultiGeometry", Type = typeof(MultiGeometry))]
		[System.Xml.Serialization.XmlElementAttribute("Orientation", Type = typeof(Orientation))]
		[System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
		public ObjectType[] Items
		{
			get
			{
				return this.itemsField;
			}
			set
			{
				this.itemsField = value;
			}
		}
		/// <summary>
		/// Parallel name array for Items; XmlIgnore keeps it out of the XML itself, and the
		/// serializer fills it while reading.
		/// </summary>
		[XmlIgnore()]
		[XmlElement(ElementName = "ItemsElementName", Type = typeof(ItemsChoice))]
		public ItemsChoice[] ItemsElementName
		{
			get
			{
				return this.itemsElementNameField;
			}
			set
			{
				this.itemsElementNameField = value;
			}
		}
	}

	/// <summary>
	/// Holder for one LinearRing, used for both outerBoundaryIs and innerBoundaryIs in Polygon.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "boundaryType")]
	public class Boundary
	{
		private LinearRing ringField;

		[XmlElement(ElementName = "LinearRing", Type = typeof(LinearRing))]
		public LinearRing LinearRing
		{
			get
			{
				return this.ringField;
			}
			set
			{
				this.ringField = value;
			}
		}

		public Boundary()
		{
		}
        
        public Boundary(LinearRing ring)
        {
            this.LinearRing = ring;
        }
	}

	/// <summary>
	/// Image overlay placed on the ground within a LatLonBox at a given altitude and altitude mode.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "GroundOverlayType")]
	public class GroundOverlay : Overlay
	{
		private double altitudeField;

		private AltitudeModeEnum altitudeModeField;

		private LatLonBox boxField;

		[XmlElement(ElementName = "altitude", DataType = "double")]
		[DefaultValue(0)]
		public double Altitude
		{
			get
			{
				return this.altitudeField;
			}
			set
			{
				this.altitudeField = value;
			}
		}

		[XmlElement(ElementName = "altitudeMode", Type = typeof(AltitudeModeEnum))]
		[DefaultValue(AltitudeModeEnum.ClampToGround)]
		public AltitudeModeEnum AltitudeMode
		{
			get
			{
				return this.altitudeModeField;
			}
			set
			{
				this.altitudeModeField = value;
			}
		}

		[XmlElement(ElementName = "LatLonBox", Type = typeof(LatLonBox))]
		[DefaultValue(AltitudeModeEnum.ClampToGround)]
		public LatLonBox LatLonBox
		{
			get
			{
				return this.boxField;
			}
			set
			{
				this.boxField = value;
			}
		}

		/// <summary>
		/// Matches the declared defaults of 0 and ClampToGround, so neither element is written
		/// until changed; LatLonBox stays null.
		/// </summary>
		public GroundOverlay()
		{
			this.altitudeField = 0;
			this.altitudeModeField = AltitudeModeEnum.ClampToGround;
		}
	}

    /// <summary>
    /// Container subtype; the constructors only set the inherited Name and Id.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "FolderType")]
    public class Folder : Container
    {
        public Folder()
        {
        }

        public Folder(string name)
        {
            Name = name;
        }

        public Folder(string name, string id)
        {
            Id = id;
            Name = name;
        }
    }

	/// <summary>
	/// Typed wrapper over an ArrayList, with each read cast back to T and null arguments ignored.
	/// </summary>
	public class SimpleGenericList<T>
	{
		ArrayList objectList;

		public int Count
		{
			get{return objectList.Count;}
		}

		public T this[int index]
		{
			get
			{
				return (T)objectList[index];
			}
		}

		public SimpleGenericList()
		{
			objectList = new ArrayList();
		}

		/// <summary>
		/// A null array leaves the list empty, but null elements inside a non-null array are still
		/// added by AddRange.
		/// </summary>
		public SimpleGenericList(T[] items) : this()
		{
			if(items!=null)
			{
				objectList.AddRange(items);
			}
		}

		public void Clear()
		{
			objectList.Clear();
		}

		/// <summary>
		/// Null is skipped; for a value-type T the check is always true, so every value is added.
		/// </summary>
		public void Add(T item)
		{
			if(item!=null)
			objectList.Add(item);
		}

		/// <summary>
		/// Removes only the first item equal to the argument; a null argument or a missing item
		/// changes nothing.
		/// </summary>
		public void Remove(T item)
		{
			if(item!=null)
				objectList.Remove(item);
		}

		/// <summary>
		/// ArrayList.ToArray(typeof(T)) builds a new T[] of the current items, in insertion order.
		/// </summary>
		public T[] ToArray()
		{
			return (T[])objectList.ToArray(typeof(T));
		}
	}

	/// <summary>
	/// One named value in ExtendedData: name is an XML attribute, and the other two members are
	/// child elements.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "DataType")]
	public class DataType : ObjectType
	{
		private string displayNameField;

		private string valueField;

		private string nameField;

		/// <summary>
		/// Having no XML attributes, displayName and value are written as elements named exactly
		/// like the properties.
		/// </summary>
		public string displayName
		{
			get
			{
				return this.displayNameField;
			}
			set
			{
				this.displayNameField = value;
			}
		}

		public string value
		{
			get
			{
				return this.valueField;
			}
			set
			{
				this.valueField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}
	}

}
