/*
 * Models one GPX track segment as an ordered list of points plus optional extensions. It is
 * serialized as a trkseg element in the GPX 1.1 namespace.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace GpxLib
{
    public class GpxTrackSegment
    {
        private string _namespace = "http://www.topografix.com/GPX/1/1";

        public GpxTrackSegment()
        {
            this._trkpt = null;
            this._extensions = null;
        }

        /// <summary>
        /// Points are written first, each by the waypoint serializer under the name trkpt, followed
        /// by the extensions element. A null or empty point list yields an empty trkseg.
        /// </summary>
        internal XmlNode Serialize(XmlDocument xml)
        {
            XmlNode xmlTrack = xml.CreateElement("trkseg", _namespace);

            if (this.TrkPts != null && this.TrkPts.Count > 0)
            {
                foreach (GpxWaypoint item in this.TrkPts)
                    xmlTrack.AppendChild(item.Serialize(xml, "trkpt"));
            }
            
            // <extension />
            if (this.Extensions != null)
                xmlTrack.AppendChild(this.Extensions.Serialize(xml));
            

            return xmlTrack;
        }

        private List<GpxWaypoint> _trkpt;
        public List<GpxWaypoint> TrkPts
        {
            set { _trkpt = value; }
            get { return _trkpt; }
        }

        private GpxExtensions _extensions;
        public GpxExtensions Extensions
        {
            set { _extensions = value; }
            get { return _extensions; }
        }
    }
}
