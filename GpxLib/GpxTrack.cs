/*
 * Models a GPX track and writes it as a trk element in the GPX 1.1 namespace. Serialize appends
 * the descriptive elements that are set. It then appends each track segment, which in turn writes
 * its own trkpt points. Whether an optional value appears depends on whether it is null or empty
 * when Serialize runs, not on when it was set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace GpxLib
{
    public class GpxTrack
    {
        private string _namespace = "http://www.topografix.com/GPX/1/1";

        /// <summary>
        /// All fields start null, so a fresh track serializes to a bare trk element.
        /// </summary>
        public GpxTrack()
        {
            this._name = null;
            this._cmt = null;
            this._desc = null;
            this._src = null;
            this._link = null;
            this._number = null;
            this._type = null;
            this._extensions = null;

            this._trkseg = null;
        }

        /// <summary>
        /// Returns an unattached trk node created in the caller's document; the caller appends it.
        /// The element order is fixed by the sequence of checks below.
        /// </summary>
        internal XmlNode Serialize(XmlDocument xml)
        {
            XmlNode node;

            XmlNode xmlTrack = xml.CreateElement("trk", _namespace);

            // <name />
            if (String.IsNullOrEmpty(this.Name) == false)
            {
                node = xml.CreateElement("name", _namespace);
                // Null or empty strings are skipped above; the escaping of markup characters
                // happens when the document is written, not here.
                node.InnerText = StringFormatingHelper.ToXmlString(this.Name);
                xmlTrack.AppendChild(node);
            }

            // <cmt />
            if (String.IsNullOrEmpty(this.Cmt) == false)
            {
                node = xml.CreateElement("cmt", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Cmt);
                xmlTrack.AppendChild(node);
            }

            // <desc />
            if (String.IsNullOrEmpty(this.Desc) == false)
            {
                node = xml.CreateElement("desc", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Desc);
                xmlTrack.AppendChild(node);
            }

            // <src />
            if (String.IsNullOrEmpty(this.Src) == false)
            {
                node = xml.CreateElement("src", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Src);
                xmlTrack.AppendChild(node);
            }

            // <link />
            if (this.Links != null && this.Links.Count > 0)
            {
                // Link elements come from GpxLink.Serialize; a null or empty Links list adds
                // nothing.
                foreach (GpxLink item in this.Links)
                    xmlTrack.AppendChild(item.Serialize(xml));
            }

            // <number />
            if (this.Number.HasValue)
            {
                // Written whenever Number has a value, so 0 appears as a number element with text
                // 0.
                node = xml.CreateElement("number", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Number);
                xmlTrack.AppendChild(node);
            }

            // <type />
            if (String.IsNullOrEmpty(this.Type) == false)
            {
                node = xml.CreateElement("type", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Type);
                xmlTrack.AppendChild(node);
            }

            // <extension />
            if (this.Extensions != null)
            {
                // Extensions becomes the text of an extensions element through
                // StringFormatingHelper.ToXmlString.
                node = xml.CreateElement("extensions", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Extensions);
                xmlTrack.AppendChild(node);
            }
            
            // Segments are appended last and in list order; each becomes a trkseg element holding
            // its own trkpt points.
            if (this.TrkSegs != null && this.TrkSegs.Count > 0)
            {
                foreach (GpxTrackSegment item in this.TrkSegs)
                    xmlTrack.AppendChild(item.Serialize(xml));
            }

            return xmlTrack;
        }

        private string _name;
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        private string _cmt;
        public string Cmt
        {
            set { _cmt = value; }
            get { return _cmt; }
        }
        private string _desc;
        public string Desc
        {
            set { _desc = value; }
            get { return _desc; }
        }
        private string _src;
        public string Src
        {
            set { _src = value; }
            get { return _src; }
        }
        private List<GpxLink> _link;
        public List<GpxLink> Links
        {
            set { _link = value; }
            get { return _link; }
        }
        /// <summary>
        /// Unsigned and nullable, so the value is either absent or zero and above.
        /// </summary>
        private uint? _number;
        public uint? Number
        {
            set { _number = value; }
            get { return _number; }
        }
        private string _type;
        public string Type
        {
            set { _type = value; }
            get { return _type; }
        }
        private GpxExtensions _extensions;
        public GpxExtensions Extensions
        {
            set { _extensions = value; }
            get { return _extensions; }
        }
        /// <summary>
        /// Ordered segments; a null or empty list leaves the trk with no trkseg children.
        /// </summary>
        private List<GpxTrackSegment> _trkseg;
        public List<GpxTrackSegment> TrkSegs
        {
            set { _trkseg = value; }
            get { return _trkseg; }
        }
    }
}
