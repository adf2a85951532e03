using System;
using System.IO;
using RecordHolders.ZentaTra;

namespace ZentaTra
{
    /// <summary>
    /// Writes single records at the same offsets SelectiveRead uses. File.OpenWrite does not
    /// truncate, so only the bytes written change; a missing file is created.
    /// </summary>
    public static class SelectiveWrite
    {
        private static int _recordByteLength = 256;
        public static void WriteMainHeaderInfoRecord(string filename, MainHeaderInfoRecord record)
        {
            using(var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = 0;
                // The whole DataArray is written, so its length must equal the slot, 256 bytes
                // here, or the following record is overwritten.
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        public static void WriteMainHeaderComments(string filename, CommentsRecord record)
        {
            int startPoint = 1 * _recordByteLength;
            using(var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                // Four records, so DataArray must be 1024 bytes.
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        public static void WriteGeoreferenceRecord(string filename, GeoreferenceRecord record, int index) //zero based
        {
            int startPoint = (1 *_recordByteLength) + (4 * _recordByteLength) + (index*_recordByteLength);//5th record is one before 6th written out.
            using(var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        public static void WriteCalibrationRecord(string filename, CalibrationRecord record)
        {
            int startPoint = (1 * _recordByteLength) + (4 * _recordByteLength) + (2 * _recordByteLength);//7th record is one before 8th written out.
            using (var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        public static void WriteControlPointFileNameRecord(string filename, ControlPointFileNameRecord record)
        {
            int startPoint = (1 * _recordByteLength) + (4 * _recordByteLength) + (2 * _recordByteLength) + (1 * _recordByteLength);//8th record is one before 9th written out.
            using (var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        public static void WriteChannelHeaderInfoRecord(string filename, ChannelHeaderInfoRecord record, int index) //zero based index given an array of channels 0,1,2...n
        {
            // Channel 0 starts at byte 3072, and each later channel 10240 bytes further on.
            int startPoint = (1 * _recordByteLength) + (4 * _recordByteLength) + (2 * _recordByteLength) + (1 * _recordByteLength) + (1 * _recordByteLength) + (3 * _recordByteLength) + (40 * index * _recordByteLength); //9th record is 3 before 12th written out.
            using (var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        public static void WriteColorTableRecord(string filename, ColorTableRecord record, int index, ColorTableColors color) //zero based index given an array of channels 0,1,2...n
        {
            //9th record is 3 before 12th written out.
            //10 record (the first color table) is one after the 12th.
            int startPoint = (1*_recordByteLength) + (4 * _recordByteLength) + (2 * _recordByteLength) + (1 * _recordByteLength) + (1 * _recordByteLength) + (3 * _recordByteLength) + (40 * index * _recordByteLength) + 
                             (1 * _recordByteLength) + Convert.ToInt32(color) * 2 * _recordByteLength; 
            // DataArray must be 512 bytes, one colour's two records.
            using (var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        public static void WriteLabelFileNameRecord(string filename, LabelFileNameRecord record, int index) //zero based index given an array of channels 0,1,2...n
        {
            //see above for descriptions.
            //the new record is 6 + the original number
            int startPoint = (1 * _recordByteLength) + (4 * _recordByteLength) + (2 * _recordByteLength) + (1 * _recordByteLength) + (1 * _recordByteLength) + (3 * _recordByteLength) + (40 * index * _recordByteLength) +
                             (1 * _recordByteLength) + (6 * _recordByteLength) ; 
            using (var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        public static void WriteDatabaseFileNameRecord(string filename, DatabaseFileNameRecord record, int index) //zero based index given an array of channels 0,1,2...n
        {
            //see above for descriptions.
            //the new record is 7 + the original number
            int startPoint = (1 * _recordByteLength) + (4 * _recordByteLength) + (2 * _recordByteLength) + (1 * _recordByteLength) + (1 * _recordByteLength) + (3 * _recordByteLength) + (40 * index * _recordByteLength) +
                             (1 * _recordByteLength) + (6 * _recordByteLength) + (1 * _recordByteLength);
            using (var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                // DataArray must be 512 bytes, two records.
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        public static void WriteChannelHeaderCommentsRecord(string filename, CommentsRecord record, int index) //zero based index given an array of channels 0,1,2...n
        {
            //see above for descriptions.
            //the new record is 8 + the original number
            int startPoint = (1 * _recordByteLength) + (4 * _recordByteLength) + (2 * _recordByteLength) + (1 * _recordByteLength) + (1 * _recordByteLength) + (3 * _recordByteLength) + (40 * index * _recordByteLength) +
                             (1 * _recordByteLength) + (6 * _recordByteLength) + (1 * _recordByteLength) + (2 * _recordByteLength);
            using (var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                // DataArray must be 1024 bytes, four records.
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        public static void WriteThematicColorTableEntries(string filename, ThematicColorTableEntries record, int index) //zero based index given an array of channels 0,1,2...n
        {
            //see above for descriptions.
            //the new record is 12 + the original number
            int startPoint = (1 * _recordByteLength) + (4 * _recordByteLength) + (2 * _recordByteLength) + (1 * _recordByteLength) + (1 * _recordByteLength) + (3 * _recordByteLength) + (40 * index * _recordByteLength) +
                             (1 * _recordByteLength) + (6 * _recordByteLength) + (1 * _recordByteLength) + (2 * _recordByteLength) + (4 * _recordByteLength);
            using (var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                // DataArray must be 6144 bytes, 24 records.
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        /// <summary>
        /// 2 × 12 is the 24 thematic records, so the farm data lands at record 38 of the channel
        /// block, where ReadFarmProductData looks for it.
        /// </summary>
        public static void WriteFarmProductData(string filename, int index, FarmProductData record)  //zero based index given an array of channels 0,1,2...n
        {
            //see above for descriptions.
            //the new record is 38 + the original number
            int startPoint = (1 * _recordByteLength) + (4 * _recordByteLength) + (2 * _recordByteLength) + (1 * _recordByteLength) + (1 * _recordByteLength) + (3 * _recordByteLength) + (40 * index * _recordByteLength) +
                             (1 * _recordByteLength) + (6 * _recordByteLength) + (1 * _recordByteLength) + (2 * _recordByteLength) + (4 * _recordByteLength) + (2 * 12 * _recordByteLength);
            using (var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPoint;
                fileStream.Write(record.DataArray, 0, record.DataArray.Length);
            }
        }

        /// <summary>
        /// This method makes the assumption that all that your attempting to do is change the z data values, and resets the min and max values for the channel.  To adjust for now 
        /// using an existing file as a template, adjust the file with the current file names and write the new grid, then set the filenames to what you desire).
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="index"></param>
        /// <param name="grid"></param>
        public static void WriteLayerGrid(string filename, int index, double[,] grid, double nullValue, double min, double max)
        {

            // The layout comes from the file's own header, so the file must already hold a valid
            // header and the full data block.
            var mainHeader = SelectiveRead.ReadMainHeaderInfoRecord(filename);
            int numChannels = mainHeader.NumberOfChannels;
            int bytesRecordLength = mainHeader.BytesPerDataRecord;
            int startPointAll = mainHeader.BytesInHeader; //the data starts at this point + certain byte offsets from this according to the index value, bytes per pixel, and data type
            int columns = mainHeader.LastElementOfFile - mainHeader.InitialElementOfFile + 1;
            int rows = mainHeader.LastLineOfFile - mainHeader.InitialLineOfFile + 1;

            if (index > numChannels - 1)
                throw new Exception("You are trying to write to a layer that does not exist.");

            // The grid is [column, row], as ReadLayerGrid returns it.
            if (grid.GetLength(0) != columns || grid.GetLength(1) != rows)
                throw new Exception("You are trying to write to a layer that has an incorrect number of rows or columns.");


            // The header is rewritten before the data, so if a value below fails to convert, the
            // file keeps the new min and max with the old data. ReadLayerGrid treats anything
            // outside [min, max] as null, so min and max must cover every real value written.
            var channelHeader = SelectiveRead.ReadChannelHeaderInfoRecord(filename, index);
            channelHeader.MinimumZDataValueInChannel = min;
            channelHeader.MaximumZDataValueInChannel = max;
            WriteChannelHeaderInfoRecord(filename, channelHeader, index);
            int bytesPerPixel = channelHeader.BytesPerPixel;
            DataTypes dataType = (DataTypes)channelHeader.DataTypeFlag;


            byte[] outputArray;
            using (var fileStream = File.OpenRead(filename))
            {
                // The interleaved block for all channels is read so that the other channels' bytes
                // are written back unchanged.
                outputArray = SelectiveRead.ReadBytes(fileStream, startPointAll, numChannels * rows * bytesRecordLength);
            }


            // Rows form the outer loop here, the reverse of ReadLayerGrid, hence grid[j, i].
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    var startPoint = (index*bytesRecordLength) + (i*(numChannels*bytesRecordLength)) + (j*bytesPerPixel);  //get right channel, get right row, get right column
                    switch (dataType) //Only the new data is integrated.
                    {
                        case DataTypes.Bit:
                            // Null becomes 0. Convert.ToByte rounds to nearest with ties to even,
                            // and throws OverflowException outside 0 to 255.
                            outputArray[startPoint] = Convert.ToByte(grid[j, i] == nullValue ? 0 : grid[j, i]);
                            break;
                        case DataTypes.UnsignedChar:
                            outputArray[startPoint] = Convert.ToByte(grid[j, i] == nullValue ? 0 : grid[j, i]);
                            break;
                        case DataTypes.Char:
                            // The unchecked cast stores two's complement, so -1 becomes 255.
                            outputArray[startPoint] = unchecked((byte)Convert.ToSByte(grid[j, i] == nullValue ? 0 : grid[j, i]));
                            break;
                        case DataTypes.UnsignedShort:
                            // Copies bytesPerPixel bytes of the BitConverter form. More than the
                            // value's width (2, 4 or 8) makes BlockCopy throw. Null becomes 32768.
                            Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToUInt16(grid[j, i] == nullValue ? 32768 : grid[j, i])), 0,
                                             outputArray, startPoint, bytesPerPixel);
                            break;
                        case DataTypes.Short:
                        {
                            //Short
                            Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToInt16(grid[j, i] == nullValue ? -32768 : grid[j, i])), 0,
                                             outputArray, startPoint, bytesPerPixel);
                        }
                        break;
                        case DataTypes.UnsignedLong:
                            throw new NotSupportedException(); //UnsignedLong
                        case DataTypes.Long:
                        {
                            Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToInt32(grid[j, i] == nullValue ? int.MinValue : grid[j, i])), 0,
                                             outputArray, startPoint, bytesPerPixel);
                        }
                            break;
                        case DataTypes.Float:
                        {
                            Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToSingle(grid[j, i] == nullValue ? float.MinValue : grid[j, i])), 0,
                                             outputArray, startPoint, bytesPerPixel);
                        }
                            break;
                        case DataTypes.Double:
                        {
                            Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToDouble(grid[j, i] == nullValue ? Double.MinValue : grid[j, i])),
                                             0, outputArray, startPoint, bytesPerPixel);
                        }
                            break;
                        case DataTypes.DisplayOnlyInteger24bit:
                            throw new NotSupportedException();
                        default:
                            throw new NotSupportedException();
                    }
                }
            }
            // Writes the merged block back at BytesInHeader, replacing every channel's data with
            // it.
            using (var fileStream = File.OpenWrite(filename))
            {
                fileStream.Position = startPointAll;
                fileStream.Write(outputArray, 0, outputArray.Length);
            }
        }
    }
}
