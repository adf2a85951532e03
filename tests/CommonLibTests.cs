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
                Assert.Equal(3.2808399, Units.Meters2ChosenLengthUnits(1), 6);
                Assert.Equal(1, Units.ChosenLengthUnits2Meters(3.2808399), 6);
                Assert.Equal("ac", Units.CurrentAreaUnitAbbreviation());
                Assert.Equal(2.47104, Units.SquareMeters2ChosenAreaUnits(10000), 5);
                Assert.Equal(264.172052, Units.CubicMeters2ChosenVolumeUnits(1), 5);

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

        [Fact]
        public void Settings_EnumNamesSentAsTextParseBackToTheSameValue()
        {
            // the gateway sends settings as ToString() and the modules Enum.Parse them (ServerTalker / ServerSettings)
            foreach (string name in new[] { "A4", "A4Portrait", "passport", "Letter", "LetterPortrait", "A11", "portrait" })
            {
                PageTypes pageType = (PageTypes)Enum.Parse(typeof(PageTypes), name);
                Assert.Equal(pageType, (PageTypes)Enum.Parse(typeof(PageTypes), pageType.ToString()));
            }
            Assert.Equal(PageTypes.A4, PageTypes.passport);
            Assert.Equal(PageTypes.Letter, PageTypes.A11);
            Assert.Equal(ZoneConsolidationCuttofMethods.FixedArea, ZoneConsolidationCuttofMethods.MinimumAcres);
            Assert.Equal(CoordinateType.LatLon, CoordinateType.Geographic);
            Assert.Equal(ClassificationMethods.SetBreaks, (ClassificationMethods)Enum.Parse(typeof(ClassificationMethods), ClassificationMethods.SetBreaks.ToString()));
        }

        [Theory]
        [InlineData(4807.038, "N", 48.1173)]
        [InlineData(4807.038, "S", -48.1173)]
        [InlineData(1131.0, "W", -11.516667)]
        [InlineData(30.5, "N", 0.508333)]
        [InlineData(5.25, "E", 0.0875)]
        [InlineData(4807.038, "X", 0)]
        public void DM2DD_TurnsNmeaDegreesMinutesIntoDecimalDegrees(double degreesMinutes, string direction, double expected)
        {
            Assert.Equal(expected, UnitConversions.DM2DD(degreesMinutes, direction), 5);
        }

        [Fact]
        public void Int32Point_EqualPointsAreOneEntryInAHashSet()
        {
            HashSet<Int32Point> visited = new HashSet<Int32Point> { new Int32Point(3, 4) };

            Assert.False(visited.Add(new Int32Point(3, 4)));
            Assert.Contains(new Int32Point(3, 4), visited);
            Assert.DoesNotContain(new Int32Point(4, 3), visited);
        }

        [Fact]
        public void ByteArray_ReadsLittleEndianNumbersAtOffsets()
        {
            List<byte> bytes = new List<byte> { 0xFF };
            bytes.AddRange(BitConverter.GetBytes((short)-2));
            bytes.AddRange(BitConverter.GetBytes((ushort)65000));
            bytes.AddRange(BitConverter.GetBytes(123456));
            bytes.AddRange(BitConverter.GetBytes(1.5f));
            bytes.AddRange(BitConverter.GetBytes(3.25));
            byte[] array = bytes.ToArray();

            Assert.Equal(-2, array.GetInt16(1, 2));
            Assert.Equal(65000, array.GetUInt16(3, 2));
            Assert.Equal(123456, array.GetInt32(5, 4));
            Assert.Equal(1.5f, array.GetSingle(9, 4));
            Assert.Equal(3.25, array.GetDouble(13));
        }

        [Fact]
        public void BitArray_CountsSetBitsAndRoundTripsThroughItsWords()
        {
            BitArray mask = new BitArray(70);
            mask[0] = mask[31] = mask[32] = mask[69] = true;

            Assert.Equal(4, mask.CountSetBits());
            Assert.Equal(1, mask.CountSetBitsUpToAndIncluding(30));
            Assert.Equal(2, mask.CountSetBitsUpToAndIncluding(31));
            Assert.Equal(3, mask.CountSetBitsUpToAndIncluding(32));
            Assert.Equal(4, mask.CountSetBitsUpToAndIncluding(69));

            byte[] words = mask.GetInternalByteArray();
            Assert.Equal(12, words.Length);
            Assert.Equal(0x80, words[3]);

            BitArray back = new BitArray(70);
            back.SetInternalArrayUsingBytes(words);
            Assert.Equal(mask.Cast<bool>(), back.Cast<bool>());
        }
        [Fact]
        public void ParseDBF_ReadsAShapefileAttributeTable()
        {
            string[] names = { "NAME", "YIELD", "COUNT" };
            char[] types = { 'C', 'N', 'N' };
            byte[] lengths = { 10, 8, 4 };
            byte[] decimals = { 0, 2, 0 };
            string[] records = { " Paddock 1    3.50  12", "*Deleted      1.00   1", " Paddock 2        " };

            List<byte> dbf = new List<byte> { 0x03, 126, 1, 1 };
            dbf.AddRange(BitConverter.GetBytes(records.Length));
            dbf.AddRange(BitConverter.GetBytes((short)(32 + (32 * names.Length) + 1)));
            dbf.AddRange(BitConverter.GetBytes((short)23));
            dbf.AddRange(new byte[20]);
            for (int i = 0; i < names.Length; i++)
            {
                byte[] descriptor = new byte[32];
                Encoding.ASCII.GetBytes(names[i]).CopyTo(descriptor, 0);
                descriptor[11] = (byte)types[i];
                descriptor[16] = lengths[i];
                descriptor[17] = decimals[i];
                dbf.AddRange(descriptor);
            }
            dbf.Add(0x0D);
            foreach (string record in records)
            {
                dbf.AddRange(Encoding.ASCII.GetBytes(record.PadRight(23)));
            }
            dbf.Add(0x1A);
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, dbf.ToArray());

            DataTable table = ParseDBF.ReadDBF(file);

            Assert.Equal(names, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(double), table.Columns["YIELD"].DataType);
            Assert.Equal(typeof(int), table.Columns["COUNT"].DataType);
            Assert.Equal(2, table.Rows.Count);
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
            table.Rows.Add("2", "", "3");

            DataTable typed = table.InferBestTypeColumns();

            Assert.Equal(typeof(int), typed.Columns["Id"].DataType);
            Assert.Equal(typeof(double), typed.Columns["Yield"].DataType);
            Assert.Equal(typeof(string), typed.Columns["Crop"].DataType);
            Assert.Equal(2.5, typed.Rows[0]["Yield"]);
            Assert.Equal(DBNull.Value, typed.Rows[1]["Yield"]);
            Assert.True(new List<string> { "1", "-2.5", "3e2" }.EntriesAreAllNumeric());
            Assert.False(new List<string> { "1", "two" }.EntriesAreAllNumeric());
        }
    }
}
