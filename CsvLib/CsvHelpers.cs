using System;

namespace CsvLib
{
    public class CsvHelpers
    {
        /// <summary>
        /// Reads an x or y value of a csv line. UTM values are read as they stand; latitude and longitude are read in the
        /// given degrees format (DD "12.5", DM "12 30" or "1230.0", DMS "12 30 0") and made negative for S or W, taken from
        /// the sign, a letter before or after the value, or the hemisphere column.
        /// </summary>
        public static double GetXorY(string value, ImportCoordinateType coordinateType, ImportDegreesFormat degreesFormat, ImportHemisphereIndicator hemisphereIndicator, string hemisphere)
        {
            string text = value.Trim();
            if (coordinateType == ImportCoordinateType.UTM)
            {
                // UTM values carry no hemisphere, so neither the indicator nor the hemisphere
                // column is applied.
                return Convert.ToDouble(text);
            }

            switch (hemisphereIndicator)
            {
                case ImportHemisphereIndicator.Sign:
                    // The sign replaces the hemisphere column. A leading "-" counts as "S", which
                    // also makes an x value negative at the end.
                    hemisphere = text.StartsWith("-") ? "S" : "N";
                    text = text.TrimStart('-', '+');
                    break;
                case ImportHemisphereIndicator.PrependedENWS:
                    // The letter is removed before splitting, so an empty value throws here.
                    hemisphere = text.Substring(0, 1);
                    text = text.Substring(1);
                    break;
                case ImportHemisphereIndicator.AppendedENWS:
                    hemisphere = text.Substring(text.Length - 1);
                    text = text.Substring(0, text.Length - 1);
                    break;
            }

            string[] parts = text.Split(new char[] { ' ', '\'', '"', '°', ':' }, StringSplitOptions.RemoveEmptyEntries);
            double degrees = Convert.ToDouble(parts[0]);
            // A single DM number is read as ddmm.mm. For example, 1230.0 gives 12 + 30/60 = 12.5.
            if (degreesFormat == ImportDegreesFormat.DM && parts.Length == 1)
            {
                // ddmm.mmmm as GPS receivers write it
                degrees = Math.Floor(degrees / 100) + (degrees % 100) / 60;
            }
            // A single DM number was already converted above, so minutes are added only when a
            // second part exists.
            if (degreesFormat != ImportDegreesFormat.DD && parts.Length > 1)
            {
                degrees += Convert.ToDouble(parts[1]) / 60;
            }
            if (degreesFormat == ImportDegreesFormat.DMS && parts.Length > 2)
            {
                degrees += Convert.ToDouble(parts[2]) / 3600;
            }

            // A null or unknown hemisphere leaves the value positive. The comparison ignores case
            // and surrounding spaces.
            string direction = (hemisphere ?? string.Empty).Trim().ToUpper();
            return (direction == "S" || direction == "W") ? -degrees : degrees;
        }
    }
}
