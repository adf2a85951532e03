/*
 * Models a single GPX point: required latitude and longitude plus optional elevation, time,
 * descriptive text, links, fix quality and precision values. One constructor builds a point from
 * coordinates with every optional value null; the other parses an XElement, reading children in
 * that element's own namespace. Serialize turns the object back into an element in the GPX 1.1
 * namespace, writing only the values that are set, in the fixed order of the GPX 1.1 waypoint
 * type. The element name defaults to wpt, and the two-argument overload lets a caller write the
 * same content under another name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.Globalization;

namespace GpxLib
{
    public class GpxWaypoint
    {
        /// <summary>
        /// Namespace given to the point element and to every child element that Serialize creates.
        /// </summary>
        private string _namespace = "http://www.topografix.com/GPX/1/1";

        /// <summary>
        /// Only the coordinates are required; Links also starts null, which Serialize treats the
        /// same as an empty list.
        /// </summary>
        public GpxWaypoint(decimal _lat, decimal _lon)
        {
            this._lat = _lat;
            this._lon = _lon;

            this._ele = null;
            this._time = null;
            this._magvar = null;
            this._geoidheight = null;

            this._name = null;
            this._cmt = null;
            this._desc = null;
            this._src = null;
            this._link = null;
            this._sym = null;
            this._type = null;
            this._fix = null;
            this._sat = null;
            this._hdop = null;
            this._vdop = null;
            this._pdop = null;
            this._ageofgpsdata = null;
            this._dgpsid = null;
            this._extensions = null;
        }
        /// <summary>
        /// Parses a point element such as &lt;wpt lat="52.5" lon="13.4"&gt;; each optional child
        /// that is absent becomes null through the XElement explicit casts.
        /// </summary>
        public GpxWaypoint(XElement node)
        {
            // A missing lat or lon attribute throws NullReferenceException here. The invariant
            // culture makes "52.5" parse as 52.5 whatever the current culture's decimal separator,
            // and text that is not a number throws FormatException.
            this._lat = Convert.ToDecimal(node.Attribute("lat").Value, CultureInfo.InvariantCulture);
            this._lon = Convert.ToDecimal(node.Attribute("lon").Value, CultureInfo.InvariantCulture);
            // Children are looked up in the point element's own namespace, so points written
            // without a namespace still find their unprefixed children.
            XNamespace ns = node.Name.Namespace;

            this._ele = (decimal?)node.Element(ns + "ele");
            // The DateTime? cast parses XML date-time text; malformed text throws FormatException
            // rather than yielding null.
            this._time = (DateTime?)node.Element(ns + "time");
            this._magvar = (decimal?)node.Element(ns + "magvar");
            this._geoidheight = (decimal?)node.Element(ns + "geoidheight");

            this._name = (string)node.Element(ns + "name");
            this._cmt = (string)node.Element(ns + "cmt");
            this._desc = (string)node.Element(ns + "desc");
            this._src = (string)node.Element(ns + "src");
            // Links are matched by local name alone, so link elements in any namespace are
            // accepted; after parsing the list is empty rather than null when there are none.
            this._link = node.Elements().Where(x => x.Name.LocalName == "link").Select(x => new GpxLink(x)).ToList();
            this._sym = (string)node.Element(ns + "sym");
            this._type = (string)node.Element(ns + "type");
            string fix = (string)node.Element(ns + "fix");
            // Enum member names cannot start with a digit, so a value whose first character is a
            // digit gets an underscore prefix: "2d" is looked up as "_2d", while "dgps" is looked
            // up unchanged. Enum.Parse is case-sensitive in this overload, and a name with no
            // matching member throws ArgumentException.
            this._fix = fix == null ? (GpsFix?)null : (GpsFix)Enum.Parse(typeof(GpsFix), Char.IsDigit(fix[0]) ? "_" + fix : fix);
            this._sat = (uint?)node.Element(ns + "sat");
            this._hdop = (decimal?)node.Element(ns + "hdop");
            this._vdop = (decimal?)node.Element(ns + "vdop");
            this._pdop = (decimal?)node.Element(ns + "pdop");
            this._ageofgpsdata = (decimal?)node.Element(ns + "ageofgpsdata");
            this._dgpsid = (int?)node.Element(ns + "dgpsid");
            // Extensions are not parsed from the element, so a loaded point has null Extensions.
            this._extensions = null;
        }

        /// <summary>
        /// Writes the point under the standard waypoint element name.
        /// </summary>
        internal XmlNode Serialize(XmlDocument xml)
        {
            return Serialize(xml, "wpt");
        }
        /// <summary>
        /// Builds an element owned by xml but not yet in its tree, so the caller must append it.
        /// Each optional child is written only when set, and the blocks follow the GPX 1.1 waypoint
        /// sequence (ele, time, magvar, geoidheight, name, cmt, desc, src, link, sym, type, fix,
        /// sat, hdop, vdop, pdop, ageofgpsdata, dgpsid, extensions), so moving a block breaks
        /// schema validity.
        /// </summary>
        internal XmlNode Serialize(XmlDocument xml, string name)
        {
            XmlNode node;
            XmlAttribute xmlAtt;

            XmlNode xmlWayPoint = xml.CreateElement(name, _namespace);

            // <wpt lat="x.x" lon="x.x" />
            xmlAtt = xml.CreateAttribute("lat");
            // Lat and Lon are non-nullable and always written; the text form of every value comes
            // from StringFormatingHelper.ToXmlString.
            xmlAtt.Value = StringFormatingHelper.ToXmlString(this.Lat);
            xmlWayPoint.Attributes.Append(xmlAtt);
            xmlAtt = xml.CreateAttribute("lon");
            xmlAtt.Value = StringFormatingHelper.ToXmlString(this.Lon);
            xmlWayPoint.Attributes.Append(xmlAtt);


            // <ele />
            if (this.Ele != null)
            {
                // Numeric values are tested against null, not zero, so an elevation of 0 is still
                // written.
                node = xml.CreateElement("ele", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Ele);
                xmlWayPoint.AppendChild(node);
            }

            // <time />
            if (this.Time != null)
            {
                node = xml.CreateElement("time", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Time);
                xmlWayPoint.AppendChild(node);
            }

            // <magvar />
            if (this.MagVar != null)
            {
                node = xml.CreateElement("magvar", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.MagVar);
                xmlWayPoint.AppendChild(node);
            }

            // <geoidheight />
            if (this.GeoidHeight != null)
            {
                node = xml.CreateElement("geoidheight", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.GeoidHeight);
                xmlWayPoint.AppendChild(node);
            }

            // <name />
            if (String.IsNullOrEmpty(this.Name) == false)
            {
                // Text values are skipped when null or empty, so an empty name element read from a
                // file is dropped on output.
                node = xml.CreateElement("name", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Name);
                xmlWayPoint.AppendChild(node);
            }

            // <cmt />
            if (String.IsNullOrEmpty(this.Cmt) == false)
            {
                node = xml.CreateElement("cmt", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Cmt);
                xmlWayPoint.AppendChild(node);
            }

            // <desc />
            if (String.IsNullOrEmpty(this.Desc) == false)
            {
                node = xml.CreateElement("desc", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Desc);
                xmlWayPoint.AppendChild(node);
            }

            // <src />
            if (String.IsNullOrEmpty(this.Src) == false)
            {
                node = xml.CreateElement("src", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Src);
                xmlWayPoint.AppendChild(node);
            }

            // <link />
            if (this.Links != null && this.Links.Count > 0)
            {
                // Each link serializes itself into the same document; a null or empty Links list
                // writes nothing.
                foreach (GpxLink item in this.Links)
                    xmlWayPoint.AppendChild(item.Serialize(xml));
            }

            // <sym />
            if (String.IsNullOrEmpty(this.Sym) == false)
            {
                node = xml.CreateElement("sym", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Sym);
                xmlWayPoint.AppendChild(node);
            }

            // <type />
            if (String.IsNullOrEmpty(this.Type) == false)
            {
                node = xml.CreateElement("type", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Type);
                xmlWayPoint.AppendChild(node);
            }

            // <fix />
            if (this.Fix.HasValue == true)
            {
                // Fix was checked with HasValue, so the helper always receives a GpsFix value
                // here, never null.
                node = xml.CreateElement("fix", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Fix);
                xmlWayPoint.AppendChild(node);
            }

            // <sat />
            if (this.Sat.HasValue == true)
            {
                node = xml.CreateElement("sat", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Sat);
                xmlWayPoint.AppendChild(node);
            }

            // <hdop />
            if (this.Hdop != null)
            {
                node = xml.CreateElement("hdop", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Hdop);
                xmlWayPoint.AppendChild(node);
            }

            // <vdop />
            if (this.Vdop != null)
            {
                node = xml.CreateElement("vdop", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Vdop);
                xmlWayPoint.AppendChild(node);
            }

            // <pdop />
            if (this.Pdop != null)
            {
                node = xml.CreateElement("pdop", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.Pdop);
                xmlWayPoint.AppendChild(node);
            }

            // <ageofgpsdata />
            if (this.AgeOfGpsData != null)
            {
                node = xml.CreateElement("ageofgpsdata", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.AgeOfGpsData);
                xmlWayPoint.AppendChild(node);
            }

            // <dgpsid />
            if (this.DgpsId != null)
            {
                node = xml.CreateElement("dgpsid", _namespace);
                node.InnerText = StringFormatingHelper.ToXmlString(this.DgpsId);
                xmlWayPoint.AppendChild(node);
            }

            // <extensions />
            if (this.Extensions != null)
                xmlWayPoint.AppendChild(this.Extensions.Serialize(xml));

            return xmlWayPoint;
        }

        private decimal _lat;
        /// <summary>
        /// Decimal stores the parsed digits in base ten, so a coordinate such as 52.5 is kept
        /// without binary floating-point rounding between read and write.
        /// </summary>
        public decimal Lat
        {
            set { _lat = value; }
            get { return _lat; }
        }
        private decimal _lon;
        public decimal Lon
        {
            set { _lon = value; }
            get { return _lon; }
        }
        private decimal? _ele;
        public decimal? Ele
        {
            set { _ele = value; }
            get { return _ele; }
        }
        private DateTime? _time;
        public DateTime? Time
        {
            set { _time = value; }
            get { return _time; }
        }
        private decimal? _magvar;
        public decimal? MagVar
        {
            set { _magvar = value; }
            get { return _magvar; }
        }
        private decimal? _geoidheight;
        public decimal? GeoidHeight
        {
            set { _geoidheight = value; }
            get { return _geoidheight; }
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
        private string _sym;
        public string Sym
        {
            set { _sym = value; }
            get { return _sym; }
        }
        private string _type;
        public string Type
        {
            set { _type = value; }
            get { return _type; }
        }
        private GpsFix? _fix;
        /// <summary>
        /// Null means no fix element; set values are GpsFix members, mapped from text as in the
        /// XElement constructor.
        /// </summary>
        public GpsFix? Fix
        {
            set { _fix = value; }
            get { return _fix; }
        }
        private uint? _sat;
        public uint? Sat
        {
            set { _sat = value; }
            get { return _sat; }
        }
        private decimal? _hdop;
        public decimal? Hdop
        {
            set { _hdop = value; }
            get { return _hdop; }
        }
        private decimal? _vdop;
        public decimal? Vdop
        {
            set { _vdop = value; }
            get { return _vdop; }
        }
        private decimal? _pdop;
        public decimal? Pdop
        {
            set { _pdop = value; }
            get { return _pdop; }
        }
        private decimal? _ageofgpsdata;
        public decimal? AgeOfGpsData
        {
            set { _ageofgpsdata = value; }
            get { return _ageofgpsdata; }
        }
        private int? _dgpsid;
        public int? DgpsId
        {
            set { _dgpsid = value; }
            get { return _dgpsid; }
        }
        private GpxExtensions _extensions;
        /// <summary>
        /// Both constructors leave this null, so it only holds a value once a caller assigns one.
        /// </summary>
        public GpxExtensions Extensions
        {
            set { _extensions = value; }
            get { return _extensions; }
        }
    }
}
