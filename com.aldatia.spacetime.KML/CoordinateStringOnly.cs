using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
	/// <summary>
	/// A list of KML coordinates
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "CoordinateType")]
	public class Coordinate
	{
		/// <summary>
		/// Raw coordinate text, kept exactly as given. Nothing is parsed, normalized or checked,
		/// and null is accepted.
		/// </summary>
		private string coordinateField;

		/// <summary>
		/// Constructs an empty coordinate
		/// </summary>
		public Coordinate()
		{
		}

		/// <summary>
		/// Constructs a coordinate from a known format of double(lon), comma, double(lat)
		/// </summary>
		/// <param name="coords">A single lon/lat format coordinate</param>
		public Coordinate(string coords)
		{
			coordinateField = coords;
		}

		/// <summary>
		/// The Coordinate represented as a string
		/// </summary>
		[XmlText(DataType = "string")]
		public string Coordinates
		{
			get { return coordinateField; }
			set { coordinateField = value; }
		}
	}
}
