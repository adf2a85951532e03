/*
 * Round-trips small layers through two raster file formats and the layer operations built on them.
 * Tordara files are built whole in memory by NewTordara and read back through TordaraLayerList and
 * TordaraRead. DDS_MIF files start as NewMif's zero-filled layout, are then written in place by
 * SelectiveWrite and read by SelectiveRead, or changed by ChannelDelete and DualReadWrite. Each
 * test makes its own files under new temp paths, and ByteHelpers' fixed-length string fields are
 * checked at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MapLib;
using RecordHolders.ZentaTra;
using TordaraDdsMifConversions;
using VelroRa.HelperCode;
using VelroRa.HelperCode.FileComponents;
using Xunit;
using ZentaTra;

namespace Tests
{
    // RasterStore and TordaraDocumentInfo carry System.Windows.Rect/Point: the tests go through the byte-level paths
    // of the Tordara (VelroRa) and DDS_MIF (ZentaTra) formats and 028's dispatch on them.
    public class RasterTests
    {
        private const double Null = -9999;
        /// <summary>
        /// Written as the document info section and expected back verbatim; its buffer is
        /// DocumentInfo.Length bytes, one per character.
        /// </summary>
        private const string DocumentInfo = "<TordaraDocumentInfo><Grower>Smith</Grower></TordaraDocumentInfo>";

        private static string TempFile(string extension)
        {
            // A new GUID name per file keeps tests and runs from sharing a file.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        }

        // Grids are [column, row].
        private static double[,] Grid(params double[][] rows)
        {
            double[,] grid = new double[rows[0].Length, rows.Length];
            for (int row = 0; row < rows.Length; row++)
            {
                for (int column = 0; column < rows[0].Length; column++)
                {
                    grid[column, row] = rows[row][column];
                }
            }
            return grid;
        }

        // One layer "Yield" (3 cells, 2 with values) of grower Smith, as the Tordara writers lay a file out.
        private static string NewTordara(TordaraCompressionMethods compression)
        {
            TordaraLayerPreview layer = new TordaraLayerPreview("Yield", "2024", new List<string> { "Yield" }, DataDerivativeTypes.Surfaced, IndexTypes.None, new List<string>());
            // The grower, farm and field strings given here come back as the layer's names in the
            // round-trip test.
            TordaraDocumentPreview preview = new TordaraDocumentPreview("BRIROREN Image", 1, "Smith", "Home", "North 40", new List<TordaraLayerPreview> { layer }, compression);
            byte[] info = TordaraByteHelpers.SetString(new byte[DocumentInfo.Length], 0, DocumentInfo.Length, DocumentInfo);
            // Three cells and two values: the mask marks cells 0 and 2, and the value array holds
            // only those, 1.5 then 2.5.
            byte[] data = new TordaraLayerData(new BitArray(new[] { true, false, true }), new double[] { 1.5, 2.5 }).GetAllBytes(TordaraDataTypes.Double);

            string file = TempFile(".tordara");
            // The round-trip test passes this same compression method to
            // ReadTordaraDocumentInfoSectionAsString.
            File.WriteAllBytes(file, TordaraWrite.CreateTordaraByteArray(preview.DataArray, info, data, compression));
            return file;
        }

        // An empty DDS_MIF of double channels, its header records written in place.
        private static string NewMif(int channels, int columns, int rows)
        {
            string file = TempFile(".DDS_MIF");
            // A header block of 3072 bytes, then 10240 bytes per channel header, then each
            // channel's rows of 8-byte doubles: NewMif(2, 3, 2) makes 3072 + 20480 + 96 = 23648
            // bytes of zeros.
            File.WriteAllBytes(file, new byte[3072 + channels * 10240 + channels * rows * columns * 8]);
            // Last element and last line are zero-based, so 3 columns store 2; a data record is
            // one row of doubles, columns * 8 bytes.
            SelectiveWrite.WriteMainHeaderInfoRecord(file, new MainHeaderInfoRecord
            {
                NumberOfChannels = channels,
                LastElementOfFile = columns - 1,
                LastLineOfFile = rows - 1,
                BytesInHeader = 3072 + channels * 10240,
                BytesPerDataRecord = columns * 8,
                BytesPerChannelHeader = 10240
            });
            for (int i = 0; i < channels; i++)
            {
                // Each channel starts as 8-byte doubles; some tests rewrite a header afterwards to
                // try other pixel types inside the same 8-byte-wide records.
                SelectiveWrite.WriteChannelHeaderInfoRecord(file, new ChannelHeaderInfoRecord { BytesPerPixel = 8, DataTypeFlag = (short)DataTypes.Double }, i);
            }
            return file;
        }

        [Theory]
        [InlineData(TordaraCompressionMethods.None)]
        [InlineData(TordaraCompressionMethods.GZipStream)]
        [InlineData(TordaraCompressionMethods.Deflate)]
        [InlineData(TordaraCompressionMethods.Zip)]
        public void Tordara_WrittenWithALayer_ReadsBackItsLayerAndDocumentInfo(TordaraCompressionMethods compression)
        {
            string file = NewTordara(compression);

            ILayerPreviewInfo layer = Assert.Single(TordaraLayerList.GetAllLayers(file));
            Assert.Equal(("Smith", "Home", "North 40", "Yield", "2024", 0), (layer.GrowerName, layer.FarmName, layer.FieldName, layer.LayerName, layer.SeasonName, layer.LayerIndex));
            Assert.Equal(compression, ((TordaraLayerPreviewInfo)layer).CompressionMethod);
            // Reading succeeds for every compression method and leaves an empty error string.
            Assert.Equal(DocumentInfo, TordaraRead.ReadTordaraDocumentInfoSectionAsString(file, out string error, compression));
            Assert.Equal("", error);
        }

        [Fact]
        public void Tordara_WithAChangedByte_FailsItsMd5Check()
        {
            string file = NewTordara(TordaraCompressionMethods.GZipStream);
            byte[] bytes = File.ReadAllBytes(file);
            // XOR with 0xFF flips every bit, so the byte is sure to differ from what the stored
            // hash covered.
            bytes[0x24] ^= 0xFF;
            File.WriteAllBytes(file, bytes);

            // On a hash mismatch the reader is expected to return an empty string and name the
            // failure in error.
            Assert.Equal("", TordaraRead.ReadTordaraDocumentInfoSectionAsString(file, out string error, TordaraCompressionMethods.GZipStream));
            Assert.Equal("Incorrect MD5Hash", error);
        }

        [Fact]
        public void TordaraLayerData_HoldsTheBitmaskWordsThenOnlyTheValuesOfSetCells()
        {
            TordaraLayerData layerData = new TordaraLayerData(new BitArray(new[] { false, true, true, false, true, false }), new double[] { -5, 7, 100 });

            // bits 1, 2 and 4 set = 0x16 in a 4-byte word; -5 as a signed byte
            Assert.Equal(new byte[] { 0x16, 0, 0, 0, 0xFB, 7, 100 }, layerData.GetAllBytes(TordaraDataTypes.Sbyte));
            // Set bits 1, 2 and 4 take the values in order, read row by row over 3 columns: -5 at
            // (1, 0), 7 at (2, 0) and 100 at (1, 1); every other cell gets Null.
            Assert.Equal(Grid(new[] { Null, -5, 7 }, new[] { Null, 100, Null }), layerData.GetDataAsGrid(3, 2, Null));

            // read back from a file the bit mask holds the whole 32-bit word, longer than the 6 cells
            TordaraLayerData readBack = new TordaraLayerData(new BitArray(layerData.BitMaskBytes), layerData.Data);
            // The 26 extra mask bits are all clear, so they take no values and the grid comes out
            // the same.
            Assert.Equal(Grid(new[] { Null, -5, 7 }, new[] { Null, 100, Null }), readBack.GetDataAsGrid(3, 2, Null));
        }

        [Fact]
        public void TordaraLayerPreview_KeepsIndexNamesAndLayerTagsInTheirOwnPlaces()
        {
            // A null index-name list counts as no index names and leaves the tags as given.
            TordaraLayerPreview noIndexNames = new TordaraLayerPreview("Yield", "2024", new List<string> { "Yield" }, DataDerivativeTypes.Surfaced, IndexTypes.None, null);
            Assert.Equal(0, noIndexNames.IndexCount);
            Assert.Equal(new List<string> { "Yield" }, noIndexNames.LayerTags);

            // tags set on a preview read back from its bytes go after its index names
            TordaraLayerPreview indexed = new TordaraLayerPreview("Soil", "2024", new List<string> { "Old" }, DataDerivativeTypes.Surfaced, IndexTypes.Single, new List<string> { "Clay", "Sand" });
            TordaraLayerPreview readBack = new TordaraLayerPreview(indexed.DataArray);
            // The tags are replaced after reading back from bytes; the asserts require the index
            // names to stay Clay and Sand and the tags to become just Soil.
            readBack.LayerTags = new List<string> { "Soil" };
            Assert.Equal(new List<string> { "Clay", "Sand" }, readBack.IndexNames);
            Assert.Equal(new List<string> { "Soil" }, readBack.LayerTags);
        }

        [Fact]
        public void Mif_ChannelGridsAndFarmDataWrittenInPlace_ReadBack()
        {
            string file = NewMif(2, 3, 2);
            double[,] grid0 = Grid(new[] { 1.5, Null, 3 }, new double[] { 4, 5, 6 });
            double[,] grid1 = Grid(new double[] { 10, 20, 30 }, new[] { 40, Null, 60 });

            // The arguments after the grid are the no-data value and the channel's minimum and
            // maximum, here those of the non-null cells, 1.5 and 6.
            SelectiveWrite.WriteLayerGrid(file, 0, grid0, Null, 1.5, 6);
            SelectiveWrite.WriteLayerGrid(file, 1, grid1, Null, 10, 60);
            SelectiveWrite.WriteFarmProductData(file, 1, new FarmProductData { FieldName = "North 40", SeasonName = "2024", LayerName = "Yield" });

            // cells outside the channel's min..max (the null cells) read back as null
            Assert.Equal(grid0, SelectiveRead.ReadLayerGrid(file, 0, Null));
            Assert.Equal(grid1, SelectiveRead.ReadLayerGrid(file, 1, Null));
            FarmProductData farmData = SelectiveRead.ReadFarmProductData(file, 1);
            Assert.Equal(("North 40", "2024", "Yield"), (farmData.FieldName, farmData.SeasonName, farmData.LayerName));
            // The maximum 60 given to WriteLayerGrid for channel 1 ends up in that channel's
            // header.
            Assert.Equal(60, SelectiveRead.ReadChannelHeaderInfoRecord(file, 1).MaximumZDataValueInChannel);
        }

        [Fact]
        public void Mif_UnsignedShortAndSignedCharChannelsInPaddedRecords_ReadBackTheirValues()
        {
            // NewMif's records are 8 bytes a pixel wide; these channels use 2 and 1 of them
            string file = NewMif(2, 2, 2);
            SelectiveWrite.WriteChannelHeaderInfoRecord(file, new ChannelHeaderInfoRecord { BytesPerPixel = 2, DataTypeFlag = (short)DataTypes.UnsignedShort }, 0);
            SelectiveWrite.WriteChannelHeaderInfoRecord(file, new ChannelHeaderInfoRecord { BytesPerPixel = 1, DataTypeFlag = (short)DataTypes.Char }, 1);
            // 40000, 65535 and 32768 are above the signed 16-bit maximum of 32767, so they read
            // back only as unsigned shorts.
            double[,] counts = Grid(new double[] { 40000, 65535 }, new double[] { 7, 32768 });
            // -128 and 100 fit a signed byte, and -128 is its lowest value.
            double[,] offsets = Grid(new double[] { -5, 100 }, new double[] { -128, 0 });

            SelectiveWrite.WriteLayerGrid(file, 0, counts, Null, 7, 65535);
            SelectiveWrite.WriteLayerGrid(file, 1, offsets, Null, -128, 100);

            Assert.Equal(counts, SelectiveRead.ReadLayerGrid(file, 0, Null));
            Assert.Equal(offsets, SelectiveRead.ReadLayerGrid(file, 1, Null));
        }

        [Fact]
        public void ChannelDelete_BesideAChannelOfAnotherPixelSize_KeepsTheOtherChannelsData()
        {
            string file = NewMif(2, 3, 2);
            SelectiveWrite.WriteChannelHeaderInfoRecord(file, new ChannelHeaderInfoRecord { BytesPerPixel = 2, DataTypeFlag = (short)DataTypes.Short }, 1);
            double[,] grid = Grid(new double[] { 1, 2, 3 }, new double[] { 4, 5, 6 });
            SelectiveWrite.WriteLayerGrid(file, 0, Grid(new double[] { 9, 9, 9 }, new double[] { 9, 9, 9 }), Null, 9, 9);
            SelectiveWrite.WriteLayerGrid(file, 1, grid, Null, 1, 6);

            // After the delete, the former channel 1 with its 2-byte pixels is channel 0 and must
            // still read 1 to 6.
            ChannelDelete.Delete(file, 0);

            Assert.Equal(grid, SelectiveRead.ReadLayerGrid(file, 0, Null));
        }

        [Fact]
        public void DualReadWrite_CountsAndDeletesLayersByFileExtension()
        {
            string mif = NewMif(2, 2, 1);
            SelectiveWrite.WriteLayerGrid(mif, 1, Grid(new double[] { 7, 8 }), Null, 7, 8);
            SelectiveWrite.WriteFarmProductData(mif, 1, new FarmProductData { LayerName = "EC Deep" });
            // The MIF counts one layer per channel, and the Tordara file counts its one layer.
            Assert.Equal(2, DualReadWrite.GetLayerCount(mif));
            Assert.Equal(1, DualReadWrite.GetLayerCount(NewTordara(TordaraCompressionMethods.Deflate)));

            DualReadWrite.DeleteLayer(mif, 0);
            Assert.Equal(1, DualReadWrite.GetLayerCount(mif));
            // Layer 1 moved down to index 0 together with its grid and its farm data.
            Assert.Equal(Grid(new double[] { 7, 8 }), SelectiveRead.ReadLayerGrid(mif, 0, Null));
            Assert.Equal("EC Deep", SelectiveRead.ReadFarmProductData(mif, 0).LayerName);

            // the last layer goes with its file
            DualReadWrite.DeleteLayer(mif, 0);
            Assert.False(File.Exists(mif));

            string text = TempFile(".txt");
            File.WriteAllText(text, "");
            // Assert.Throws needs exactly Exception, not a subtype, for an extension that neither
            // format uses.
            Assert.Throws<Exception>(() => DualReadWrite.GetLayerCount(text));
        }

        [Fact]
        public void ByteHelpers_FixedLengthStringsAreCutToTheirFieldAndEndAtTheFirstNul()
        {
            byte[] record = ByteHelpers.SetString(new byte[8], 2, 4, "Farmland");
            // Only the 4-byte field from offset 2 is written, so Farmland is cut to Farm and the
            // bytes outside the field stay 0.
            Assert.Equal(new byte[] { 0, 0, (byte)'F', (byte)'a', (byte)'r', (byte)'m', 0, 0 }, record);
            // GetString can return Fa only if writing Fa cleared the rest of the field, so the old
            // rm no longer follows it.
            Assert.Equal("Fa", ByteHelpers.GetString(ByteHelpers.SetString(record, 2, 4, "Fa"), 2, 4));
        }
    }
}
