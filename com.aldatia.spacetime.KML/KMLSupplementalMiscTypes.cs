/*
 * Holds a set of KML data types that XmlSerializer turns into and reads from KML XML. Each class
 * keeps its state in private fields behind properties, and each property's XmlElement,
 * XmlAttribute or XmlText mark fixes the XML name and form the serializer uses. Constructors seed
 * defaults before the serializer fills in the fields. Where a property also carries a DefaultValue
 * mark, a value equal to that default is left out of the output.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	#region SNIPPET
	[Serializable]
	[XmlType(TypeName = "SnippetType")]
	public class Snippet
	{
		/// <summary>
		/// Holds 2 unless a constructor or the MaxLines setter stores another value; because of
		/// DefaultValue(2), a value of 2 is not written as an attribute.
		/// </summary>
		private int maxLinesField;
		private string contentField;

		public Snippet()
		{
			maxLinesField = 2;
		}

		public Snippet(string content)
			: this()
		{
			contentField = content;
		}

		public Snippet(string content, int maxLines)
			: this(content)
		{
			// Goes through setMaxLines, so this constructor never stores a value below 1, unlike
			// the MaxLines setter, which stores its value unchanged.
			setMaxLines(maxLines);
		}

		/// <summary>
		/// The maximum number of lines to display
		/// </summary>
		[XmlAttribute(AttributeName = "maxLines", DataType = "int")]
		[DefaultValue(2)]
		public int MaxLines
		{
			get { return maxLinesField; }
			set { maxLinesField = value; }
		}

		[XmlText(DataType = "string")]
		public string Content
		{
			get { return contentField; }
			set { contentField = value; }
		}

		private void setMaxLines(int max)
		{
			// Any count below 1 becomes 2: for example, 0 or -3 gives 2, while 5 stays 5.
			if (max < 1)
			{
				max = 2;
			}
			maxLinesField = max;
		}
	}
	#endregion

	#region SIMPLE FIELD
	[Serializable]
	[XmlType(TypeName = "SimpleFieldType")]
	public class SimpleFieldType
	{
		private string displayNameField;
		private string typeField;
		private string nameField;

		[XmlElement(ElementName = "displayName", DataType = "string")]
		public string displayName
		{
			get { return displayNameField; }
			set { displayNameField = value; }
		}

		/// <summary>
		/// The type of the field; unknown types fall back to "string"
		/// </summary>
		[XmlAttribute(AttributeName = "type", DataType = "string")]
		public string type
		{
			get { return typeField; }
			set
			{
				// Normalizes the type name: the value is lowercased and looked up in this list.
				// For example, "Double" is stored as "double", and "date" is not in the list, so
				// it is stored as "string".
				string[] validTypes = new string[] { "string", "int", "uint", "short", "ushort", "float", "double", "bool" };
				// ToLower is called on the value directly, so assigning null throws instead of
				// falling back to "string".
				string lowered = value.ToLower();
				bool found = false;
				for (int i = 0; i < validTypes.Length; i++)
				{
					if (lowered == validTypes[i].ToLower())
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					lowered = "string";
				}
				typeField = lowered;
			}
		}

		[XmlAttribute(AttributeName = "name", DataType = "string")]
		public string name
		{
			get { return nameField; }
			set { nameField = value; }
		}
	}
	#endregion

	#region NETWORK LINK CONTROL
	[Serializable]
	[XmlType(TypeName = "NetworkLinkControlType")]
	public class NetworkLinkControl
	{
		private Snippet linkSnippetField;
		private string messageField;
		private string linkNameField;
		private string linkDescriptionField;
		private double maxSessionLengthField;
		private double minRefreshPeriodField;
		private string cookieField;
		private string expiresField;
		private Camera cameraField;
		private LookAtType lookAtField;
		private Update updateField;

		public NetworkLinkControl()
		{
			// Neither value has a DefaultValue mark, so both elements are always written, even
			// when they still hold these starting values.
			minRefreshPeriodField = 0;
			maxSessionLengthField = -1;
		}

		[XmlElement(ElementName = "message", DataType = "string")]
		public string Message
		{
			get { return messageField; }
			set { messageField = value; }
		}

		[XmlElement(ElementName = "expires", DataType = "string")]
		public string Expires
		{
			get { return expiresField; }
			set { expiresField = value; }
		}

		[XmlElement(ElementName = "cookie", DataType = "string")]
		public string Cookie
		{
			get { return cookieField; }
			set { cookieField = value; }
		}

		[XmlElement(ElementName = "maxSessionLength", DataType = "double")]
		public double MaxSessionLengthField
		{
			get { return maxSessionLengthField; }
			set { maxSessionLengthField = value; }
		}

		[XmlElement(ElementName = "minRefreshPeriod", DataType = "double")]
		public double MinRefreshPeriod
		{
			get { return minRefreshPeriodField; }
			set { minRefreshPeriodField = value; }
		}

		[XmlElement(ElementName = "linkName", DataType = "string")]
		public string LinkName
		{
			get { return linkNameField; }
			set { linkNameField = value; }
		}

		[XmlElement(ElementName = "linkDescription", DataType = "string")]
		public string LinkDescription
		{
			get { return linkDescriptionField; }
			set { linkDescriptionField = value; }
		}

		[XmlElement(ElementName = "linkSnippet", Type = typeof(Snippet))]
		public Snippet LinkSnippet
		{
			get { return linkSnippetField; }
			set { linkSnippetField = value; }
		}

		[XmlElement(ElementName = "LookAt", Type = typeof(LookAtType))]
		public LookAtType LookAt
		{
			get { return lookAtField; }
			set { lookAtField = value; }
		}

		/// <summary>
		/// Shares lookAtField with LookAt, so assigning either property replaces the value both of
		/// them return.
		/// </summary>
		[XmlElement(ElementName = "View", Type = typeof(LookAtType))]
		public LookAtType View
		{
			get { return lookAtField; }
			set { lookAtField = value; }
		}

		[XmlElement(ElementName = "Camera", Type = typeof(Camera))]
		public Camera Camera
		{
			get { return cameraField; }
			set { cameraField = value; }
		}

		[XmlElement(ElementName = "Update", Type = typeof(Update))]
		public Update Update
		{
			get { return updateField; }
			set { updateField = value; }
		}
	}
	#endregion

	#region STYLE MAPS
	[Serializable]
	[XmlType(TypeName = "StyleMapType")]
	public class StyleMap : StyleSelector
	{
		/// <summary>
		/// Created in the constructor so that Pairs is non-null on a new StyleMap; the serializer
		/// reads and writes pairs only through PairArray.
		/// </summary>
		private SimpleGenericList<StyleMapPair> pairsField;

		public StyleMap()
		{
			pairsField = new SimpleGenericList<StyleMapPair>();
		}

		[XmlElement(ElementName = "Pair", Type = typeof(StyleMapPair))]
		public StyleMapPair[] PairArray
		{
			get { return pairsField.ToArray(); }
			// Replaces the list with a new instance, so a list taken from Pairs before this
			// assignment no longer matches the stored pairs.
			set { pairsField = new SimpleGenericList<StyleMapPair>(value); }
		}

		[XmlIgnore]
		public SimpleGenericList<StyleMapPair> Pairs
		{
			// Has no setter and is ignored by the serializer; callers add pairs through the
			// returned list.
			get { return pairsField; }
		}
	}

	[Serializable]
	[XmlType(TypeName = "StyleMapPairType")]
	public class StyleMapPair : ObjectType
	{
		private StyleStateEnum stateEnumField;
		private string styleUrlField;

		public StyleMapPair()
		{
			// Key starts as Normal and has no DefaultValue mark, so the key element is always
			// written.
			stateEnumField = StyleStateEnum.Normal;
		}

		[XmlElement(ElementName = "styleUrl", DataType = "anyURI")]
		public string StyleUrl
		{
			get { return styleUrlField; }
			set { styleUrlField = value; }
		}

		[XmlElement(ElementName = "key", Type = typeof(StyleStateEnum))]
		public StyleStateEnum Key
		{
			get { return stateEnumField; }
			set { stateEnumField = value; }
		}
	}
	#endregion

	#region SIMPLE DATA
	[Serializable]
	[XmlType(TypeName = "SimpleDataType")]
	public class SimpleDataType
	{
		private string nameField;
		private string valueField;

		/// <summary>
		/// name goes out as an XML attribute, while Value becomes the element's text content.
		/// </summary>
		[XmlAttribute]
		public string name
		{
			get { return nameField; }
			set { nameField = value; }
		}

		[XmlText]
		public string Value
		{
			get { return valueField; }
			set { valueField = value; }
		}
	}
	#endregion

	#region LABEL STYLE
	[Serializable]
	[XmlType(TypeName = "LabelStyleType")]
	public class LabelStyle : ColorStyle
	{
		private float scaleField;

		public LabelStyle()
		{
			// Together with DefaultValue(1f), a label scale of 1 is left out of the output.
			scaleField = 1f;
		}

		[XmlElement(ElementName = "scale", DataType = "float")]
		[DefaultValue(1f)]
		public float Scale
		{
			get { return scaleField; }
			set { scaleField = value; }
		}
	}
	#endregion

	#region NETWORK LINK
	[Serializable]
	[XmlType(TypeName = "NetworkLinkType")]
	public class NetworkLink : Feature
	{
		private LinkElementNameChoiceEnum linkChoiceField;
		/// <summary>
		/// Backs RefreshVisibility despite its name; flyToView backs FlyToView, and both are
		/// written only when true.
		/// </summary>
		private bool visibility;
		private bool flyToView;
		private Link linkField;

		public NetworkLink()
		{
			visibility = false;
			flyToView = false;
		}

		[XmlElement(ElementName = "refreshVisibility", DataType = "boolean")]
		[DefaultValue(false)]
		public bool RefreshVisibility
		{
			get { return visibility; }
			set { visibility = value; }
		}

		[XmlElement(ElementName = "flyToView", DataType = "boolean")]
		[DefaultValue(false)]
		public bool FlyToView
		{
			get { return flyToView; }
			set { flyToView = value; }
		}

		/// <summary>
		/// The link, written as a Url or a Link element depending on LinkChoice
		/// </summary>
		[XmlElement(ElementName = "Url", Type = typeof(Link))]
		[XmlElement(ElementName = "Link", Type = typeof(Link))]
		[XmlChoiceIdentifier(MemberName = "LinkChoice")]
		public Link Link
		{
			get { return linkField; }
			set { linkField = value; }
		}

		/// <summary>
		/// XmlSerializer reads this value to choose between the Url and Link element names when
		/// writing, and sets it on read to record which name appeared. The enum member names must
		/// therefore match those element names.
		/// </summary>
		[XmlIgnore]
		public LinkElementNameChoiceEnum LinkChoice
		{
			get { return linkChoiceField; }
			set { linkChoiceField = value; }
		}
	}
	#endregion

	#region CREATE
	[Serializable]
	[XmlType(TypeName = "CreateType")]
	public class Create
	{
		private Container[] itemsField;

		/// <summary>
		/// Only Folder and Document are mapped here, so each entry in Items is written and read as
		/// one of those two elements.
		/// </summary>
		[XmlElement(ElementName = "Folder", Type = typeof(Folder))]
		[XmlElement(ElementName = "Document", Type = typeof(Document))]
		public Container[] Items
		{
			get { return itemsField; }
			set { itemsField = value; }
		}
	}
	#endregion
}
