using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GpxLib
{
    /// <summary>
    /// Wrapper class for enclosing general meta data
    /// </summary>
    public class GpxMetadata
    {
        /// <summary>
        /// Every member starts null, so calling Serialize on a fresh instance gives an empty
        /// metadata element with no children.
        /// </summary>
        public GpxMetadata()
        {
            this._name = null;
            this._description = null;
            this._author = null;
            this._copyright = null;
            this._link = null;
            this._time = null;
            this._keywords = null;
            this._bounds = null;
            this._extensions = null;
        }

        internal XmlNode Serialize(XmlDocument xml)
        {
            XmlNode node;

            // Append Root Node Element
            XmlNode xmlMetaData = xml.CreateElement("metadata");

            // <name />
            if (String.IsNullOrEmpty(this.Name) == false)
            {
                // An empty string counts as absent, so no empty name element is ever written.
                node = xml.CreateElement("name");
                node.InnerText = this.Name;
                xmlMetaData.AppendChild(node);
            }

            // <desc />
            if (String.IsNullOrEmpty(this.Description) == false)
            {
                // Same empty-as-absent rule as for the name.
                node = xml.CreateElement("desc");
                node.InnerText = this.Description;
                xmlMetaData.AppendChild(node);
            }

            // <author />
            if (this.Author != null)
                xmlMetaData.AppendChild(this.Author.Serialize(xml));

            // <copyright />
            if (this.Copyright != null)
                xmlMetaData.AppendChild(this.Copyright.Serialize(xml));

            // <links />
            if (this.Links != null && this.Links.Count > 0)
            {
                // Each link becomes its own sibling element. A null list and an empty list both
                // write no link elements.
                foreach (GpxLink item in this.Links)
                    xmlMetaData.AppendChild(item.Serialize(xml));
            }

            // <time />
            if (this.Time != null)
            {
                // Written only when Time has a value. The text format is left to
                // StringFormatingHelper.
                node = xml.CreateElement("time");
                node.InnerText = StringFormatingHelper.ToXmlString(this.Time);
                xmlMetaData.AppendChild(node);
            }

            // <keywords />
            if (String.IsNullOrEmpty(this.Keywords) == false)
            {
                // An empty keywords string is skipped just like null.
                node = xml.CreateElement("keywords");
                node.InnerText = this.Keywords;
                xmlMetaData.AppendChild(node);
            }

            // <bounds />
            if (this.Bounds != null)
                xmlMetaData.AppendChild(this.Bounds.Serialize(xml));

            // <extensions />
            if (this.Extensions != null)
                xmlMetaData.AppendChild(this.Extensions.Serialize(xml));

            // CreateElement does not attach the node, so the caller must append this result into
            // the document.
            return xmlMetaData;
        }

        /// <summary>
        /// The name of the GPX file.
        /// </summary>
        private string _name;
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        /// <summary>
        /// A description of the contents of the GPX file.
        /// </summary>
        private string _description;
        public string Description
        {
            set { _description = value; }
            get { return _description; }
        }

        /// <summary>
        /// The person or organization who created the GPX file.
        /// </summary>
        private GpxPerson _author;
        public GpxPerson Author
        {
            set { _author = value; }
            get { return _author; }
        }

        /// <summary>
        /// Copyright and license information governing use of the file.
        /// </summary>
        private GpxCopyright _copyright;
        public GpxCopyright Copyright
        {
            set { _copyright = value; }
            get { return _copyright; }
        }

        /// <summary>
        /// URLs associated with the location described in the file.
        /// </summary>
        private List<GpxLink> _link;
        public List<GpxLink> Links
        {
            set { _link = value; }
            get { return _link; }
        }

        /// <summary>
        /// The creation date of the file.
        /// </summary>
        private DateTime? _time;
        public DateTime? Time
        {
            set { _time = value; }
            get { return _time; }
        }

        /// <summary>
        /// Keywords associated with the file. 
        /// Search engines or databases can use this information to classify the data.
        /// </summary>
        private string _keywords;
        public string Keywords
        {
            set { _keywords = value; }
            get { return _keywords; }
        }

        /// <summary>
        /// Minimum and maximum coordinates which describe 
        /// the extent of the coordinates in the file.
        /// </summary>
        private GpxBounds _bounds;
        public GpxBounds Bounds
        {
            set { _bounds = value; }
            get { return _bounds; }
        }

        /// <summary>
        /// Can contain extended metadata information.
        /// </summary>
        private GpxExtensions _extensions;
        public GpxExtensions Extensions
        {
            set { _extensions = value; }
            get { return _extensions; }
        }
    }

    /// <summary>
    /// The person or organization who created the GPX file.
    /// </summary>
    public class GpxPerson
    {
        /// <summary>
        /// With every member null, Serialize writes a bare author element.
        /// </summary>
        public GpxPerson()
        {
            this._name = null;
            this._email = null;
            this._link = null;
        }

        /// <summary>
        /// The element name is always author, so this class only fills the author slot of the
        /// metadata. Children follow in the order name, email, link, and each one is skipped when
        /// unset.
        /// </summary>
        internal XmlNode Serialize(XmlDocument xml)
        {
            XmlNode node;

            // Append Root Node Element
            XmlNode xmlPerson = xml.CreateElement("author");

            // <name />
            if (String.IsNullOrEmpty(this.Name) == false)
            {
                // An empty name is treated the same as no name.
                node = xml.CreateElement("name");
                node.InnerText = this.Name;
                xmlPerson.AppendChild(node);
            }

            // <email />
            if (this.Email != null)
                xmlPerson.AppendChild(this.Email.Serialize(xml));

            // <link />
            if (this.Link != null)
                xmlPerson.AppendChild(this.Link.Serialize(xml));

            return xmlPerson;
        }

        /// <summary>
        /// Name of person or organization.
        /// </summary>
        private string _name;
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        /// <summary>
        /// Email address. 
        /// Broken into two parts (id and domain) to help prevent email harvesting.
        /// </summary>
        private GpxEmail _email;
        public GpxEmail Email
        {
            set { _email = value; }
            get { return _email; }
        }

        /// <summary>
        /// Link to Web site or other external information about person.
        /// </summary>
        private GpxLink _link;
        public GpxLink Link
        {
            set { _link = value; }
            get { return _link; }
        }
    }

    /// <summary>
    /// Wrapper class for enclosing email information
    /// </summary>
    public class GpxEmail
    {
        /// <summary>
        /// Both parts are stored as given, and nothing here checks them.
        /// </summary>
        public GpxEmail(string id, string domain)
        {
            this._id = id;
            this._domain = domain;
        }
        /// <summary>
        /// The email must be non-null and contain '@'. Without '@', the index [1] throws
        /// IndexOutOfRangeException; a null string throws NullReferenceException. For example,
        /// "user@host" gives id "user" and domain "host". If there is a second '@', Domain gets
        /// only the text between the first and second '@'.
        /// </summary>
        public GpxEmail(string email)
        {
            this._id = email.Split('@')[0];
            this._domain = email.Split('@')[1];
        }

        /// <summary>
        /// Both id and domain are written as attributes on every call, with no null check. The
        /// optional children in the other classes are handled differently.
        /// </summary>
        internal XmlNode Serialize(XmlDocument xml)
        {
            XmlAttribute xmlAtt;

            // Append Root Node Element
            XmlNode xmlEmail = xml.CreateElement("email");

            // <email id="" domain="" />
            xmlAtt = xml.CreateAttribute("id");
            xmlAtt.Value = this.Id;
            xmlEmail.Attributes.Append(xmlAtt);
            xmlAtt = xml.CreateAttribute("domain");
            xmlAtt.Value = this.Domain;
            xmlEmail.Attributes.Append(xmlAtt);


            return xmlEmail;
        }


        /// <summary>
        /// Id half of email address (the part before the @).
        /// </summary>
        private string _id;
        public string Id
        {
            set { _id = value; }
            get { return _id; }
        }

        /// <summary>
        /// Domain half of email address (the part after the @).
        /// </summary>
        private string _domain;
        public string Domain
        {
            set { _domain = value; }
            get { return _domain; }
        }
    }

    /// <summary>
    /// Wrapper class for enclosing copyright information
    /// </summary>
    public class GpxCopyright
    {
        /// <summary>
        /// Only the holder is set here. Year and license start null and are written only after they
        /// are assigned.
        /// </summary>
        public GpxCopyright(string _author)
        {
            this._author = _author;
            this._year = null;
            this._license = null;
        }

        /// <summary>
        /// The author attribute is always written. Year and license follow as child elements, in
        /// that order, each only when set.
        /// </summary>
        internal XmlNode Serialize(XmlDocument xml)
        {
            XmlNode node;
            XmlAttribute xmlAtt;

            // Append Root Node Element
            XmlNode xmlCopyright = xml.CreateElement("copyright");

            // <copyright author="" />
            xmlAtt = xml.CreateAttribute("author");
            xmlAtt.Value = this.Author;
            xmlCopyright.Attributes.Append(xmlAtt);


            // <year />
            if (this.Year != null)
            {
                node = xml.CreateElement("year");
                node.InnerText = StringFormatingHelper.ToXmlString(this.Year);
                xmlCopyright.AppendChild(node);
            }

            // <license />
            if (this.License != null)
            {
                node = xml.CreateElement("license");
                // OriginalString keeps the URI text exactly as it was supplied, not the normalized
                // form that Uri.ToString returns.
                node.InnerText = this.License.OriginalString;
                xmlCopyright.AppendChild(node);
            }


            return xmlCopyright;
        }


        /// <summary>
        /// Copyright holder.
        /// </summary>
        private string _author;
        public string Author
        {
            set { _author = value; }
            get { return _author; }
        }

        /// <summary>
        /// Year of copyright.
        /// </summary>
        private int? _year;
        public int? Year
        {
            set { _year = value; }
            get { return _year; }
        }

        /// <summary>
        /// Link to external file containing license text.
        /// </summary>
        private Uri _license;
        public Uri License
        {
            set { _license = value; }
            get { return _license; }
        }
    }
}
