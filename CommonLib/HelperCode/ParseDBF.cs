/*
 * Reads a dBase table file into a DataTable named after the file, with one column per field
 * descriptor and one row per record that is not flagged as deleted. ReadDBF reads the fixed
 * 32-byte header, builds typed columns from the descriptors, then seeks to the first record and
 * slices each fixed-width record into field texts. ParseValue converts each text to its column's
 * type, giving DBNull when the text is blank or can't be parsed. All text is decoded as Latin-1.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// Reads a dBase (.dbf) table, such as the attribute table of a shapefile, into a DataTable.
    /// </summary>
    public static class ParseDBF
    {
        public static DataTable ReadDBF(string filename)
        {
            DataTable dataTable = new DataTable(Path.GetFileNameWithoutExtension(filename));
            Encoding encoding = Encoding.Latin1;

            using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
            {
                // header: record count at 4, header length at 8, record length at 10
                byte[] header = reader.ReadBytes(32);
                int recordCount = BitConverter.ToInt32(header, 4);
                int headerLength = BitConverter.ToInt16(header, 8);
                int recordLength = BitConverter.ToInt16(header, 10);

                // field descriptors: 32 bytes each, ended by 0x0D
                int fieldCount = (headerLength - 33) / 32;
                char[] fieldTypes = new char[fieldCount];
                int[] fieldLengths = new int[fieldCount];
                for (int i = 0; i < fieldCount; i++)
                {
                    byte[] descriptor = reader.ReadBytes(32);
                    string name = encoding.GetString(descriptor, 0, 11).TrimEnd('\0', ' ');
                    fieldTypes[i] = (char)descriptor[11];
                    // The width and the decimal count are single bytes, so each is at most 255.
                    fieldLengths[i] = descriptor[16];
                    int decimalCount = descriptor[17];

                    Type type = typeof(string);
                    switch (fieldTypes[i])
                    {
                        case 'N':
                        case 'F':
                            // With no decimals, a width under 10 holds at most 9 digits, which
                            // always fits an int. A width of 12 gives double instead. Fields of
                            // any type other than N, F, D or L stay string.
                            type = decimalCount == 0 && fieldLengths[i] < 10 ? typeof(int) : typeof(double);
                            break;
                        case 'D':
                            type = typeof(DateTime);
                            break;
                        case 'L':
                            type = typeof(bool);
                            break;
                    }
                    // Columns are added in descriptor order, so column i matches field i when the
                    // records are sliced. Two fields with the same name make Add throw.
                    dataTable.Columns.Add(name, type);
                }

                // Seeking to the stated header length skips the terminator and any extra header
                // bytes that the descriptor loop didn't read.
                reader.BaseStream.Seek(headerLength, SeekOrigin.Begin);
                for (int r = 0; r < recordCount; r++)
                {
                    byte[] record = reader.ReadBytes(recordLength);
                    // A short read means the file ended early; the rows read so far are kept.
                    if (record.Length < recordLength)
                    {
                        break;
                    }
                    // Skipped records mean the table can hold fewer rows than recordCount.
                    if (record[0] == '*')
                    {
                        continue; // deleted record
                    }

                    DataRow row = dataTable.NewRow();
                    // Byte 0 of each record is the deletion flag, so the fields start at byte 1.
                    int offset = 1;
                    for (int i = 0; i < fieldCount; i++)
                    {
                        // Spaces are trimmed from both ends, then trailing NUL bytes are trimmed.
                        string text = encoding.GetString(record, offset, fieldLengths[i]).Trim().TrimEnd('\0');
                        offset += fieldLengths[i];
                        row[i] = ParseValue(text, dataTable.Columns[i].DataType);
                    }
                    dataTable.Rows.Add(row);
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Converts a field's text to the given column type. Any failure gives DBNull instead of
        /// throwing.
        /// </summary>
        private static object ParseValue(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            // Text made only of '*' or '?' counts as blank for every type except string.
            if (text.Length == 0 || text.Trim('*', '?').Length == 0)
            {
                return DBNull.Value;
            }
            if (type == typeof(int))
            {
                int intValue;
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue) ? (object)intValue : DBNull.Value;
            }
            if (type == typeof(double))
            {
                double doubleValue;
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue) ? (object)doubleValue : DBNull.Value;
            }
            if (type == typeof(DateTime))
            {
                DateTime date;
                // Dates must be in the eight-digit year-month-day form.
                return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : DBNull.Value;
            }
            // Only the first character is checked: "T" or "y" give true, and anything else, such
            // as "N" or "F", gives false.
            return "YyTt".IndexOf(text[0]) >= 0;
        }
    }
}
