/*
 * Holds a latitude/longitude bounding box and writes it as a bounds XML element. Serialize turns
 * each value into a child element's text through the ToXmlString extension, so whole numbers print
 * without decimals and fractional ones lose trailing zeros.
 */
using System;
using System.Xml;

namespace GpxLib
{
	public class GpxBounds
	{
		#region Fields

		private Decimal _minlat;
		private Decimal _minlon;
		private Decimal _maxlat;
		private Decimal _maxlon;

		#endregion Fields



		#region Properties

		public Decimal Minlat
		{
			get { return _minlat; }
			set { this._minlat = value; }
		}

		public Decimal Minlon
		{
			get { return _minlon; }
			set { this._minlon = value; }
		}

		public Decimal Maxlat
		{
			get { return _maxlat; }
			set { this._maxlat = value; }
		}

		public Decimal Maxlon
		{
			get { return _maxlon; }
			set { this._maxlon = value; }
		}

		#endregion Properties



		#region Constructors

		/// <summary>
		/// No check is made that minimums lie below maximums or within coordinate ranges; values
		/// are stored as given.
		/// </summary>
		public GpxBounds(Decimal _minlat, Decimal _minlon, Decimal _maxlat, Decimal _maxlon)
		{
			this._minlat = _minlat;
			this._minlon = _minlon;
			this._maxlat = _maxlat;
			this._maxlon = _maxlon;
		}

		#endregion Constructors



		#region Methods

		/// <summary>
		/// Children follow the order minlat, minlon, maxlat, maxlon; the returned element is only
		/// created by xml, so the caller must append it.
		/// </summary>
		public XmlNode Serialize(XmlDocument xml)
		{
			var bounds = xml.CreateElement("bounds");

			var minlat = xml.CreateElement("minlat");
			minlat.InnerText = this.Minlat.ToXmlString();
			bounds.AppendChild(minlat);

			var minlon = xml.CreateElement("minlon");
			minlon.InnerText = this.Minlon.ToXmlString();
			bounds.AppendChild(minlon);

			var maxlat = xml.CreateElement("maxlat");
			maxlat.InnerText = this.Maxlat.ToXmlString();
			bounds.AppendChild(maxlat);

			var maxlon = xml.CreateElement("maxlon");
			maxlon.InnerText = this.Maxlon.ToXmlString();
			bounds.AppendChild(maxlon);

			return bounds;
		}

		#endregion Methods
	}
}
