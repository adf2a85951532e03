/*
 * Formats values as culture-independent strings for GPX output. ToXmlString checks the exact
 * runtime type, handles each supported one with invariant number formatting, and throws for any
 * other.
 */
using System;
using System.Globalization;

namespace GpxLib
{
	public static class StringFormatingHelper
	{
		private static NumberFormatInfo nfi;

		static StringFormatingHelper()
		{
			nfi = CultureInfo.InvariantCulture.NumberFormat;
		}

		/// <summary>
		/// Converts an object to its string form for XML output
		/// </summary>
		/// <param name="obj">String, Decimal, DateTime, GpsFix, Int32, uint is supported</param>
		/// <returns></returns>
		public static String ToXmlString(this Object obj)
		{
			if (obj.GetType().Equals(typeof(String))) {
				return (String)obj;

			} else if (obj.GetType().Equals(typeof(DateTime))) {
				// The s pattern gives a sortable yyyy-MM-ddTHH:mm:ss form with no fraction or time
				// zone.
				return ((DateTime)obj).ToString("s");

			} else if (obj.GetType().Equals(typeof(Int32))) {
				return ((Int32)obj).ToString("D", nfi);

			} else if (obj.GetType().Equals(typeof(Decimal))) {
				// Whole values are written as integers, so 3.00m becomes 3; 12.500m formats as
				// 12.500 and the loop trims it to 12.5, stopping at the nonzero fractional digit.
				if((Decimal)obj == Decimal.Round((Decimal)obj))
					return ToXmlString((Int32)(Decimal)obj);

				//Remove trailing zero
				var dec = ((Decimal)obj).ToString(nfi);
				while (dec.EndsWith("0"))
					dec = dec.Substring(0, dec.Length - 1);
				return dec;

			} else if (obj.GetType().Equals(typeof(GpsFix))) {
				return obj.ToString().Replace("_", String.Empty);

			} else if (obj.GetType().Equals(typeof(uint))) {
				return ((uint)obj).ToString("D", nfi);

			}

			throw new NotImplementedException(
				String.Format(
					"This type {0} isn't supported yet.",
					obj.GetType().FullName
				)
	        );
		}
	}
}
