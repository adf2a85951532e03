/*
 * Turns one channel of a multi-channel raster file into a RasterStore and answers two lighter
 * questions about such files. GetRasterStoreFromMif loads the whole file, reads header and channel
 * records for sizes, offsets and the valid value range, decodes each pixel by the channel's data
 * type flag into a column-first grid, then sets the envelope, UTM zone, comments and color tables.
 * GetMifExtents reads only header and georeference records to compute the same envelope, and
 * GetLivePixelCountFromMif reads the pixel block to count in-range values. Only the loader catches
 * errors; the other two let exceptions propagate.
 */
using System;
using System.Linq;
using MapLib;
using CommonLib;
using System.Windows;
using RecordHolders.ZentaTra;
using System.Windows.Controls;
using System.IO;
using System.Threading.Tasks;

namespace ZentaTra
{
    public static class RasterStoreHelpers
    {
        #region Public Methods

        /// <summary>
        /// Returns the loaded store with result left empty, or null with result holding a message
        /// that names the file, the layer number and the exception text; callers must check for
        /// null.
        /// </summary>
        public static RasterStore GetRasterStoreFromMif(string filename, int channelIndex, out string result)
        {
            result = string.Empty;
            try
            {
                DDS_MIFObject mifObj = new DDS_MIFObject(filename);
                MainHeaderInfoRecord mainHeaderInfoRecord = mifObj.MainHeaderInfo;
                GeoreferenceRecord georefRecord = mifObj.GeoreferenceRecordInfo1;
                // A data record holds one line of one channel, so a full line of the file is
                // numberOfChannels records long.
                int bytesPerDataRecord = mainHeaderInfoRecord.BytesPerDataRecord;
                int dataStartLocation = mainHeaderInfoRecord.BytesInHeader;
                // Columns and rows are inclusive ranges, so initial element 1 and last element 100
                // give 100 columns.
                int numberOfColumns = mainHeaderInfoRecord.LastElementOfFile - mainHeaderInfoRecord.InitialElementOfFile + 1;
                int numberOfRows = mainHeaderInfoRecord.LastLineOfFile - mainHeaderInfoRecord.InitialLineOfFile + 1;
                int numberOfChannels = mainHeaderInfoRecord.NumberOfChannels;
                ChannelHeaderInfoRecord channelHeaderInfoRecord = mifObj.GetChannelHeaderInfo(channelIndex);
                int bytesPerPixel = channelHeaderInfoRecord.BytesPerPixel;
                double minZ = channelHeaderInfoRecord.MinimumZDataValueInChannel;
                double maxZ = channelHeaderInfoRecord.MaximumZDataValueInChannel;
                // The grid is indexed [x, y], column first, with row 0 being the first line stored
                // in the file.
                double[,] grid = new double[numberOfColumns, numberOfRows];
                string layerName = "RasterDataChannel" + channelIndex;
                FarmProductData farmProdData = mifObj.GetFarmProductData(channelIndex);
                // A non-empty layer name from the channel's product data replaces the default name
                // built from the channel index, such as RasterDataChannel2.
                if (farmProdData.LayerName.Length > 0)
                    layerName = farmProdData.LayerName;
                RasterStore rasterStore;
                // Each case picks the store's data type and decodes pixels; every numeric case
                // except DisplayOnlyInteger24bit keeps a value only when it lies within the
                // channel's inclusive minimum and maximum, otherwise it stores the store's null
                // value.
                switch ((DataTypes)channelHeaderInfoRecord.DataTypeFlag)
                {
                    case DataTypes.Bit:
                        {
                            rasterStore = new RasterStore(RasterDataTypes.Bit, layerName);
                            // The null value comes from the store itself, so it depends on the
                            // RasterStore type chosen in each case.
                            double nullV = rasterStore.NullValue;
                            double val;
                            for (int y = 0; y < numberOfRows; ++y)
                            {
                                for (int x = 0; x < numberOfColumns; ++x)
                                {
                                    // Pixel offset is data start plus the channel's slot within a
                                    // line plus whole lines plus the pixel position: with data
                                    // start 512, 200-byte records, 3 channels, channel 1, row 2,
                                    // column 5 and 2 bytes per pixel that is 512 + 200 + 1200 + 10
                                    // = 1922. Only the single byte at that offset is read.
                                    val = mifObj.FileByteArray[dataStartLocation + channelIndex * bytesPerDataRecord + y * numberOfChannels * bytesPerDataRecord + x * bytesPerPixel];
                                    grid[x, y] = (val >= minZ && val <= maxZ ? val : nullV);
                                }
                            }
                            break;
                        }
                    case DataTypes.UnsignedChar:
                        {
                            rasterStore = new RasterStore(RasterDataTypes.Byte, layerName);
                            double nullV = rasterStore.NullValue;
                            // Rows run in parallel; each iteration writes only its own row y of
                            // the grid and only reads the shared byte array, so iterations never
                            // touch the same cells.
                            Parallel.For(0, numberOfRows, delegate(int y)
                            {
                                int otherDataFileOffset = dataStartLocation + channelIndex * bytesPerDataRecord + y * numberOfChannels * bytesPerDataRecord;
                                double val;
                                for (int x = 0; x < numberOfColumns; ++x)
                                {
                                    val = mifObj.FileByteArray[otherDataFileOffset + x * bytesPerPixel];
                                    grid[x, y] = (val >= minZ && val <= maxZ ? val : nullV);
                                }
                            });
                            break;
                        }
                    case DataTypes.Char:    // 8-bit signed integer
                        {
                            rasterStore = new RasterStore(RasterDataTypes.SignedByte, layerName);
                            double nullV = rasterStore.NullValue;
                            Parallel.For(0, numberOfRows, delegate(int y)
                            {
                                int otherDataFileOffset = dataStartLocation + channelIndex * bytesPerDataRecord + y * numberOfChannels * bytesPerDataRecord;
                                double val;
                                for (int x = 0; x < numberOfColumns; ++x)
                                {
                                    val = mifObj.FileByteArray[otherDataFileOffset + x * bytesPerPixel];
                                    // Reinterprets the unsigned byte as two's complement, so 200
                                    // becomes -56 while 0 to 127 are unchanged.
                                    if (val >= 128)
                                        val -= 256;
                                    grid[x, y] = (val >= minZ && val <= maxZ ? val : nullV);
                                }
                            });
                            break;
                        }
                    case DataTypes.UnsignedShort:
                        {
                            rasterStore = new RasterStore(RasterDataTypes.UInt16, layerName);
                            double nullV = rasterStore.NullValue;
                            for (int y = 0; y < numberOfRows; ++y)
                                for (int x = 0; x < numberOfColumns; ++x)
                                {
                                    // The value from ByteHelpers.GetInt16 is cast to ushort before
                                    // widening, so a negative short reads back as its unsigned
                                    // value, for example -1 as 65535.
                                    double val = (ushort)ByteHelpers.GetInt16(mifObj.FileByteArray, dataStartLocation + channelIndex * bytesPerDataRecord + y * numberOfChannels * bytesPerDataRecord + x * bytesPerPixel, 2);
                                    grid[x, y] = (val >= minZ && val <= maxZ ? val : nullV);
                                }
                            break;
                        }
                    case DataTypes.Short:   // 16-bit signed integer
                        {
                            rasterStore = new RasterStore(RasterDataTypes.Int16, layerName);
                            double nullV = rasterStore.NullValue;
                            Parallel.For(0, numberOfRows, delegate(int y)
                            {
                                int otherDataFileOffset = dataStartLocation + channelIndex * bytesPerDataRecord + y * numberOfChannels * bytesPerDataRecord;
                                double val;
                                // The two-byte buffer is created inside the delegate so parallel
                                // rows never share it; BitConverter then decodes it in the
                                // machine's byte order.
                                byte[] bytArray = new byte[2];
                                for (int x = 0; x < numberOfColumns; ++x)
                                {
                                    Buffer.BlockCopy(mifObj.FileByteArray, otherDataFileOffset + x * bytesPerPixel, bytArray, 0, 2);
                                    val = BitConverter.ToInt16(bytArray, 0);
                                    grid[x, y] = (val >= minZ && val <= maxZ ? val : nullV);
                                }
                            });
                            break;
                        }
                    case DataTypes.UnsignedLong:
                        {
                            // This type throws, and the catch below turns that into a returned
                            // message with a null store.
                            throw new NotImplementedException();
                        }
                    case DataTypes.Long:    // 32-bit signed integer
                        {
                            rasterStore = new RasterStore(RasterDataTypes.Int32, layerName);
                            double nullV = rasterStore.NullValue;
                            double val;
                            for (int y = 0; y < numberOfRows; ++y)
                                for (int x = 0; x < numberOfColumns; ++x)
                                {
                                    val = ByteHelpers.GetInt32(mifObj.FileByteArray, dataStartLocation + channelIndex * bytesPerDataRecord + y * numberOfChannels * bytesPerDataRecord + x * bytesPerPixel, 4);
                                    grid[x, y] = (val >= minZ && val <= maxZ) ? val : nullV;
                                }
                            break;
                        }
                    case DataTypes.Float:
                        {
                            rasterStore = new RasterStore(RasterDataTypes.Single, layerName);
                            double nullV = rasterStore.NullValue;
                            Parallel.For(0, numberOfRows, delegate(int y)
                            {
                                // Each row's start offset is computed once per row, and only the
                                // column step is added inside the loop.
                                int otherDataFileOffset = dataStartLocation + channelIndex * bytesPerDataRecord + y * numberOfChannels * bytesPerDataRecord;
                                double val;
                                byte[] bytarray = new byte[4];
                                for (int x = 0; x < numberOfColumns; ++x)
                                {
                                    Buffer.BlockCopy(mifObj.FileByteArray, otherDataFileOffset + x * bytesPerPixel, bytarray, 0, 4);
                                    val = BitConverter.ToSingle(bytarray, 0);
                                    // A NaN decoded from the file fails both comparisons and is
                                    // stored as the null value.
                                    grid[x, y] = val >= minZ && val <= maxZ ? val : nullV;
                                }
                            });
                            break;
                        }
                    case DataTypes.Double:
                        {
                            rasterStore = new RasterStore(RasterDataTypes.Double, layerName);
                            double nullV = rasterStore.NullValue;
                            Parallel.For(0, numberOfRows, delegate(int y)
                            {
                                double val;
                                int otherDataFileOffset = dataStartLocation + channelIndex * bytesPerDataRecord + y * numberOfChannels * bytesPerDataRecord;
                                byte[] bytarray = new byte[8];
                                for (int x = 0; x < numberOfColumns; ++x)
                                {
                                    Buffer.BlockCopy(mifObj.FileByteArray, otherDataFileOffset + x * bytesPerPixel, bytarray, 0, 8);
                                    val = BitConverter.ToDouble(bytarray, 0);
                                    grid[x, y] = val >= minZ && val <= maxZ ? val : nullV;
                                }
                            });
                            break;
                        }
                    // 24-bit display data is read as a four-byte integer per pixel and stored
                    // without the range check or null substitution.
                    case DataTypes.DisplayOnlyInteger24bit:
                        {
                            rasterStore = new RasterStore(RasterDataTypes.Rgb24, layerName);
                            Parallel.For(0, numberOfRows, delegate(int y)
                            {
                                int otherDataFileOffset = dataStartLocation + channelIndex * bytesPerDataRecord + y * numberOfChannels * bytesPerDataRecord;
                                double val;
                                byte[] bytArray = new byte[4];
                                for (int x = 0; x < numberOfColumns; ++x)
                                {
                                    Buffer.BlockCopy(mifObj.FileByteArray, otherDataFileOffset + x * bytesPerPixel, bytArray, 0, 4);
                                    val = BitConverter.ToInt32(bytArray, 0);
                                    grid[x, y] = (double)val;
                                }
                            });
                            break;
                        }
                    default:
                        // An unknown flag throws, and the catch turns it into the returned
                        // message.
                        throw new Exception("Unrecognized DataTypeFlag: " + channelHeaderInfoRecord.DataTypeFlag);
                }
                //Find x and y of bottom-left corner
                double xll = mainHeaderInfoRecord.XAxisOffset + mainHeaderInfoRecord.InitialElementOfFile * mainHeaderInfoRecord.XAxisPixelSize - mainHeaderInfoRecord.XAxisPixelSize / 2d;
                double yll = mainHeaderInfoRecord.YAxisOffset - (mainHeaderInfoRecord.LastLineOfFile * mainHeaderInfoRecord.YAxisPixelSize + mainHeaderInfoRecord.YAxisPixelSize / 2d);
                // A Y origin of exactly zero counts as northern.
                rasterStore.UTMNS = georefRecord.YAxisOrigin >= 0 ? "N" : "S";
                rasterStore.UTMZone = georefRecord.Zone;
                // Width and height are pixel size times the column and row counts; a negative
                // pixel size would make Rect throw, which the catch reports.
                rasterStore.Envelope = new Rect(xll, yll, mainHeaderInfoRecord.XAxisPixelSize * numberOfColumns, mainHeaderInfoRecord.YAxisPixelSize * numberOfRows);
                rasterStore.SetGrid(grid);
                rasterStore.Comments = mifObj.GetChannelComments(channelIndex);

                ColorTableRecord redColorTableRecord = mifObj.GetColorTableRed(channelIndex);
                // Each of the three continuous tables is filled with exactly 256 entries from the
                // matching channel color table record.
                for (int i = 0; i < 256; ++i)
                    rasterStore.ContinuousColorTable.ColorTableRed[i] = redColorTableRecord.GetColorValue(i);
                ColorTableRecord greenColorTableRecord = mifObj.GetColorTableGreen(channelIndex);
                for (int i = 0; i < 256; ++i)
                    rasterStore.ContinuousColorTable.ColorTableGreen[i] = greenColorTableRecord.GetColorValue(i);
                ColorTableRecord blueColorTableRecord = mifObj.GetColorTableBlue(channelIndex);
                for (int i = 0; i < 256; ++i)
                    rasterStore.ContinuousColorTable.ColorTableBlue[i] = blueColorTableRecord.GetColorValue(i);

                // Discrete entries are built only when the channel header declares some; each
                // copies the entry's minimum, maximum and RGB intensities.
                if (channelHeaderInfoRecord.NumberOfThematicColorEntries > 0)
                {
                    ThematicColorTableEntries thematicColorTableEntries = mifObj.GetThematicColorTableEntries(channelIndex);
                    for (int i = 0; i < channelHeaderInfoRecord.NumberOfThematicColorEntries; ++i)
                        rasterStore.ColorTableList.Add(new DiscreteColorTableEntry(
                            thematicColorTableEntries.GetThematicColorTableEntry(i).MinimumValue,
                            thematicColorTableEntries.GetThematicColorTableEntry(i).MaximumValue, 
                            (int)thematicColorTableEntries.GetThematicColorTableEntry(i).RedIntensity,
                            (int)thematicColorTableEntries.GetThematicColorTableEntry(i).GreenIntensity,
                            (int)thematicColorTableEntries.GetThematicColorTableEntry(i).BlueIntensity, 255));
                    // If the built entries fail DiscreteColorTablesContainValues, the store's list
                    // is dropped to null and the in-memory channel header's count is set to zero,
                    // so a caller sees no thematic table.
                    if (ColorTablesLib.DiscreteColorTablesContainValues(rasterStore.ColorTableList) == false)
                    {
                        channelHeaderInfoRecord.NumberOfThematicColorEntries = 0;
                        rasterStore.ColorTableList = null;
                    }
                }
                return rasterStore;
            }
            catch (Exception ex)
            {
                // Every failure inside the try ends here, including NotImplementedException from
                // unsupported types and errors while reading the file; the partly built store is
                // discarded.
                result = "The following error occurred when you tried to read the file " + filename + " (layer #" + channelIndex.ToString() + ")" + Environment.NewLine + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Computes the same envelope as GetRasterStoreFromMif from the main header and
        /// georeference record 0 only, without reading pixel data; a change to either formula
        /// should be mirrored in the other.
        /// </summary>
        public static Rect GetMifExtents(string filename, out int utmZone, out string utmNS)
        {
            MainHeaderInfoRecord mainHeaderInfoRecord = SelectiveRead.ReadMainHeaderInfoRecord(filename);
            int numberOfColumns = mainHeaderInfoRecord.LastElementOfFile - mainHeaderInfoRecord.InitialElementOfFile + 1;
            int numberOfRows = mainHeaderInfoRecord.LastLineOfFile - mainHeaderInfoRecord.InitialLineOfFile + 1;

            double xll = mainHeaderInfoRecord.XAxisOffset + mainHeaderInfoRecord.InitialElementOfFile * mainHeaderInfoRecord.XAxisPixelSize - mainHeaderInfoRecord.XAxisPixelSize / 2d;
            double yll = mainHeaderInfoRecord.YAxisOffset - (mainHeaderInfoRecord.LastLineOfFile * mainHeaderInfoRecord.YAxisPixelSize + mainHeaderInfoRecord.YAxisPixelSize / 2d);

            GeoreferenceRecord georefRecord = SelectiveRead.ReadGeoreferenceRecord(filename, 0);
            // Zone and hemisphere come from the first georeference record, with zero counting as
            // N.
            utmNS = georefRecord.YAxisOrigin >= 0 ? "N" : "S";
            utmZone = georefRecord.Zone;

            return new Rect(xll, yll, mainHeaderInfoRecord.XAxisPixelSize * numberOfColumns, mainHeaderInfoRecord.YAxisPixelSize * numberOfRows);
        }

        /// <summary>
        /// Counts the pixels of one channel whose decoded value lies within the channel's inclusive
        /// minimum and maximum, using the same line and channel layout as the loader.
        /// </summary>
        public static uint GetLivePixelCountFromMif(string filename, int channelIndex)
        {
            uint count = 0;
            MainHeaderInfoRecord mainHeaderInfoRecord = SelectiveRead.ReadMainHeaderInfoRecord(filename);
            int bytesPerDataRecord = mainHeaderInfoRecord.BytesPerDataRecord;
            int dataStartLocation = mainHeaderInfoRecord.BytesInHeader;
            int numberOfChannels = mainHeaderInfoRecord.NumberOfChannels;
            int numberOfColumns = mainHeaderInfoRecord.LastElementOfFile - mainHeaderInfoRecord.InitialElementOfFile + 1;
            int numberOfRows = mainHeaderInfoRecord.LastLineOfFile - mainHeaderInfoRecord.InitialLineOfFile + 1;
            //
            ChannelHeaderInfoRecord channelHeaderInfoRecord = SelectiveRead.ReadChannelHeaderInfoRecord(filename, channelIndex);
            int bytesPerPixel = channelHeaderInfoRecord.BytesPerPixel;
            double minZ = channelHeaderInfoRecord.MinimumZDataValueInChannel;
            double maxZ = channelHeaderInfoRecord.MaximumZDataValueInChannel;
            double val;
            //
            byte[] bytes;
            using (FileStream fileStream = File.OpenRead(filename))
            {
                // Reads only the pixel block, every channel of every line, starting at the data
                // offset, so the offsets in the loop below omit dataStartLocation; the stream is
                // closed before counting starts.
                bytes = SelectiveRead.ReadBytes(fileStream, dataStartLocation, numberOfChannels * bytesPerDataRecord * numberOfRows);
            }
            //
            for (int y = 0; y < numberOfRows; ++y)
            {
                for (int x = 0; x < numberOfColumns; ++x)
                {
                    // Every pixel is decoded with ByteHelpers.GetDouble using the channel's bytes
                    // per pixel, whatever the channel's data type flag is.
                    val = ByteHelpers.GetDouble(bytes, channelIndex * bytesPerDataRecord + y * numberOfChannels * bytesPerDataRecord + x * bytesPerPixel, bytesPerPixel);
                    if (val >= minZ && val <= maxZ)
                        ++count;
                }
            }
            
            // The count is unsigned, and a grid with zero rows or columns returns 0.
            return count;
        }
        #endregion Public Methods
    }
}
