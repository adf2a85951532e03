using System;
using System.Collections.Generic;
using System.Windows;

namespace TalveTor.HelperCode
{
    /// <summary>
    /// A point placemark of a PCTv layer: where it is (lon/lat), its name, id and attributes
    /// </summary>
    public class PointDetail
    {
        public PointDetail()
        {
            // Attributes starts as an empty list, so callers can add name/value pairs without
            // first checking for null.
            Attributes = new List<Tuple<string, string>>();
        }

        public Point Location { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public List<Tuple<string, string>> Attributes { get; set; }
    }
}
