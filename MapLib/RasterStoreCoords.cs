/*
 * Serializable UTM placement of a raster grid: zone and N/S letter, easting and northing, cell
 * width and height, and grid dimensions, each a plain get/set property with no checks.
 */
using System;

namespace MapLib
{
	[Serializable()]
	public class RasterStoreCoords
	{
		/// <summary>
		/// The zone starts at -1 and the letter at "N"; all other fields start at their type
		/// defaults.
		/// </summary>
		private Int32 _uTMZone = -1;
		private String _uTMNS = "N";
		private Double _easting;
		private Double _northing;
		private Double _cellWidth;
		private Double _cellHeight;
		private GridDimensions _dimensions;

		public Int32 UTMZone
		{
			get { return (_uTMZone); }
			set { _uTMZone = value; }
		}

		public string UTMNS
		{
			get { return (_uTMNS); }
			set { _uTMNS = value; }
		}

		public Double Easting
		{
			get { return (_easting); }
			set { _easting = value; }
		}

		public Double Northing
		{
			get { return (_northing); }
			set { _northing = value; }
		}

		public Double CellWidth
		{
			get { return (_cellWidth); }
			set { _cellWidth = value; }
		}

		public Double CellHeight
		{
			get { return (_cellHeight); }
			set { _cellHeight = value; }
		}

		public GridDimensions Dimensions
		{
			get { return (_dimensions); }
			set { _dimensions = value; }
		}
	}
}
