/*
 * Reads a GPX document into an object model of waypoints, routes and tracks, and writes that model
 * back out as a GPX 1.1 XmlDocument. The stream and XmlDocument constructors both lead into
 * LoadFromXml, which fills Creator, Wpts, Rtes and Trks. GetGpxXml walks those same properties and
 * has each child object serialize itself into one shared XmlDocument. Reading accepts whatever
 * namespace the root element uses, while writing always uses the GPX 1.1 namespace.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Xml.Serialization;

namespace GpxLib
{
    public class Gpx
    {
        /// <summary>
        /// Namespace for every element written by GetGpxXml; reading ignores it and uses the root
        /// element's own namespace instead.
        /// </summary>
        private string _namespace = "http://www.topografix.com/GPX/1/1";

        /// <summary>
        /// Starts an empty model in which every collection, Metadata and Extensions are null;
        /// GetGpxXml skips null parts, so a document holding only the gpx root can be produced at
        /// once.
        /// </summary>
        public Gpx(string creator)
        {
            this._creator = creator;

            this._metadata = null;
            this._wpt = null;
            this._rte = null;
            this._trk = null;
            this._extensions = null;
        }

        public Gpx(XmlDocument xml)
        {
            LoadFromXml(xml);
        }

        public Gpx(Stream stream)
        {
            XmlDocument xml = new XmlDocument();
            // With no resolver, references to external resources such as a DTD are not fetched
            // while the stream is loaded.
            xml.XmlResolver = null;
            xml.Load(stream);

            LoadFromXml(xml);
        }

        private void LoadFromXml(XmlDocument xml)
        {
            // Converts the DOM tree to LINQ to XML so the queries below can run; Metadata and
            // Extensions are not read and stay null.
            XDocument doc = XDocument.Load(new XmlNodeReader(xml));
            XElement gpx = doc.Root;

            XNamespace ns = gpx.Name.Namespace;
            List<GpxWaypoint> waypointsWithNamespace = gpx.Elements(ns + "wpt").Select(x => new GpxWaypoint(x)).ToList();
            // Waypoints are collected both in the root namespace and with no namespace, so wpt
            // children that lack their root's namespace are still read.
            List<GpxWaypoint> waypointsNoNamespace = gpx.Elements("wpt").Select(x => new GpxWaypoint(x)).ToList();

            List<GpxWaypoint> waypoints = new List<GpxWaypoint>();

            if (waypointsWithNamespace.Count > 0) waypoints.AddRange(waypointsWithNamespace);
            // When the root has no namespace, ns + "wpt" equals "wpt" and both queries match the
            // same elements, so the check stops them being added twice. For example, a
            // namespace-free root with 3 wpt children gives 3 waypoints, not 6. Namespaced
            // waypoints are added first, so a file that mixes both kinds loses its original
            // interleaving.
            if (waypointsNoNamespace.Count > 0 && ns != XNamespace.None) waypoints.AddRange(waypointsNoNamespace);

            this.Wpts = waypoints;

            // Explicit casts on XAttribute and XElement yield null when the node is missing, so
            // absent values become null; a non-numeric number element makes the uint? cast throw.
            this.Creator = (string)gpx.Attribute("creator");
            // Routes and tracks are matched only in the root namespace, while links are matched by
            // local name in any namespace.
            this.Rtes = gpx.Elements(ns + "rte").Select(x => new GpxRoute
            {
                Name = (string)x.Element(ns + "name"),
                Cmt = (string)x.Element(ns + "cmt"),
                Desc = (string)x.Element(ns + "desc"),
                Src = (string)x.Element(ns + "src"),
                Links = x.Elements().Where(l => l.Name.LocalName == "link").Select(l => new GpxLink(l)).ToList(),
                Number = (uint?)x.Element(ns + "number"),
                Type = (string)x.Element(ns + "type"),
                RtePts = x.Elements(ns + "rtept").Select(p => new GpxWaypoint(p)).ToList()
            }).ToList();
            this.Trks = gpx.Elements(ns + "trk").Select(x => new GpxTrack
            {
                Name = (string)x.Element(ns + "name"),
                Cmt = (string)x.Element(ns + "cmt"),
                Desc = (string)x.Element(ns + "desc"),
                Src = (string)x.Element(ns + "src"),
                Links = x.Elements().Where(l => l.Name.LocalName == "link").Select(l => new GpxLink(l)).ToList(),
                Number = (uint?)x.Element(ns + "number"),
                Type = (string)x.Element(ns + "type"),
                TrkSegs = x.Elements(ns + "trkseg").Select(s => new GpxTrackSegment { TrkPts = s.Elements(ns + "trkpt").Select(p => new GpxWaypoint(p)).ToList() }).ToList()
            }).ToList();
        }

        /// <summary>
        /// Children are appended as metadata, wpt, rte, trk, extensions, the sequence the GPX 1.1
        /// schema requires, so reordering these blocks produces invalid GPX.
        /// </summary>
        public XmlDocument GetGpxXml()
        {
            XmlDocument xml = new XmlDocument();
            XmlAttribute xmlAtt;

            // Append Root Node Element
            XmlElement xmlRoot = xml.CreateElement("gpx", _namespace);
            xmlAtt = xml.CreateAttribute("version"); xmlAtt.Value = "1.1"; xmlRoot.Attributes.Append(xmlAtt);
            xmlAtt = xml.CreateAttribute("creator"); xmlAtt.Value = this.Creator; xmlRoot.Attributes.Append(xmlAtt);

            xml.AppendChild(xmlRoot);

            // Append MetaData
            if (this.Metadata != null)
                xmlRoot.AppendChild(this.Metadata.Serialize(xml));

            // Append Waypoints
            if (this.Wpts != null && this.Wpts.Count > 0)
            {
                foreach (GpxWaypoint item in this.Wpts)
                    xmlRoot.AppendChild(item.Serialize(xml));
            }

            // Append Routes
            if (this.Rtes != null && this.Rtes.Count > 0)
            {
                foreach (GpxRoute item in this.Rtes)
                    xmlRoot.AppendChild(item.Serialize(xml));
            }

            // Append Tracks
            if (this.Trks != null && this.Trks.Count > 0)
            {
                foreach (GpxTrack item in this.Trks)
                    xmlRoot.AppendChild(item.Serialize(xml));
            }

            // Append Extensions
            if (this.Extensions != null)
                xmlRoot.AppendChild(this.Extensions.Serialize(xml));

            return xml;
        }


        private string _creator;
        public string Creator
        {
            set { _creator = value; }
            get { return _creator; }
        }
        private GpxMetadata _metadata;
        public GpxMetadata Metadata
        {
            set { _metadata = value; }
            get { return _metadata; }
        }
        private List<GpxWaypoint> _wpt;
        public List<GpxWaypoint> Wpts
        {
            set { _wpt = value; }
            get { return _wpt; }
        }
        private List<GpxRoute> _rte;
        public List<GpxRoute> Rtes
        {
            set { _rte = value; }
            get { return _rte; }
        }
        private List<GpxTrack> _trk;
        public List<GpxTrack> Trks
        {
            set { _trk = value; }
            get { return _trk; }
        }
        private GpxExtensions _extensions;
        public GpxExtensions Extensions
        {
            set { _extensions = value; }
            get { return _extensions; }
        }
    }
}
