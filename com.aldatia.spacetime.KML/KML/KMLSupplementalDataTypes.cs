using System.Xml;
using System.Xml.Serialization;

namespace KML
{
	/// <summary>
	/// KML CDATA Wrapper not using Forms.CDATAWrapper
	/// </summary>
	public class CDATA : IXmlSerializable
	{
		private string text;

		/// <summary>
		/// Constructs a CDATA wrapper with an empty string
		/// </summary>
		public CDATA()
		{}

		/// <summary>
		/// Constructs a CDATA wrapper with a given string text
		/// </summary>
		/// <param name="text">The text to represent the CDATA with</param>
		public CDATA(string text)
		{
			this.text = text;
		}

		/// <summary>
		/// The text of the CDATA element
		/// </summary>
		public string Text
		{
			get
			{
				return this.text;
			}
		}

		#region IXmlSerializable Members

		/// <summary>
		/// Not used - returns null
		/// </summary>
		/// <returns>null</returns>
		System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads the xml to find a CDATA node
		/// </summary>
		/// <param name="reader">The xmlreader object provided by the XmlSerializer (not strictly enforced)</param>
		void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
		{
			// ReadString takes the element's text, including CDATA, and stops at the end tag. The
			// following Read moves past that tag; without it the serializer would resume inside
			// this element.
			text = reader.ReadString();
			reader.Read();
		}

		/// <summary>
		/// Writes out the text of this CDATA object as an xml CDATA value
		/// </summary>
		/// <param name="writer">The XmlWriter stream to write to</param>
		void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
		{
			// The text goes out inside a CDATA section, so markup in it is not escaped.
			writer.WriteCData(text);
		}
		#endregion
	}
}
