/*
 * Holds the settings for reading a delimited coordinate file: the file name, the column indices
 * for X, Y and up to four Z values, the coordinate and degree format, the hemisphere and UTM zone
 * sources, the field delimiter, whether there is a header row and how many lines to skip. Both
 * constructors set every property. The shorter one sets Z2Index, Z3Index and Z4Index to -1, and
 * both start ZValuesToExclude as an empty list. None of the values are checked here.
 */
using System.Collections.Generic;

namespace CsvLib
{
    public class FileOpenDefinitions
    {
        /// <summary>
        /// Single-Z form: only ZIndex comes from the caller, and the extra Z columns are marked
        /// unused.
        /// </summary>
        public FileOpenDefinitions(string filename, int xIndex, int yIndex, int zIndex,
            ImportCoordinateType coordinateType, ImportDegreesFormat degreesFormat, ImportHemisphereIndicator hemisphereIndicator,
            int latitudeHemisphereIndex, int longitudeHemisphereIndex, ImportUtmZoneChoice utmZoneChoice, int manualUtmZone, string manualUtmHemisphere, int utmZoneIndex,
            char fieldDelimiter, bool hasHeaders, int numberOfLinesToIgnore)
        {
            Filename = filename;
            XIndex = xIndex;
            YIndex = yIndex;
            ZIndex = zIndex;
            // -1 marks these columns as unused, following the note on ZIndex. ZIndexes still
            // returns them, so ZIndex 2 gives [2, -1, -1, -1].
            Z2Index = -1;
            Z3Index = -1;
            Z4Index = -1;
            CoordinateType = coordinateType;
            DegreesFormat = degreesFormat;
            HemisphereIndicator = hemisphereIndicator;
            LatitudeHemisphereIndex = latitudeHemisphereIndex;
            LongitudeHemisphereIndex = longitudeHemisphereIndex;
            UtmZoneChoice = utmZoneChoice;
            ManualUtmZone = manualUtmZone;
            ManualUtmHemisphere = manualUtmHemisphere;
            UtmZoneIndex = utmZoneIndex;
            FieldDelimiter = fieldDelimiter;
            HasHeaderRow = hasHeaders;
            NumberOfLinesToIgnore = numberOfLinesToIgnore;
            // Starts empty so callers can add to it without a null check, and each instance gets
            // its own list.
            ZValuesToExclude = new List<string>();
        }

        /// <summary>
        /// Four-Z form. No index is checked for range, for -1 or for duplicates against X and Y.
        /// </summary>
        public FileOpenDefinitions(string filename, int xIndex, int yIndex, int zIndex, int z2Index, int z3Index, int z4Index,
            ImportCoordinateType coordinateType, ImportDegreesFormat degreesFormat, ImportHemisphereIndicator hemisphereIndicator,
            int latitudeHemisphereIndex, int longitudeHemisphereIndex, ImportUtmZoneChoice utmZoneChoice, int manualUtmZone, string manualUtmHemisphere, int utmZoneIndex,
            char fieldDelimiter, bool hasHeaders, int numberOfLinesToIgnore)
        {
            Filename = filename;
            XIndex = xIndex;
            YIndex = yIndex;
            ZIndex = zIndex;
            Z2Index = z2Index;
            Z3Index = z3Index;
            Z4Index = z4Index;
            CoordinateType = coordinateType;
            DegreesFormat = degreesFormat;
            HemisphereIndicator = hemisphereIndicator;
            LatitudeHemisphereIndex = latitudeHemisphereIndex;
            LongitudeHemisphereIndex = longitudeHemisphereIndex;
            UtmZoneChoice = utmZoneChoice;
            ManualUtmZone = manualUtmZone;
            ManualUtmHemisphere = manualUtmHemisphere;
            UtmZoneIndex = utmZoneIndex;
            FieldDelimiter = fieldDelimiter;
            HasHeaderRow = hasHeaders;
            NumberOfLinesToIgnore = numberOfLinesToIgnore;
            ZValuesToExclude = new List<string>();
        }

        public string Filename { get; set; }
        public int XIndex { get; set; }
        public int YIndex { get; set; }
        // The indices will be -1 if not used.
        public int ZIndex { get; set; }
        public int Z2Index { get; set; }
        public int Z3Index { get; set; }
        public int Z4Index { get; set; }
        /// <summary>
        /// Built anew on every get, so changing the returned list never changes the Z index
        /// properties. The order is always ZIndex, Z2Index, Z3Index, Z4Index, and -1 entries are
        /// kept, so callers must skip them themselves.
        /// </summary>
        public List<int> ZIndexes { get { return new List<int> { ZIndex, Z2Index, Z3Index, Z4Index }; } }
        /// <summary>
        /// The setter can replace the list built by the constructors, so a caller can still set it
        /// to null.
        /// </summary>
        public List<string> ZValuesToExclude { get; set; }
        public ImportCoordinateType CoordinateType { get; set; }
        public ImportDegreesFormat DegreesFormat { get; set; }
        public ImportHemisphereIndicator HemisphereIndicator { get; set; }
        public int LatitudeHemisphereIndex { get; set; }
        public int LongitudeHemisphereIndex { get; set; }
        public ImportUtmZoneChoice UtmZoneChoice { get; set; }
        /// <summary>
        /// Zone and hemisphere are stored exactly as given, with no range or format check.
        /// </summary>
        public int ManualUtmZone { get; set; }
        public string ManualUtmHemisphere { get; set; }
        public int UtmZoneIndex { get; set; }  // index of column holding the UTM Zone.
        public char FieldDelimiter { get; set; }
        public bool HasHeaderRow { get; set; }
        /// <summary>
        /// Stored as given, and a negative value is not rejected here.
        /// </summary>
        public int NumberOfLinesToIgnore { get; set; }
    }
}
