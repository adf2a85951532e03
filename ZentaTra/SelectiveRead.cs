using System;
using ZentaTra;
using RecordHolders.ZentaTra;
using System.IO;

namespace ZentaTra
{
    /// <summary>
    /// Reads single records of a channel file by fixed offset. The header is built from 256-byte
    /// records: twelve global records, then a block of 40 records per channel. Channel k therefore
    /// starts at record 12 + 40k, which is byte 3072 + 10240k.
    /// </summary>
    public static class SelectiveRead
    {
        /// <summary>
        /// Reads the main header record in a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <returns>A MainHeaderInfoRecord object.</returns>
        public static MainHeaderInfoRecord ReadMainHeaderInfoRecord(string filename)
        {
            FileStream stream = File.OpenRead(filename);
            // The main header is the first record, bytes 0 to 255.
            byte[] bytes = ReadBytes(stream, 0, _recordByteLength);
            stream.Close();
            return new MainHeaderInfoRecord(bytes);
        }

        /// <summary>
        /// Reads the comments record in a channel file's main header.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <returns>A CommentsRecord object.</returns>
        public static CommentsRecord ReadMainHeaderComments(string filename)
        {
            byte[] bytes;
            int initialOffset = _recordByteLength;  // after the main header is the comment field
            using (FileStream stream = File.OpenRead(filename))
            {
                // Four records, bytes 256 to 1279.
                bytes = ReadBytes(stream, initialOffset, _recordByteLength * 4);
            }
            return new CommentsRecord(bytes);
        }

        /// <summary>
        /// Reads a georeference record within a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <param name="index">The index of the record to read starting at 0.</param>
        /// <returns>A GeoreferenceRecord object.</returns>
        public static GeoreferenceRecord ReadGeoreferenceRecord(string filename, int index)
        {
            byte[] bytes;
            // Skips the main header and its four comment records, so index 0 is at byte 1280 and
            // index 1 at 1536.
            int initialOffset = _recordByteLength + 4 * _recordByteLength + index * _recordByteLength;
            using (FileStream stream = File.OpenRead(filename))
            {
                bytes = ReadBytes(stream, initialOffset, _recordByteLength);
            }
            return new GeoreferenceRecord(bytes);
        }

        /// <summary>
        /// Reads a calibration record within a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <returns>A CalibrationRecord object.</returns>
        public static CalibrationRecord ReadCalibrationRecord(string filename)
        {
            byte[] bytes;
            // Follows the two georeference records, at byte 1792.
            int initialOffset = _recordByteLength + 4 * _recordByteLength + 2 * _recordByteLength;
            using (FileStream stream = File.OpenRead(filename))
            {
                bytes = ReadBytes(stream, initialOffset, _recordByteLength);
            }
            return new CalibrationRecord(bytes);
        }

        /// <summary>
        /// Reads the control point file name record in a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <returns>A ControlPointFileNameRecord object.</returns>
        public static ControlPointFileNameRecord ReadControlPointFileNameRecord(string filename)
        {
            byte[] bytes;
            // Byte 2048.
            int initialOffset = _recordByteLength + 4 * _recordByteLength + 2 * _recordByteLength + _recordByteLength;
            using (FileStream stream = File.OpenRead(filename))
            {
                bytes = ReadBytes(stream, initialOffset, _recordByteLength);
            }
            return new ControlPointFileNameRecord(bytes);
        }

        /// <summary>
        /// Reads a channel header info record within a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <param name="index">The index of the record to read starting at 0.</param>
        /// <returns>A ChannelHeaderInfoRecord object.</returns>
        public static ChannelHeaderInfoRecord ReadChannelHeaderInfoRecord(string filename, int index)
        {
            byte[] bytes;
            // The three records after the control point file name record are skipped, so channel 0
            // starts at record 12. Each channel block is 40 records: 1 header, 6 colour table, 1
            // label, 2 database, 4 comments, 24 thematic and 2 farm data.
            int initialOffset = _recordByteLength + 4 * _recordByteLength + 2 * _recordByteLength + _recordByteLength + _recordByteLength + 3 * _recordByteLength + 40 * index * _recordByteLength;
            using (FileStream stream = File.OpenRead(filename))
            {
                bytes = ReadBytes(stream, initialOffset, _recordByteLength);
            }
            return new ChannelHeaderInfoRecord(bytes);
        }

        /// <summary>
        /// Reads a color table record row within a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <param name="index">The index of the record to read starting at 0.</param>
        /// <param name="color">The color channel to read.</param>
        /// <returns>A ColorTableRecord object.</returns>
        public static ColorTableRecord ReadColorTableRecord(string filename, int index, ColorTableColors color)
        {
            byte[] bytes;
            // Each colour takes two records after the channel header, at record 1 + 2 × the enum's
            // numeric value within the block.
            int initialOffset = _recordByteLength + 4 * _recordByteLength + 2 * _recordByteLength + _recordByteLength + _recordByteLength + 3 * _recordByteLength + 40 * index * _recordByteLength + _recordByteLength + Convert.ToInt32(color) * 2 * _recordByteLength;
            using (FileStream stream = File.OpenRead(filename))
            {
                bytes = ReadBytes(stream, initialOffset, _recordByteLength * 2);
            }
            return new ColorTableRecord(bytes);
        }

        /// <summary>
        /// Reads a label file name record in a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <param name="index">The index of the record to read starting at 0.</param>
        /// <returns>A LabelFileNameRecord object.</returns>
        public static LabelFileNameRecord ReadLabelFileName(string filename, int index)
        {
            byte[] bytes;
            // Record 7 of the channel block, after the six colour table records.
            int initialOffset = _recordByteLength + 4 * _recordByteLength + 2 * _recordByteLength + _recordByteLength + _recordByteLength + 3 * _recordByteLength + 40 * index * _recordByteLength + _recordByteLength + 6 * _recordByteLength;
            using (FileStream stream = File.OpenRead(filename))
            {
                bytes = ReadBytes(stream, initialOffset, _recordByteLength);
            }
            return new LabelFileNameRecord(bytes);
        }

        /// <summary>
        /// Reads a database file name record within a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <param name="index">The index of the record to read starting at 0.</param>
        /// <returns>A DatabaseFileNameRecord object.</returns>
        public static DatabaseFileNameRecord ReadDatabaseFileNameRecord(string filename, int index)
        {
            byte[] bytes;
            // Records 8 and 9 of the channel block.
            int initialOffset = _recordByteLength + 4 * _recordByteLength + 2 * _recordByteLength + _recordByteLength + _recordByteLength + 3 * _recordByteLength + 40 * index * _recordByteLength + _recordByteLength + 6 * _recordByteLength + _recordByteLength;
            using (FileStream stream = File.OpenRead(filename))
            {
                bytes = ReadBytes(stream, initialOffset, _recordByteLength * 2);
            }
            return new DatabaseFileNameRecord(bytes);
        }

        /// <summary>
        /// Reads the comments within a channel header within a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <param name="index">The index of the record to read starting at 0.</param>
        /// <returns>A CommentsRecord object.</returns>
        public static CommentsRecord ReadChannelHeaderCommentsRecord(string filename, int index)
        {
            byte[] bytes;
            // Records 10 to 13 of the channel block.
            int initialOffset = _recordByteLength + 4 * _recordByteLength + 2 * _recordByteLength + _recordByteLength + _recordByteLength + 3 * _recordByteLength + 40 * index * _recordByteLength + _recordByteLength + 6 * _recordByteLength + _recordByteLength + 2 * _recordByteLength;
            using (FileStream stream = File.OpenRead(filename))
            {
                bytes = ReadBytes(stream, initialOffset, _recordByteLength * 4); 
            }
            return new CommentsRecord(bytes);
        }

        /// <summary>
        /// Reads a thematic color table in a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <param name="index">The index of the record to read starting at 0.</param>
        /// <returns>A ThematicColorTableEntries object.</returns>
        public static ThematicColorTableEntries ReadThematicColorTableEntries(string filename, int index)
        {
            byte[] bytes;
            // Records 14 to 37 of the block: 6144 bytes, room for 256 entries of 24 bytes.
            int initialOffset = _recordByteLength + 4 * _recordByteLength + 2 * _recordByteLength + _recordByteLength + _recordByteLength + 3 * _recordByteLength + 40 * index * _recordByteLength + _recordByteLength + 6 * _recordByteLength + _recordByteLength + 2 * _recordByteLength + 4 * _recordByteLength;
            using (FileStream stream = File.OpenRead(filename))
            {
                bytes = ReadBytes(stream, initialOffset, _recordByteLength * 24);
            }
            return new ThematicColorTableEntries(bytes);
        }

        /// <summary>
        /// Reads farm product data in a channel file.
        /// </summary>
        /// <param name="filename">The name of the file to read.</param>
        /// <param name="index">The index of the record to read starting at 0.</param>
        /// <returns>A FarmProductData record.</returns>
        public static FarmProductData ReadFarmProductData(string filename, int index)
        {
            FileStream stream = File.OpenRead(filename);
            // Records 38 and 39, the last two of the 40-record block.
            int initialOffset = _recordByteLength + 4 * _recordByteLength + 2 * _recordByteLength + _recordByteLength + _recordByteLength + 3 * _recordByteLength + 40 * index * _recordByteLength + _recordByteLength + 6 * _recordByteLength + _recordByteLength + 2 * _recordByteLength + 4 * _recordByteLength + 24 * _recordByteLength;
            byte[] bytes = ReadBytes(stream, initialOffset, _recordByteLength * 2);
            stream.Close();
            return new FarmProductData(bytes);
        }

        /// <summary>
        /// Returns the channel as [element, line], that is [column, row], the order WriteLayerGrid
        /// expects. Values outside the header's minimum and maximum, and NaN, come back as
        /// nullValue.
        /// </summary>
        public static double[,] ReadLayerGrid(string filename, int index, double nullValue)
        {
            MainHeaderInfoRecord mi = SelectiveRead.ReadMainHeaderInfoRecord(filename);
            int numberOfChannels = mi.NumberOfChannels;
            int bytesPerDataRecord = mi.BytesPerDataRecord;
            int initialOffset = mi.BytesInHeader;
            int numElements = mi.LastElementOfFile - mi.InitialElementOfFile + 1;
            int numLines = mi.LastLineOfFile - mi.InitialLineOfFile + 1;

            ChannelHeaderInfoRecord chir = SelectiveRead.ReadChannelHeaderInfoRecord(filename, index);
            int bytesPerPixel = chir.BytesPerPixel;
            DataTypes dataType = (DataTypes)chir.DataTypeFlag;
            double minZdv = chir.MinimumZDataValueInChannel;
            double maxZdv = chir.MaximumZDataValueInChannel;

            // Checked before the sizes are used, so a corrupt header fails here rather than as a
            // negative array size or offset.
            if (numberOfChannels <= 0 || numElements <= 0 || numLines <= 0 || bytesPerPixel <= 0 || bytesPerDataRecord < 0 || initialOffset < 0)
                throw new InvalidDataException("The file header describes an invalid data layout");

            byte[] bytes;
            using (FileStream stream = File.OpenRead(filename))
            {
                // The data is line-interleaved, with each line holding one record per channel. The
                // product is computed in long so it cannot wrap before the size check.
                long dataLength = (long)numberOfChannels * numLines * bytesPerDataRecord;
                // ReadBytes takes an int length, so a larger block cannot be read into one array.
                if (dataLength > int.MaxValue)
                    throw new InvalidDataException("The file header describes a data block that is too large");
                // Checked up front to report the shortfall. Math.Max keeps the count right when
                // BytesInHeader lies past the end of the file.
                if (dataLength > stream.Length - initialOffset)
                    throw new EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", dataLength - Math.Max(0L, stream.Length - initialOffset)));
                bytes = ReadBytes(stream, initialOffset, (int)dataLength);
            }

            double[,] ret = new double[numElements, numLines];

            // This is the number of bytes read per value, while the stride between pixels is
            // bytesPerPixel, which may differ. Types without a case take 1 and are rejected in the
            // read switch.
            int valueWidth;
            switch (dataType)
            {
                case DataTypes.UnsignedShort:
                case DataTypes.Short:
                    valueWidth = 2;
                    break;
                case DataTypes.Long:
                case DataTypes.Float:
                case DataTypes.DisplayOnlyInteger24bit:
                    valueWidth = 4;
                    break;
                case DataTypes.Double:
                    valueWidth = 8;
                    break;
                default:
                    valueWidth = 1;
                    break;
            }

            double val;
            for (int j = 0; j < numLines; j++)
            {
                for (int i = 0; i < numElements; i++)
                {
                    long position = (long)index * bytesPerDataRecord + (long)j * numberOfChannels * bytesPerDataRecord + (long)i * bytesPerPixel;
                    // Guards both the narrowing to int and the reads below when the header's sizes
                    // do not fit the block.
                    if (position < 0 || position + valueWidth > bytes.Length)
                        throw new InvalidDataException("Channel data lies outside the data block of the file");
                    int offset = (int)position;

                    switch (dataType)
                    {
                        case DataTypes.Bit:
                        case DataTypes.UnsignedChar:
                            val = bytes[offset];
                            break;
                        case DataTypes.Char:
                            // Reinterprets the byte as signed, so 255 reads as -1, matching the
                            // unchecked store in WriteLayerGrid.
                            val = (sbyte)bytes[offset];
                            break;
                        case DataTypes.UnsignedShort:
                            // Reinterprets the signed value, so -1 reads as 65535.
                            val = (ushort)ByteHelpers.GetInt16(bytes, offset, 2);
                            break;
                        case DataTypes.Short:
                            val = ByteHelpers.GetInt16(bytes, offset, 2);
                            break;
                        case DataTypes.UnsignedLong:
                            throw new NotImplementedException();
                        case DataTypes.Long:
                            val = ByteHelpers.GetInt32(bytes, offset, 4);
                            break;
                        case DataTypes.Float:
                            val = ByteHelpers.GetSingle(bytes, offset, 4);
                            break;
                        case DataTypes.Double:
                            val = ByteHelpers.GetDouble(bytes, offset, 8);
                            break;
                        case DataTypes.DisplayOnlyInteger24bit:
                            val = ByteHelpers.GetInt32(bytes, offset, 4);
                            break;
                        default:
                            throw new NotImplementedException();
                    }

                    // The header's min and max act as a validity range, and NaN fails both
                    // comparisons. A null sentinel from WriteLayerGrid, such as -32768, reads back
                    // as nullValue only when it lies below min.
                    ret[i, j] = (val >= minZdv && val <= maxZdv) ? val : nullValue;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads exactly length bytes starting at startByte, so the stream must be seekable.
        /// Stream.Read may return fewer bytes than asked, hence the loop, and a return of 0 means
        /// the stream ended. A length of 0 returns an empty array, and a negative length throws
        /// OverflowException.
        /// </summary>
        public static byte[] ReadBytes(Stream stream, int startByte, int length)
        {
            int offset = 0;
            int remaining = length;
            byte[] bytes = new byte[length];
            stream.Position = startByte;
            while (remaining > 0)
            {
                int read = stream.Read(bytes, offset, remaining);
                if (read <= 0)
                    throw new EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", remaining));
                remaining -= read;
                offset += read;
            }
            return bytes;
        }

        /// <summary>
        /// Every header offset is a multiple of this; SelectiveWrite keeps its own copy, which must
        /// match.
        /// </summary>
        private static int _recordByteLength = 256;
    }
}
