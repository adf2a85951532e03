/*
 * Holds a GPX link, meaning an href plus optional text and type, and converts it both ways. One
 * constructor reads a LINQ to XML element, and Serialize writes a link element into an
 * XmlDocument.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace GpxLib
{
	public class GpxLink
	{
		#region Fields

		private Uri _href;
		private String _text;
		private String _type;

		#endregion Fields



		#region Properties

		public Uri Href
		{
			get { return _href; }
			set { this._href = value; }
		}

		public String Text
		{
			get { return _text; }
			set { this._text = value; }
		}

		public String Type
		{
			get { return _type; }
			set { this._type = value; }
		}

		#endregion Properties



		#region Constructors

		public GpxLink(Uri _href)
		{
			this._href = _href;
			this._text = null;
			this._type = null;
		}

		public GpxLink(XElement node)
		{
			// Throws if the node has no href attribute. RelativeOrAbsolute accepts relative values
			// such as "photo.jpg".
			this._href = new Uri(node.Attribute("href").Value, UriKind.RelativeOrAbsolute);
			// Matching on LocalName finds the child in any namespace. The string cast yields null
			// when the child is absent.
			this._text = (string)node.Elements().FirstOrDefault(x => x.Name.LocalName == "text");
			this._type = (string)node.Elements().FirstOrDefault(x => x.Name.LocalName == "type");
		}

		#endregion Constructors



		#region Methods

        internal XmlNode Serialize(XmlDocument xml)
        {
            var node = xml.CreateElement("link");
            
            //Add href attribute
            var attr = xml.CreateAttribute("href");
            // Requires Href to be non-null. OriginalString writes back the href exactly as it was
            // given.
            attr.Value = this.Href.OriginalString;
            node.Attributes.Append(attr);

            //Add optional text element
            if (!String.IsNullOrEmpty(this.Text)) {
                // An empty string counts as absent, so Text "" comes back as null after a round
                // trip.
                var text = xml.CreateElement("text");
                text.InnerText = this.Text;
                node.AppendChild(text);
            }

            //Add optional type element
            if (!String.IsNullOrEmpty(this.Type)) {
                var typ = xml.CreateElement("type");
                typ.InnerText = this.Type;
                node.AppendChild(typ);
            }

			return node;
        }

		#endregion Methods
	}
}
