/*
 * Stands for an extensions block; Serialize just returns a new empty extensions element for the
 * caller to append.
 */
using System.Xml;

namespace GpxLib
{
	public class GpxExtensions
	{
		#region Constructors

		public GpxExtensions()
		{

		}

		#endregion Constructors



		#region Methods

		internal XmlNode Serialize(XmlDocument xml)
		{
			var extensions = xml.CreateElement("extensions");

			return extensions;
		}

		#endregion Methods
	}
}
