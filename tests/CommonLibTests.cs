/*
 * Exercises CommonLib's unit and coordinate conversions, the text round-trip of XYZ points, a
 * dBASE table reader and DataTable column type inference. Units reads the chosen length, area and
 * volume types from the GlobalProperties singleton. The units test saves those three settings,
 * changes them and restores them in a finally block. The class joins the gateway tests' collection
 * so no test runs beside it using that singleton. Two tests switch the thread culture to de-DE to
 * show that written and parsed numbers keep a decimal point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using CommonLib.HelperCode;
using CommonLib.HelperCode.Extensions;
using Xunit;

namespace Tests
{
    // NaturalComparerAscending/Descending call shlwapi.dll (Windows only), so natural sort order is not tested here.
    // shares GlobalProperties.Instance with the gateway tests, so runs in their collection
    [Collection("Test collection for Tests.ClientServerTests")]
    public class CommonLibTests
    {
        [Fact]
        public void Units_ConvertToAndFromTheChosenUnits()
        {
            GlobalProperties settings = GlobalProperties.Instance;
            LengthTypes length = settings.LengthType;
            AreaTypes area = settings.AreaType;
            VolumeTypes volume = settings.VolumeType;
            try
            {
                settings.LengthType = LengthTypes.Feet;
                settings.AreaType = AreaTypes.Acres;
                settings.VolumeType = VolumeTypes.USGallons;

                Assert.Equal("ft", Units.CurrentLengthUnitAbbreviation());
                // One metre is 3.2808399 feet, and the reverse call must undo that. 10000 m² is
                // about 2.47104 acres, and one cubic metre is about 264.172 US gallons.
                Assert.Equal(3.2808399, Units.Meters2ChosenLengthUnits(1), 6);
                Assert.Equal(1, Units.ChosenLengthUnits2Meters(3.2808399), 6);
                Assert.Equal("ac", Units.CurrentAreaUnitAbbreviation());
                Assert.Equal(2.47104, Units.SquareMeters2ChosenAreaUnits(10000), 5);
                Assert.Equal(264.172052, Units.CubicMeters2ChosenVolumeUnits(1), 5);

                // Changing only the setting changes the next conversion, with no other call in
                // between.
                settings.LengthType = LengthTypes.Millimeters;
                Assert.Equal(1000, Units.Meters2ChosenLengthUnits(1), 6);
            }
            finally
            {
                settings.LengthType = length;
                settings.AreaType = area;
                settings.VolumeType = volume;
            }
        }

        [Theory]
        [InlineData(4807.038, "S", -48.1173)]
        [InlineData(1131.0, "W", -11.516667)]
        [InlineData(30.5, "N", 0.508333)]
        [InlineData(4807.038, "X", 0)]
        public void DM2DD_TurnsNmeaDegreesMinutesIntoDecimalDegrees(double degreesMinutes, string direction, double expected)
        {
            // NMEA degrees-minutes are DDDMM.mmm. 4807.038 gives 48 + 7.038/60 = 48.1173, negated
            // for S, and 1131.0 gives 11 + 31/60 = 11.516667, negated for W. 30.5 has no whole
            // degrees, so it is 30.5/60 = 0.508333. An unrecognised direction such as X gives 0.
            Assert.Equal(expected, UnitConversions.DM2DD(degreesMinutes, direction), 5);
        }
        /// <summary>
        /// One point is in zone 32 north and one in zone 56 south, so both hemispheres are covered.
        /// UTM values must be within one metre, and the converted-back latitude and longitude must
        /// match to 5 decimals.
        /// </summary>
        [Theory]
        [InlineData(48.1173, 11.516667, "32N", 687299.6, 5332401.2)]
        [InlineData(-33.8688, 151.2093, "56S", 334368.6, 6250948.3)]
        public void CoordinateConversion_LatLonToUtmAndBack(double lat, double lon, string zone, double easting, double northing)
        {
            CoordinateConversion conversion = new CoordinateConversion();
            double utmNorthing = 0, utmEasting = 0, latBack = 0, lonBack = 0;
            string utmZone = string.Empty;

            // Both conversion methods return through ref parameters, which is why every output is
            // declared and initialised first.
            conversion.iLatLon2UTM(lat, lon, ref utmNorthing, ref utmEasting, ref utmZone);
            conversion.iUTM2LatLon(utmNorthing, utmEasting, utmZone, ref latBack, ref lonBack);

            Assert.Equal(zone, utmZone);
            Assert.Equal(easting, utmEasting, 1.0);
            Assert.Equal(northing, utmNorthing, 1.0);
            Assert.Equal(lat, latBack, 5);
            Assert.Equal(lon, lonBack, 5);
        }

        [Fact]
        public void XYZPoints_RoundTripUnderCommaDecimalCulture()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // Fractional values and a Tag check that the string form keeps all four fields.
                // Under de-DE, formatting with the current culture would write commas.
                List<XYZPoint<double>> points = new List<XYZPoint<double>> { new XYZPoint<double>(687299.5, 5332401.25, 12.75) { Tag = "gate" }, new XYZPoint<double>(1.5, 2.5, 3.5) };

                List<XYZPoint<double>> back = XYZPointHelpers.StringToXYZPoints(XYZPointHelpers.XYZPointsToString(points));

                Assert.Equal(2, back.Count);
                Assert.Equal(687299.5, back[0].X);
                Assert.Equal(5332401.25, back[0].Y);
                Assert.Equal(12.75, back[0].Z);
                Assert.Equal("gate", back[0].Tag);
                Assert.Equal(3.5, back[1].Z);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ParseDBF_ReadsAShapefileAttributeTable()
        {
            // A minimal dBASE file is built by hand: a 32-byte header, one 32-byte descriptor per
            // field, a 0x0D terminator, fixed-width records, then 0x1A to end the file.
            string[] names = { "NAME", "YIELD", "COUNT" };
            char[] types = { 'C', 'N', 'N' };
            byte[] lengths = { 10, 8, 4 };
            byte[] decimals = { 0, 2, 0 };
            // Each record starts with a deletion flag, a space for live and '*' for deleted. The
            // third record has only blanks where YIELD and COUNT would be.
            string[] records = { " Paddock 1    3.50  12", "*Deleted      1.00   1", " Paddock 2        " };

            // Version byte 0x03, followed by three last-update date bytes, then the record count
            // as a 4-byte integer.
            List<byte> dbf = new List<byte> { 0x03, 126, 1, 1 };
            dbf.AddRange(BitConverter.GetBytes(records.Length));
            // Header length is 32 + 32 per field + 1 for the terminator: 32 + 96 + 1 = 129.
            dbf.AddRange(BitConverter.GetBytes((short)(32 + (32 * names.Length) + 1)));
            // Record length 23 is the 1-byte deletion flag plus field widths 10 + 8 + 4.
            dbf.AddRange(BitConverter.GetBytes((short)23));
            dbf.AddRange(new byte[20]);
            for (int i = 0; i < names.Length; i++)
            {
                byte[] descriptor = new byte[32];
                Encoding.ASCII.GetBytes(names[i]).CopyTo(descriptor, 0);
                // In each descriptor the zero-padded name starts at byte 0, byte 11 holds the
                // type, byte 16 the width and byte 17 the decimal count.
                descriptor[11] = (byte)types[i];
                descriptor[16] = lengths[i];
                descriptor[17] = decimals[i];
                dbf.AddRange(descriptor);
            }
            dbf.Add(0x0D);
            foreach (string record in records)
            {
                // Shorter records are padded with spaces so every record is exactly 23 bytes,
                // matching the header.
                dbf.AddRange(Encoding.ASCII.GetBytes(record.PadRight(23)));
            }
            dbf.Add(0x1A);
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, dbf.ToArray());

            DataTable table = ParseDBF.ReadDBF(file);

            Assert.Equal(names, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // The N field with 2 decimals becomes double, and the one with 0 decimals becomes int.
            Assert.Equal(typeof(double), table.Columns["YIELD"].DataType);
            Assert.Equal(typeof(int), table.Columns["COUNT"].DataType);
            // The '*' record is left out, so the third record becomes row 1, and its blank YIELD
            // reads as DBNull.
            Assert.Equal(2, table.Rows.Count);
            // The 10-character NAME field comes back without its trailing spaces.
            Assert.Equal("Paddock 1", table.Rows[0]["NAME"]);
            Assert.Equal(3.5, table.Rows[0]["YIELD"]);
            Assert.Equal(12, table.Rows[0]["COUNT"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["YIELD"]);
            File.Delete(file);
        }

        [Fact]
        public void InferBestTypeColumns_GivesEachColumnTheNarrowestTypeItsValuesFit()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Id");
            table.Columns.Add("Yield");
            table.Columns.Add("Crop");
            table.Rows.Add("1", "2.5", "Wheat");
            // The empty Yield value does not stop that column becoming double; it becomes DBNull
            // instead. Crop holds 'Wheat', so it stays string even though its '3' is numeric.
            table.Rows.Add("2", "", "3");

            DataTable typed = table.InferBestTypeColumns();

            Assert.Equal(typeof(int), typed.Columns["Id"].DataType);
            Assert.Equal(typeof(double), typed.Columns["Yield"].DataType);
            Assert.Equal(typeof(string), typed.Columns["Crop"].DataType);
            Assert.Equal(2.5, typed.Rows[0]["Yield"]);
            Assert.Equal(DBNull.Value, typed.Rows[1]["Yield"]);
            // Signed decimals and exponent form count as numeric, but one word makes the whole
            // list non-numeric.
            Assert.True(new List<string> { "1", "-2.5", "3e2" }.EntriesAreAllNumeric());
            Assert.False(new List<string> { "1", "two" }.EntriesAreAllNumeric());
        }
    }
}
