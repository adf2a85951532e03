using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	/// <summary>
	/// A KML point geometry
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "PointType")]
	public class Point : GeometryElementsGeometry
	{
		/// <summary>
		/// Never null after the parameterless or string constructors, but Point(Coordinate) may
		/// store null.
		/// </summary>
		private Coordinate coords;

		/// <summary>
		/// Constructs a point with an empty coordinate
		/// </summary>
		public Point()
		{
			coords = new Coordinate();
		}

		/// <summary>
		/// Constructs a point from a coordinate
		/// </summary>
		public Point(Coordinate c)
		{
			// Keeps the given instance rather than a copy, so later changes to it show through
			// this point.
			coords = c;
		}

		/// <summary>
		/// Constructs a point from a coordinate string
		/// </summary>
		public Point(string coord)
		{
			coords = new Coordinate(coord);
		}

		/// <summary>
		/// The coordinate of this point
		/// </summary>
		[XmlElement(ElementName = "coordinates", Type = typeof(Coordinate))]
		public Coordinate Coordinate
		{
			get { return coords; }
			set { coords = value; }
		}
	}
}
