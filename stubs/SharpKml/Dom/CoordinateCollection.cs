// Stand-in for SharpKml.Dom.CoordinateCollection of the SharpKml library (not served): <coordinates>,
// "lon,lat[,alt]" tuples separated by white space.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public class CoordinateCollection : Element, IEnumerable<Vector>
    {
        private readonly List<Vector> _points = new List<Vector>();

        public int Count
        {
            get { return _points.Count; }
        }

        public void Add(Vector point)
        {
            _points.Add(point);
        }

        public IEnumerator<Vector> GetEnumerator()
        {
            return _points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override string TagName
        {
            get { return "coordinates"; }
        }

        internal override void ReadXml(XElement xml, Parser parser)
        {
            foreach (var tuple in xml.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = tuple.Split(',');
                // Only longitude and latitude are read; a third altitude value is dropped here,
                // while SharpKml keeps it in Vector.Altitude.
                Add(new Vector(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[0], CultureInfo.InvariantCulture)));
            }
        }

        internal override void WriteXml(XElement xml)
        {
            xml.Add(string.Join(" ", _points.Select(p => p.Longitude.ToString("R", CultureInfo.InvariantCulture) + "," +
                                                        p.Latitude.ToString("R", CultureInfo.InvariantCulture))));
        }
    }
}
