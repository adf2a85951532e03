using CsvLib;
using Xunit;

namespace Tests
{
    public class MapperTests
    {
        // The point grid's CSV import (031 LoadPointsFromCSV) reads each x and y through CsvHelpers.GetXorY.
        [Fact]
        public void CsvCoordinatesAreReadInEachDegreesFormatWithTheirHemisphere()
        {
            Assert.Equal(654321.5, CsvHelpers.GetXorY(" 654321.5 ", ImportCoordinateType.UTM, ImportDegreesFormat.DD, ImportHemisphereIndicator.Sign, ""), 9);
            Assert.Equal(-100.25, CsvHelpers.GetXorY("-100.25", ImportCoordinateType.WGS84, ImportDegreesFormat.DD, ImportHemisphereIndicator.Sign, ""), 9);
            Assert.Equal(-(12 + 30 / 60.0 + 36 / 3600.0), CsvHelpers.GetXorY("12°30'36\"S", ImportCoordinateType.WGS84, ImportDegreesFormat.DMS, ImportHemisphereIndicator.AppendedENWS, ""), 9);
            Assert.Equal(12.5, CsvHelpers.GetXorY("N1230.0", ImportCoordinateType.WGS84, ImportDegreesFormat.DM, ImportHemisphereIndicator.PrependedENWS, ""), 9);
            Assert.Equal(-12.5, CsvHelpers.GetXorY("12 30", ImportCoordinateType.WGS84, ImportDegreesFormat.DM, ImportHemisphereIndicator.FromColumn, "w"), 9);
        }
    }
}
