/*
 * Models KML documents as classes that XmlSerializer writes to and reads from KML XML. Every
 * element type derives from the abstract ObjectType, so each can carry an id and a targetId.
 * Features hold names, styles, views, time and region data, geometries hold coordinate lists or
 * nested geometries, and Style groups the sub-styles a Feature can list inline. Colors are kept as
 * KMLColor values, which convert between GDI+ Color and KML's alpha, blue, green, red order, and
 * only their byte-array view is serialized. Several XmlIgnore properties read and write the same
 * backing field as a serialized property, so assigning either one replaces what the other returns.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Drawing;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

namespace com.aldatia.spacetime.KML
{
    #region base object types: Object, Geometry, Feature, Overlay, Style, etc.

    /// <summary>
    /// Everything can have an ID.
    /// </summary>
    /// <remarks>
    /// Base for all others, abstract because this is XMLSerialized.
    /// </remarks>
    [Serializable]
    [XmlInclude(typeof(ViewVolume))]
    [XmlInclude(typeof(LineString))]
    [XmlInclude(typeof(Polygon))]
    [XmlInclude(typeof(MultiGeometry))]
    [XmlInclude(typeof(Model))]
    [XmlInclude(typeof(StyleSelector))]
    [XmlInclude(typeof(Style))]
    [XmlInclude(typeof(StyleMap))]
    [XmlInclude(typeof(ColorStyle))]
    [XmlInclude(typeof(LineStyle))]
    [XmlInclude(typeof(PolyStyle))]
    [XmlInclude(typeof(IconStyle))]
    [XmlInclude(typeof(IconStyleIcon))]
    [XmlInclude(typeof(LabelStyle))]
    [XmlInclude(typeof(BalloonStyle))]
    [XmlInclude(typeof(ListStyle))]
    [XmlInclude(typeof(LookAtType))]
    [XmlInclude(typeof(Camera))]
    [XmlInclude(typeof(Scale))]
    [XmlInclude(typeof(Point))]
    [XmlInclude(typeof(Location))]
    [XmlInclude(typeof(Link))]
    [XmlInclude(typeof(Icon))]
    [XmlInclude(typeof(TimePrimitive))]
    [XmlInclude(typeof(TimeSpan))]
    [XmlInclude(typeof(GeometryElementsGeometry))]
    [XmlInclude(typeof(LevelOfDetail))]
    [XmlInclude(typeof(LatLonBox))]
    [XmlInclude(typeof(LatLonAltBox))]
    [XmlInclude(typeof(Feature))]
    [XmlInclude(typeof(ResourceMap))]
    [XmlInclude(typeof(Alias))]
    [XmlInclude(typeof(ItemIcon))]
    [XmlInclude(typeof(DataType))]
    [XmlInclude(typeof(SchemaDataType))]
    [XmlInclude(typeof(Orientation))]
    [XmlInclude(typeof(LinearRing))]
    [XmlInclude(typeof(Region))]
    [XmlInclude(typeof(Container))]
    [XmlInclude(typeof(Document))]
    [XmlInclude(typeof(Folder))]
    [XmlType(TypeName = "ObjectType")]
    [XmlInclude(typeof(Placemark))]
    [XmlInclude(typeof(NetworkLink))]
    [XmlInclude(typeof(Overlay))]
    [XmlInclude(typeof(GroundOverlay))]
    [XmlInclude(typeof(ScreenOverlay))]
    [XmlInclude(typeof(PhotoOverlay))]
    [XmlInclude(typeof(Geometry))]
    public abstract class ObjectType
    {
        #region members

        /// <summary>
        /// Backs Id. It stays null until assigned, and XmlSerializer writes no id attribute for a
        /// null string.
        /// </summary>
        private string idField;
        /// <summary>
        /// Backs TargetId. Like idField it starts null, so no targetId attribute is written unless
        /// a value is assigned.
        /// </summary>
        private string targetIdField; //only used for KML 2.2 or greater

        #endregion

        #region constructors

        /// <summary>
        /// Derived types chain to this constructor, and XmlSerializer needs a parameterless
        /// constructor on each concrete type it creates before it fills in properties from the XML.
        /// </summary>
        public ObjectType()
        {
        }

        /// <summary>
        /// Assigns through the Id property, so it behaves the same as setting Id after
        /// construction.
        /// </summary>
        public ObjectType(string id)
        {
            this.Id = id;
        }

        #endregion

        #region accessors and mutators

        /// <summary>
        /// xs:ID.  Identifies the object so it can be referred to by StyleUrl tags or NetworkLink refreshes.
        /// </summary>
        [XmlAttribute(AttributeName = "id", DataType = "ID")]
        public string Id
        {
            get
            {
                return idField;
            }

            set
            {
                idField = value;
            }
        }

        /// <summary>
        /// Stored exactly as given and written as an NCName-typed attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "targetId", DataType = "NCName")]
        public string TargetId
        {
            get
            {
                return targetIdField;
            }

            set
            {
                targetIdField = value;
            }
        }


        #endregion
    }

    /// <summary>
    /// Provides simple interface to defining rotation per Google Earth specs.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "OrientationType")]
    public class Orientation : ObjectType
    {
        #region members

        /// <summary>
        /// The three angle fields are assigned directly by the constructor but only through the
        /// normalizing setters afterwards, so a value read back can differ from the one assigned.
        /// </summary>
        private double headingField;
        private double tiltField;
        private double rollField;

        #endregion

        #region constructors

        public Orientation():base()
        {
            this.headingField = 0.0; //A heading of 0 (the default value) indicates North.
            this.tiltField = 0.0; //The default value for tilt is 0 (nadir)
            this.rollField = 0.0; //The default value for roll is 0
        }

        #endregion

        #region accessors and mutators

        /// <summary>
        /// All three angles here use NormalizeToRepeatingLimits with bounds -360 and 360, unlike
        /// Camera, which holds tilt to the fixed range 0 to 90.
        /// </summary>
        [DefaultValue(0)]
        [XmlElement(ElementName = "heading", DataType = "double")]
        public double Heading
        {
            get
            {
                return headingField;
            }
            set
            {
                this.headingField = Coordinate.NormalizeToRepeatingLimits(value, -360, 360);
            }
        }
        
        [XmlElement(ElementName = "tilt", DataType = "double")]
        [DefaultValue(0)]
        public double Tilt
        {
            get
            {
                return tiltField;
            }
            set
            {
                tiltField = Coordinate.NormalizeToRepeatingLimits(value, -360, 360);
            }
        }
        
        [XmlElement(ElementName = "roll", DataType = "double")]
        [DefaultValue(0)]        
        public double Roll
        {
            get
            {
                return rollField;
            }
            set
            {
                rollField = Coordinate.NormalizeToRepeatingLimits(value, -360, 360);
            }
        }

        #endregion
    }

    /// <summary>
    /// Latitude is held with the fixed-limit helper between -90 and 90, longitude goes through the
    /// repeating-limit helper with -180 and 180, and altitude is stored unchanged.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "LocationType")]
    public class Location : ObjectType
    {
        #region members

        private double altitudeField;
        private double latitudeField;
        private double longitudeField;

        #endregion

        #region constructors

        public Location()
        {
            this.altitudeField = 0;
            this.latitudeField = 0;
            this.longitudeField = 0;
        }

        #endregion

        #region accessors and mutators

        [XmlElement(ElementName = "altitude", DataType = "double")]
        [DefaultValue(0)]
        public double Altitude
        {
            get
            {
                return altitudeField;
            }
            // Altitude is not normalized, so any double, including a negative one, is kept as
            // assigned.
            set
            {
                altitudeField = value;
            }
        }
        
        [XmlElement(ElementName = "latitude", DataType = "double")]
        [DefaultValue(0)]
        public double Latitude
        {
            get
            {
                return latitudeField;
            }
            set
            {
                // Latitude goes through NormalizeToFixedLimits, a different helper from the one
                // longitude uses below, so the two coordinates follow different range rules.
                latitudeField = Coordinate.NormalizeToFixedLimits(value, -90, 90);
            }
        }
        
        [XmlElement(ElementName = "longitude", DataType = "double")]
        [DefaultValue(0)]
        public double Longitude
        {
            get
            {
                return longitudeField;
            }
            set
            {
                longitudeField = Coordinate.NormalizeToRepeatingLimits(value, -180, 180);
            }
        }

        #endregion
    }

    /// <summary>
    /// Both parts start null, and XmlSerializer omits a null element. A Region with nothing
    /// assigned therefore writes only its own tag and any id.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "RegionType")]
    public class Region : ObjectType
    {
        #region members
        
        private LatLonAltBox boxField;
        private LevelOfDetail lodField;
        
        #endregion

        #region accessors and mutators 

        [XmlElement(ElementName="LatLonAltBox", Type = typeof(LatLonAltBox))]
        public LatLonAltBox LatLonAltBox 
        { 
            get 
            {
                return boxField;
            }
            set 
            {
                boxField = value;
            }
        }
        
        [XmlElement(ElementName = "Lod", Type = typeof(LevelOfDetail))] 
        public LevelOfDetail Lod 
        { 
            get 
            {
                return lodField;
            }
            set
            {
                lodField = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// TimePrimitive abstract class for KML.  Defines base attributes for serialization.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TimeStamp))]
    [XmlInclude(typeof(TimeSpan))]
    [XmlType(TypeName = "TimePrimitiveType")]
    public abstract class TimePrimitive : ObjectType
    {
        #region constructors

        /// <summary>
        /// The constructor is protected, so only subclasses such as TimeStamp and TimeSpan can be
        /// created. The XmlInclude attributes let those subclasses appear wherever TimePrimitive is
        /// the declared type.
        /// </summary>
        protected TimePrimitive():base()
        {
        }

        #endregion
    }

    [Serializable]
    [XmlType(TypeName = "ListStyleType")]
    public class ListStyle : ObjectType
    {
        #region members

        private ListItemTypeEnum listItemTypeField;
        private KMLColor bgColorField;
        private ItemIcon[] itemIconField;

        #endregion

        #region constructors

        /// <summary>
        /// The string parses to the bytes ff ff ff ff in KMLColor, which builds a color with alpha,
        /// red, green and blue all 255, that is, opaque white.
        /// </summary>
        public ListStyle()
        {
            //Same as default value
            this.bgColorField = new KMLColor("ffffffff");
        }

        #endregion

        #region accessors and mutators

        /// <summary>
        /// This is a GDI+ view of the same color as BackgroundColorComponents, so it is excluded
        /// from XML. The getter returns a color rebuilt from the stored ARGB value, and the setter
        /// replaces the whole KMLColor.
        /// </summary>
        [XmlIgnore]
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

        /// <summary>
        /// The serialized form of the background color. The getter returns bytes in alpha, blue,
        /// green, red order, written as hexBinary. For example, bytes 80 00 00 ff become alpha
        /// 0x80, red 0xff, green 0 and blue 0, which is a half-transparent red. A null array, or
        /// one that is not exactly four bytes long, falls back to opaque white.
        /// </summary>
        [XmlElement(ElementName = "bgColor", DataType = "hexBinary", Type = typeof(byte[]))]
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

        /// <summary>
        /// XmlSerializer omits listItemType when it equals Check. The constructor does not set this
        /// field, so a new ListStyle holds the enum's default value.
        /// </summary>
        [DefaultValue(ListItemTypeEnum.Check)]
        [XmlElement(ElementName = "listItemType", Type = typeof(ListItemTypeEnum))]
        public ListItemTypeEnum ListItemType
        {
            get
            {
                return listItemTypeField;
            }
            set 
            {
                listItemTypeField = value;
            }
        }

        /// <summary>
        /// Each entry is written as its own ItemIcon element with no wrapping element. On read,
        /// XmlSerializer collects all of them and assigns the array once through the setter.
        /// </summary>
        [XmlElement(ElementName = "ItemIcon")]
        public ItemIcon[] ItemIcon
        {
            get
            {
                return this.itemIconField;
            }

            set
            {
                this.itemIconField = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// href is omitted while it is null. state is a value type with no DefaultValue, so a state
    /// element is always written.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "ItemIcon")]
    public class ItemIcon : ObjectType
    {
        #region members

        private string hrefField;
        private ItemIconStateEnum stateField;

        #endregion

        #region accessors and mutators

        [XmlElement(ElementName = "href", DataType = "anyURI")]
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

        [XmlElement(ElementName="state")]
        public ItemIconStateEnum state
        {
            get
            {
                return this.stateField;
            }

            set
            {
                this.stateField = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Geometry abstract class for KML.  Defines base attributes for serialization.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(GeometryElementsGeometry))]
    [XmlInclude(typeof(Polygon))]
    [XmlType(TypeName = "GeometryType")]
    [XmlInclude(typeof(Point))]
    [XmlInclude(typeof(LinearRing))]
    [XmlInclude(typeof(Model))]
    [XmlInclude(typeof(LineString))]
    [XmlInclude(typeof(MultiGeometry))]
    public abstract class Geometry : ObjectType
    {
        #region constructors

        /// <summary>
        /// Only concrete geometries can be built. The XmlInclude list above lets a property typed
        /// as Geometry hold any of them.
        /// </summary>
        protected Geometry() : base()
        {
        }

        #endregion
    }

    /// <summary>
    /// Shared base for the coordinate-carrying geometries. It adds extrude, tessellate and altitude
    /// mode on top of Geometry.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(LineString))]
    [XmlInclude(typeof(LinearRing))]
    [XmlInclude(typeof(Point))]
    [XmlInclude(typeof(Polygon))]
    public abstract class GeometryElementsGeometry : Geometry
    {
        #region members

        private bool extrudeField;
        private bool tessellateField;
        private AltitudeModeEnum altitudeModeEnum;

        #endregion

        #region constructors

        /// <summary>
        /// Each field gets the value its DefaultValue names. A new geometry therefore writes none
        /// of the three elements, and a document that lacks them reads back the same values.
        /// </summary>
        public GeometryElementsGeometry()
        {
            this.extrudeField = false;
            this.tessellateField = false;
            this.altitudeModeEnum = AltitudeModeEnum.ClampToGround;
        }

        #endregion

        #region accessors and mutators

        [DefaultValue(false)]
        [XmlElement(ElementName = "extrude", DataType = "boolean")]
        public bool Extrude
        {
            get
            {
                return extrudeField;
            }
            set
            {
                extrudeField = value;
            }
        }

        [DefaultValue(false)]
        [XmlElement(ElementName = "tessellate", DataType = "boolean")] 
        public bool Tessellate
        {
            get
            {
                return tessellateField;
            }
            set
            {
                tessellateField = value;
            }
        }

        [DefaultValue(AltitudeModeEnum.ClampToGround)]
        [XmlElement(ElementName = "altitudeMode", Type = typeof(AltitudeModeEnum))]
        public AltitudeModeEnum AltitudeMode
        {
            get
            {
                return altitudeModeEnum;
            }
            set
            {
                altitudeModeEnum = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Coordinates is the only serialized member. CoordinateArray and CoordinateString are
    /// XmlIgnore views that read or rebuild the same coords field.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "LinearRingType")]
    public class LinearRing : GeometryElementsGeometry
    {
        #region members

        private CoordinateList coords;

        #endregion

        #region constructors

        public LinearRing():base()
        {
            // An empty list is created up front, so all three coordinate views have a list to read
            // from before anything is assigned.
            this.coords = new CoordinateList();
        }

        #endregion

        #region accessors and mutators

        [XmlElement("coordinates", Type = typeof(CoordinateList))]
        public CoordinateList Coordinates
        {
            get
            {
                return this.coords;
            }
            set
            {
                this.coords = value;
            }
        }

        /// <summary>
        /// Return the Coordinates array contents as a Coordinate Array.
        /// </summary>
        [XmlIgnore]
        public Coordinate[] CoordinateArray
        {
            // Reading converts the current list to an array. Writing wraps the given array in a
            // new CoordinateList, which replaces whatever Coordinates held.
            get
            {
                return this.coords.ToArray();
            }
            set
            {
                this.coords = new CoordinateList(value);
            }
        }

        [XmlIgnore]
        public string CoordinateString
        {
            // The text form comes from CoordinateList.ToString. Assigning text builds a
            // replacement list through the CoordinateList string constructor.
            get
            {
                return this.coords.ToString();
            }
            set
            {
                this.coords = new CoordinateList(value);
            }
        }

        #endregion

    }

    /// <summary>
    /// Groups several geometries, including nested MultiGeometry instances, under one element.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "MultiGeometryType")]
    public class MultiGeometry : Geometry
    {
        #region members

        private GeometryList gList;

        #endregion

        #region constructors

        public MultiGeometry()
        {
            // Starts with an empty list, so both Items and Geometries have content to read before
            // anything is assigned.
            this.gList = new GeometryList();
        }

        #endregion

        #region accessors and mutators

        /// <summary>
        /// Each entry's runtime type chooses its element name, so a Point entry is written as a
        /// Point element, and on read the element name chooses the type. The setter replaces gList,
        /// so a list obtained earlier from Geometries no longer affects this object after a set.
        /// </summary>
        [XmlElement(ElementName = "Model", Type = typeof(Model))]
        [XmlElement(ElementName = "LinearRing", Type = typeof(LinearRing))]
        [XmlElement(ElementName = "Point", Type = typeof(Point))]
        [XmlElement(ElementName = "MultiGeometry", Type = typeof(MultiGeometry))]
        [XmlElement(ElementName = "LineString", Type = typeof(LineString))]
        [XmlElement(ElementName = "Polygon", Type = typeof(Polygon))]
        public Geometry[] Items
        {
            get
            {
                return this.gList.ToArray();
            }
            set
            {
                this.gList = new GeometryList(value);
            }
        }

        /// <summary>
        /// Returns the gList object itself, so changes made through it appear in the next Items
        /// read. It has no setter, and it is kept out of XML because Items carries the same
        /// content.
        /// </summary>
        [XmlIgnore]
        public GeometryList Geometries
        {
            get
            {
                return this.gList;
            }
        }

        #endregion
    }

    /// <summary>
    /// Feature abstract class for KML.  Defines attributes for serialization.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Overlay))]
    [XmlInclude(typeof(NetworkLink))]
    [XmlType(TypeName = "FeatureType")]
    [XmlInclude(typeof(Container))]
    [XmlInclude(typeof(Document))]
    [XmlInclude(typeof(Folder))]
    [XmlInclude(typeof(Placemark))]
    [XmlInclude(typeof(PhotoOverlay))]
    [XmlInclude(typeof(ScreenOverlay))]
    [XmlInclude(typeof(GroundOverlay))]
    public abstract class Feature : ObjectType
    {
        #region members

        /// <summary>
        /// stylesField is the one store behind both Styles and StylesArray.
        /// </summary>
        private SimpleGenericList<StyleSelector> stylesField;
        private string nameField;
        private string descriptionField;
        private string styleUrlField;
        private string addressField;
        private string phoneNumberField;
        private string metadataField;
        private bool visibility;       
        private bool openField;
        private TimePrimitive timeField;
        private LookAtType lookAtField;
        private Camera cameraField;
        private Snippet snippetField;
        private Region regionField;
        private ExtendedData extendedDataField;

        #endregion

        #region constructors

        /// <summary>
        /// Creates an empty style list and sets visibility and open to true, matching their
        /// DefaultValue(true). Neither element is written for a new Feature, and a document without
        /// them reads back as visible and open.
        /// </summary>
        public Feature():base()
        {
            this.stylesField = new SimpleGenericList<StyleSelector>();
            visibility = true;
            this.openField = true;            
        }

        #endregion

        #region accessors and mutators

        [XmlElement("name", DataType = "string")]
        public string Name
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

        [XmlElement(ElementName = "visibility", DataType = "boolean")]
        [DefaultValue(true)]
        public bool Visible
        {
            get
            {
                return this.visibility;
            }
            set
            {
                this.visibility = value;
            }
        }
        
        [XmlElement(ElementName = "open", DataType = "boolean")]
        [DefaultValue(true)]
        public bool Open
        {
            get
            {
                return this.openField;
            }
            set
            {
                this.openField = value;
            }
        }

        [XmlElement("Snippet")]
        public Snippet Snippet
        {
            get
            {
                return this.snippetField;
            }
            set
            {
                this.snippetField = value;
            }
        }

        [XmlElement(ElementName = "description", DataType = "string")]
        public string Description
        {
            get
            {
                return descriptionField;
            }
            set
            {
                descriptionField = value;
            }
        }

        /// <summary>
        /// Contains the complete text of the geographic description (address, latitude/longitude, etc.) to be geocoded.
        /// </summary>
        [XmlElement("address")]
        public string Address
        {
            get
            {
                return this.addressField;
            }
            set
            {
                this.addressField = value;
            }
        }

        /// <summary>
        /// Specifies a phone number associated with the Feature.
        /// </summary>
        [XmlElement("phoneNumber", DataType = "string")]
        public string PhoneNumber
        {
            get
            {
                return this.phoneNumberField;
            }
            set
            {
                this.phoneNumberField = value;
            }
        }
        
        /// <summary>
        /// Stored as plain text. Nothing here checks that it refers to the id of any Style that is
        /// present.
        /// </summary>
        [XmlElement(ElementName = "styleUrl", DataType = "anyURI")]
        public string StyleUrl
        {
            get
            {
                return this.styleUrlField;
            }
            set
            {
                this.styleUrlField = value;
            }
        }
 
        /// <summary>
        /// Each StyleSelector is written as a Style or StyleMap element, chosen by its runtime
        /// type. The getter builds an array from stylesField on every call. The setter replaces
        /// stylesField with a new list, which is how XmlSerializer delivers styles read from XML.
        /// </summary>
        [XmlElement("StyleMap", Type = typeof(StyleMap))]
        [XmlElement("Style", Type = typeof(Style))]
        public StyleSelector[] StylesArray
        {
            get
            {
                return this.stylesField.ToArray();
            }
            set
            {
                this.stylesField = new SimpleGenericList<StyleSelector>(value);
            }
        }

        /// <summary>
        /// Returns the stylesField object itself, so additions made through it show up in the next
        /// StylesArray read. There is no setter, so replacing the whole list has to go through
        /// StylesArray.
        /// </summary>
        [XmlIgnore]        
        public SimpleGenericList<StyleSelector> Styles
        {
            get
            {
                return this.stylesField;
            }
        }

        /// <summary>
        /// Defines a virtual camera that is associated with any element derived from Feature. The LookAt element positions the "camera" in relation to the object that is being viewed.
        /// </summary>
        [XmlElement("LookAt", Type = typeof(LookAtType))]
        public LookAtType LookAt
        {
            // LookAt and View share lookAtField, so assigning either one replaces the value both
            // return.
            get 
            {
                return this.lookAtField;
            }
            set
            {
                this.lookAtField = value;
            }
        }

        /// <summary>
        /// The same LookAt value, read and written as the View element.
        /// </summary>
        [XmlElement(ElementName = "View", Type = typeof(LookAtType))]
        public LookAtType View
        {
            // Both properties are serialized, so a non-null value is written twice, once as a
            // LookAt element and once as a View element. When reading, whichever of the two
            // elements is processed last sets the field.
            get
            {
                return this.lookAtField;
            }
            set
            {
                this.lookAtField = value;
            }
        }

        /// <summary>
        /// Camera is new to the KML 2.2 schema
        /// </summary>
        [XmlElement(ElementName = "Camera", Type = typeof(Camera))]
        public Camera Camera
        {
            // cameraField is independent of lookAtField, so a Feature can carry a Camera and a
            // LookAt at the same time.
            get
            {
                return this.cameraField;
            }
            set
            {
                this.cameraField = value;
            }
        }

        /// <summary>
        /// Inside this namespace the name TimeSpan resolves to the KML TimeSpan type, not
        /// System.TimeSpan, because types in the enclosing namespace are found before types brought
        /// in by using directives. The value's runtime type chooses between the TimeStamp and
        /// TimeSpan element names.
        /// </summary>
        [XmlElement(ElementName = "TimeStamp", Type = typeof(TimeStamp))]
        [XmlElement(ElementName = "TimeSpan", Type = typeof(TimeSpan))]
        public TimePrimitive Time
        {
            get 
            {
                return this.timeField;
            }
            set 
            {
                this.timeField = value;
            }
        }

        /// <summary>
        /// Defines the Region in terms of boundaries and levels of detail such that its visibility is tied to the screen size of the Region.
        /// </summary>
        [XmlElement(ElementName = "Region", Type = typeof(Region))]
        public Region Region
        {
            get
            {
                return this.regionField;
            }
            set
            {
                this.regionField = value;
            }
        }

        /// <summary>
        /// Written as a plain string element. The content is not parsed or checked.
        /// </summary>
        [XmlElement(ElementName = "Metadata", DataType = "string")]
        public string Metadata
        {
            get
            {
                return this.metadataField;
            }
            set
            {
                this.metadataField = value;
            }
        }

        /// <summary>
        /// Specifies typed XML data.
        /// </summary>
        [XmlElement("ExtendedData", typeof(ExtendedData))]
        public ExtendedData ExtendedData
        {
            get
            {
                return this.extendedDataField;
            }
            set
            {
                this.extendedDataField = value;
            }
        }

        #endregion 
    }

    /// <summary>
    /// Overlay base class for KML.  Defines base attributes for serialization on XML attributes.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "OverlayType")]
    public class Overlay : Feature
    {
        #region members

        /// <summary>
        /// colorField is the single store behind Color, ColorString and ColorComponents, and only
        /// ColorComponents reaches the XML.
        /// </summary>
        private KMLColor colorField;
        private int drawOrderField;
        private Icon iconField;

        #endregion

        #region constructors

        /// <summary>
        /// The color starts as opaque white. Draw order starts at 0, which matches its
        /// DefaultValue, so it is omitted until changed.
        /// </summary>
        public Overlay():base()
        {
            this.colorField = new KMLColor("ffffffff");
            this.drawOrderField = 0;
        }

        #endregion

        #region accessors and mutators

        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        [XmlElement("drawOrder", DataType = "int")]
        [DefaultValue(0)]
        public int DrawOrder
        {
            get
            {
                return drawOrderField;
            }
            set
            {
                drawOrderField = value;
            }
        }

        /// <summary>
        /// Stays null unless assigned, and no Icon element is written while it is null.
        /// </summary>
        [XmlElement("Icon", typeof(Icon))]
        public Icon Icon
        {
            get
            {
                return iconField;
            }
            set
            {
                iconField = value;
            }
        }

        /// <summary>
        /// Return the GDI+ Color en lieu of the KML ABGR color format.
        /// </summary>
        [XmlIgnore]
        public Color Color
        {
            get
            {
                return this.colorField.Color;
            }
            // KMLColor copies the assigned color through ToArgb and FromArgb, so a named color
            // such as Color.Red comes back as an unnamed color with the same components.
            set
            {
                this.colorField = new KMLColor(value);
            }
        }

        [XmlIgnore]
        public string ColorString
        {
            get
            {
                return this.colorField.ToString();
            }
            // The text is parsed as one hexadecimal integer in alpha, blue, green, red order. For
            // example, "7f00ff00" yields alpha 0x7f, blue 0x00, green 0xff and red 0x00, a
            // half-transparent green, and reading ColorString returns "7f00ff00" again. Text that
            // is not hexadecimal makes int.Parse throw a FormatException.
            set
            {
                this.colorField = new KMLColor(value);
            }
        }

        /// <summary>
        /// Color is by ABGR: {Alpha, Blue, Green, Red}
        /// </summary>
        [XmlElement(ElementName = "color", DataType = "hexBinary", Type = typeof(byte[]))]
        public byte[] ColorComponents
        {
            get
            {
                // ToByteArray builds a new four-byte array on each call, so changing its bytes
                // does not change the overlay. Assign an array to change the color.
                return this.colorField.ToByteArray();
            }
            set
            {
                this.colorField = new KMLColor(value);
            }
        }
#endregion

    }

    /// <summary>
    /// ScreenOverlay class for KML. Defines the attributes as XML and KML elements. 
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "ScreenOverlayType")]
    public class ScreenOverlay : Overlay
    {
        #region members

        /// <summary>
        /// The four vectors stay null until assigned. XmlSerializer writes no overlayXY, screenXY,
        /// rotationXY or size element for a null value.
        /// </summary>
        private Vec2Type overlayVector;
        private Vec2Type screenVector;
        private Vec2Type rotationVector;
        private Vec2Type sizeVector;
        private float rotationField;

        #endregion

        #region constructors

        public ScreenOverlay():base()
        {
            rotationField = 0;
        }

        #endregion

        #region accessors and mutators

        /// <summary>
        /// Rotation starts at 0, equal to DefaultValue(0f), so it is written only after it changes.
        /// It is stored as given, with no normalization, unlike the angle setters in Orientation
        /// and Camera.
        /// </summary>
        [DefaultValue(0f)]
        [XmlElement(ElementName = "rotation", DataType = "float")]
        public float Rotation
        {
            get
            {
                return rotationField;
            }
            set
            {
                rotationField = value;
            }
        }
 
        [XmlElement(ElementName = "overlayXY")]
        public Vec2Type OverlayXY
        {
            get
            {
                return overlayVector;
            }
            set
            {
                overlayVector = value;
            }
        }

        [XmlElement(ElementName = "screenXY")]
        public Vec2Type ScreenXY
        {
            get
            {
                return screenVector;
            }
            set
            {
                screenVector = value;
            }
        }
            
        [XmlElement(ElementName = "rotationXY")]
        public Vec2Type RotationXY
        {
            get
            {
                return rotationVector;
            }
            set
            {
                rotationVector = value;
            }
        }

        [XmlElement("size")]
        public Vec2Type Size
        {
            get
            {
                return sizeVector;
            }
            set
            {
                sizeVector = value;
            }
        }

        #endregion
    }
   
    /// <summary>
    /// base class for KML style and stylMap
    /// </summary>
    /// <remarks>
    /// Abstract because it is XML serialized
    /// </remarks>
    [Serializable]
    [XmlInclude(typeof(StyleMap))]
    [XmlInclude(typeof(Style))]
    [XmlType(TypeName = "StyleSelectorType")]
    public abstract class StyleSelector : ObjectType
    {
        #region constructors

        /// <summary>
        /// Only Style and StyleMap instances can exist. Feature.StylesArray picks the element name
        /// from which of the two an entry is.
        /// </summary>
        protected StyleSelector() : base()
        {
        }

        #endregion
    }

    /// <summary>
    /// Holds the icon, label, line, polygon, balloon and list styles adhering to the KML schema, XML serializeable.
    /// </summary>
    [Serializable]
    [XmlType(TypeName="StyleType")]
    public class Style : StyleSelector
    {
        #region members

        /// <summary>
        /// Each sub-style starts null and is written only when set, so a Style carries just the
        /// parts that were assigned to it.
        /// </summary>
        private IconStyle iconStyleField;
        private LabelStyle labelStyleField;
        private LineStyle lineStyleField;
        private PolyStyle polyStyleField;
        private BalloonStyle ballonStyleField;
        private ListStyle listStyleField;

        #endregion

        #region accessors and mutators

        [XmlElement("IconStyle", Type = typeof(IconStyle))]
        public IconStyle IconStyle
        {
            get
            {
                return iconStyleField;
            }
            set
            {
                iconStyleField = value;
            }
        }

        [XmlElement("LabelStyle", Type = typeof(LabelStyle))]
        public LabelStyle LabelStyle
        {
            get
            {
                return labelStyleField;
            }
            set
            {
                labelStyleField = value;
            }
        }

        [XmlElement(ElementName = "LineStyle", Type = typeof(LineStyle))]
        public LineStyle LineStyle
        {
            get
            {
                return lineStyleField;
            }
            set
            {
                lineStyleField = value;
            }
        }

        [XmlElement(ElementName = "PolyStyle", Type = typeof(PolyStyle))]
        public PolyStyle PolyStyle 
        { 
            get 
            {
                return polyStyleField;
            }
            set 
            {
                polyStyleField = value;
            }
        }

        [XmlElement(ElementName = "BalloonStyle", Type = typeof(BalloonStyle))]
        public BalloonStyle BalloonStyle
        {
            get
            {
                return this.ballonStyleField;
            }
            set
            {
                this.ballonStyleField = value;
            }
        }

        [XmlElement(ElementName = "ListStyle", Type = typeof(ListStyle))]
        public ListStyle ListStyle
        {
            get
            {
                return this.listStyleField;
            }
            set
            {
                this.listStyleField = value;
            }
        }

        #endregion

    }

    [Serializable]
    [XmlType(TypeName = "ImagePyramidType")]
    public class ImagePyramid : ObjectType
    {
        #region members

        private int tileSizeField;
        private int maxWidthField;
        private int maxHeightField;
        private gridOriginEnum gridOriginField;

        #endregion

        #region constructors

        /// <summary>
        /// Tile size 256, zero maxima and the lowerLeft origin each equal their DefaultValue, so a
        /// new pyramid writes none of these elements.
        /// </summary>
        public ImagePyramid():base()
        {
            this.tileSizeField = 256;
            this.maxWidthField = 0;
            this.maxHeightField = 0;
            this.gridOriginField = gridOriginEnum.lowerLeft;
        }

        #endregion

        #region accessors and mutators

        /// <summary>
        /// Required.  Size of the tiles, in pixels.  Tiles must be square, and Tile Size must be a power of 2.
        /// </summary>
        [DefaultValue(256)]
        [XmlElement(ElementName = "tileSize", DataType = "int")] 
        public int TileSize
        {
            get
            {
                return tileSizeField;
            }
            // The setter stores any integer as given. The square, power-of-two rule in the summary
            // is not checked here.
            set
            {
                tileSizeField = value;
            }
        }

        /// <summary>
        /// Maximum value of x is (2 power n) - 1, where n is a non-negative integer: 0, 1, 2, 3, ...
        /// </summary>
        [DefaultValue(0)]
        [XmlElement(ElementName = "maxWidth", DataType = "int")]
         public int MaxWidth
        {
            get
            {
                return maxWidthField;
            }
            set
            {
                maxWidthField = value;
            }
        }

        /// <summary>
        /// Maximum value of y is (2 power n) - 1, where n is a non-negative integer: 0, 1, 2, 3, ...
        /// </summary>
        [DefaultValue(0)]
        [XmlElement(ElementName = "maxHeight", DataType = "int")]
        public int maxHeight
        {
            get
            {
                return maxHeightField;
            }
            set
            {
                maxHeightField = value;
            }
        }

        /// <summary>
        ///   Default (lowerLeft) specifies that row 0 of the pyramid is the southernmost row; upperLeft specifies that row 0 of the pyramid is the northernmost row.
        /// </summary>
        [DefaultValue(gridOriginEnum.lowerLeft)]
        [XmlElement(ElementName = "gridOrigin", Type = typeof(gridOriginEnum))]
        public gridOriginEnum gridOrigin
        {
            get
            {
                return gridOriginField;
            }
            set
            {
                gridOriginField = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// The setters apply different range rules. Longitude uses the repeating helper with -180 and
    /// 180, latitude and tilt use the fixed-limit helper with -90 to 90 and 0 to 90, and heading
    /// uses the repeating helper with -360 and 360. Altitude and roll are stored as given.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "CameraType")]
    public class Camera : ObjectType
    {
        #region members

        private double longitudeField;
        private double latitudeField;
        private double altitudeField;
        private double headingField;
        private double tiltField;
        private double rollField;
        private AltitudeModeEnum altitudeModeField;

        #endregion

        #region constructors

        /// <summary>
        /// The fields are set directly, so these starting values skip the normalizing setters.
        /// ClampToGround matches the AltitudeMode DefaultValue, so it is omitted from a new
        /// Camera's XML.
        /// </summary>
        public Camera():base()
        {
            this.longitudeField = 0;
            this.latitudeField = 0;
            this.altitudeField = 0;
            this.headingField = 0;
            this.tiltField = 0;
            this.rollField = 0;
            this.altitudeModeField = AltitudeModeEnum.ClampToGround;
        }

        #endregion

        #region accessors and mutators

        [XmlElement(ElementName = "altitudeMode", Type = typeof(AltitudeModeEnum))]
        [DefaultValue(AltitudeModeEnum.ClampToGround)]
        public AltitudeModeEnum AltitudeMode
        {
            get
            {
                return altitudeModeField;
            }
            set
            {
                altitudeModeField = value;
            }
        }

        [DefaultValue(0)]
        [XmlElement(ElementName = "altitude", DataType = "double")]
        public double Altitude
        {
            get
            {
                return altitudeField;
            }
            set
            {
                altitudeField = value;
            }
        }
        
        [XmlElement(ElementName = "latitude", DataType = "double")]
        [DefaultValue(0)]
        public double Latitude
        {
            get
            {
                return latitudeField;
            }
            set
            {
                latitudeField = Coordinate.NormalizeToFixedLimits(value, -90, 90);
            }
        }
      
        [DefaultValue(0)]
        [XmlElement(ElementName = "longitude", DataType = "double")]
        public double Longitude
        {
            get
            {
                return longitudeField;
            }
            set
            {
                longitudeField = Coordinate.NormalizeToRepeatingLimits(value, -180, 180);
            }
        }
 
        /// <summary>
        /// Roll carries no DefaultValue, unlike the other angles, so XmlSerializer writes a roll
        /// element even when the value is 0.
        /// </summary>
        [XmlElement(ElementName = "roll", DataType = "double")]
        public double Roll
        {
            get
            {
                return rollField;
            }
            set
            {
                rollField = value;
            }
        }

        [DefaultValue(0)]
        [XmlElement(ElementName = "tilt", DataType = "double")]
        public double Tilt
        {
            get
            {
                return tiltField;
            }
            set
            {
                // Tilt here is held to the fixed range 0 to 90, which is narrower than the -360 to
                // 360 bounds Orientation.Tilt passes to its helper.
                tiltField = Coordinate.NormalizeToFixedLimits(value, 0, 90);
            }
        }

        [DefaultValue(0)]
        [XmlElement(ElementName = "heading", DataType = "double")]
        public double Heading
        {
            get
            {
                return headingField;
            }
            set
            {
                headingField = Coordinate.NormalizeToRepeatingLimits(value, -360, 360);
            }
        }

        #endregion
    }

    /// <summary>
    /// Shares extrude, tessellate and altitude mode with the other coordinate geometries. Unlike
    /// LinearRing, it exposes only the serialized Coordinates list.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "LineStringType")]
    public class LineString : GeometryElementsGeometry
    {
        #region members

        private CoordinateList coords;

        #endregion

        #region constructors

        public LineString():base()
        {
            // Starts with an empty list, so Coordinates is non-null on a new LineString until
            // another value is assigned.
            this.coords = new CoordinateList();
        }

        #endregion

        #region accessors and mutators

        [XmlElement("coordinates", Type = typeof(CoordinateList))]
        public CoordinateList Coordinates
        {
            get
            {
                return this.coords;
            }
            set
            {
                this.coords = value;
            }
        }

        #endregion
    }

    #endregion
}
