// Stand-in for ShapeLib, the C# wrapper of the outside native library shapelib (shapelib.dll), which is not served:
// the SHP* and DBF* calls ShapefileLib makes, done in managed code as shapelib does them. Shapefiles (.shp + .shx)
// of 2-D points, polylines and polygons, and their dBASE III attribute tables (.dbf). Handles are GC handles to the
// open file held in memory; it is written out on close. Shape objects live in unmanaged memory, laid out as SHPObject.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ShapefileLib
{
    public class ShapeLib
    {
        public enum ShapeType
        {
            Point = 1,
            PolyLine = 3,
            Polygon = 5
        }

        public enum PartType
        {
            Ring = 5
        }

        public enum DBFFieldType
        {
            FTString = 0,
            FTInteger = 1,
            FTDouble = 2
        }

        [StructLayout(LayoutKind.Sequential)]
        public class SHPObject
        {
            public ShapeType shpType;
            public int nShapeId;
            public int nParts;
            public IntPtr paPartStart;
            public int nVertices;
            public IntPtr padfX;
            public IntPtr padfY;
        }

        private class ShapeRecord
        {
            public ShapeType Type;
            public int[] PartStarts;
            public double[] X;
            public double[] Y;
        }

        private class ShapeFile
        {
            public string Filename;
            public ShapeType Type;
            public bool Writable;
            public List<ShapeRecord> Records = new List<ShapeRecord>();
        }

        private class DbfField
        {
            public string Name;
            public DBFFieldType Type;
            public int Width;
            public int Decimals;
        }

        private class DbfFile
        {
            public string Filename;
            public bool Writable;
            public List<DbfField> Fields = new List<DbfField>();
            public List<string[]> Rows = new List<string[]>();
        }

        #region SHP

        public static IntPtr SHPCreate(string pszShapeFile, ShapeType shpType)
        {
            var file = new ShapeFile { Filename = Path.ChangeExtension(pszShapeFile, ".shp"), Type = shpType, Writable = true };
            if (!CanCreate(file.Filename) || !CanCreate(Path.ChangeExtension(file.Filename, ".shx")))
            {
                return IntPtr.Zero;
            }
            return GCHandle.ToIntPtr(GCHandle.Alloc(file));
        }

        public static IntPtr SHPOpen(string pszShapeFile, string pszAccess)
        {
            var file = new ShapeFile { Filename = Path.ChangeExtension(pszShapeFile, ".shp"), Writable = pszAccess.Contains("+") };
            try
            {
                // Records are found by walking the .shp itself; shapelib takes each record's
                // offset from the .shx, which is never read here.
                var bytes = File.ReadAllBytes(file.Filename);
                file.Type = (ShapeType)BitConverter.ToInt32(bytes, 32);

                // records: number and content length in 16-bit words (big-endian), then the content
                for (int offset = 100; offset + 12 <= bytes.Length; )
                {
                    int contentLength = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(offset + 4)) * 2;
                    file.Records.Add(ReadRecord(bytes, offset + 8));
                    offset += 8 + contentLength;
                }
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
            return GCHandle.ToIntPtr(GCHandle.Alloc(file));
        }

        // a file that could not be opened (IntPtr.Zero) has no entities
        public static void SHPGetInfo(IntPtr hSHP, ref int pnEntities, ref ShapeType pshpType, double[] adfMinBound, double[] adfMaxBound)
        {
            if (hSHP == IntPtr.Zero)
            {
                pnEntities = 0;
                return;
            }
            var file = (ShapeFile)GCHandle.FromIntPtr(hSHP).Target;
            pnEntities = file.Records.Count;
            pshpType = file.Type;
            var bounds = Bounds(file.Records);
            // Only indexes 0 and 1 of each array are set; shapelib fills four entries of each, Z
            // and M included, so here [2] and [3] keep whatever the caller put there.
            adfMinBound[0] = bounds[0];
            adfMinBound[1] = bounds[1];
            adfMaxBound[0] = bounds[2];
            adfMaxBound[1] = bounds[3];
        }

        public static IntPtr SHPReadObject(IntPtr hSHP, int iShape)
        {
            if (hSHP == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }
            var file = (ShapeFile)GCHandle.FromIntPtr(hSHP).Target;
            if (iShape < 0 || iShape >= file.Records.Count)
            {
                return IntPtr.Zero;
            }
            var record = file.Records[iShape];
            return CreateObject(record.Type, iShape, record.PartStarts, record.X, record.Y);
        }

        public static IntPtr SHPCreateSimpleObject(ShapeType shpType, int nVertices, double[] adfX, double[] adfY, double[] adfZ)
        {
            return SHPCreateObject(shpType, -1, 0, null, null, nVertices, adfX, adfY, adfZ, null);
        }

        // Z and M are not kept: the shapes are 2-D
        public static IntPtr SHPCreateObject(ShapeType shpType, int nShapeId, int nParts, int[] panPartStart, PartType[] panPartType,
            int nVertices, double[] adfX, double[] adfY, double[] adfZ, double[] adfM)
        {
            // a polyline or polygon given no parts is one part
            var partStarts = shpType == ShapeType.Point ? new int[0] : nParts == 0 ? new[] { 0 } : panPartStart.Take(nParts).ToArray();
            return CreateObject(shpType, nShapeId, partStarts, adfX.Take(nVertices).ToArray(), adfY.Take(nVertices).ToArray());
        }

        // iShape -1 appends the shape; returns the index it was written at
        public static int SHPWriteObject(IntPtr hSHP, int iShape, IntPtr psObject)
        {
            var file = (ShapeFile)GCHandle.FromIntPtr(hSHP).Target;
            var shape = new SHPObject();
            Marshal.PtrToStructure(psObject, shape);
            var record = new ShapeRecord { Type = shape.shpType, PartStarts = new int[shape.nParts], X = new double[shape.nVertices], Y = new double[shape.nVertices] };
            Marshal.Copy(shape.paPartStart, record.PartStarts, 0, shape.nParts);
            Marshal.Copy(shape.padfX, record.X, 0, shape.nVertices);
            Marshal.Copy(shape.padfY, record.Y, 0, shape.nVertices);

            if (iShape < 0 || iShape >= file.Records.Count)
            {
                file.Records.Add(record);
                return file.Records.Count - 1;
            }
            file.Records[iShape] = record;
            return iShape;
        }

        public static void SHPDestroyObject(IntPtr psObject)
        {
            var shape = new SHPObject();
            Marshal.PtrToStructure(psObject, shape);
            Marshal.FreeHGlobal(shape.paPartStart);
            Marshal.FreeHGlobal(shape.padfX);
            Marshal.FreeHGlobal(shape.padfY);
            Marshal.FreeHGlobal(psObject);
        }

        /// <summary>
        /// A zero handle, as SHPOpen or SHPCreate return on failure, makes GCHandle.FromIntPtr
        /// throw InvalidOperationException, where shapelib's SHPClose ignores a null handle.
        /// </summary>
        public static void SHPClose(IntPtr hSHP)
        {
            var handle = GCHandle.FromIntPtr(hSHP);
            var file = (ShapeFile)handle.Target;
            handle.Free();
            if (!file.Writable)
            {
                return;
            }

            var shp = new MemoryStream();
            var shx = new MemoryStream();
            var bounds = Bounds(file.Records);
            WriteHeader(shp, file.Type, bounds, 0);
            WriteHeader(shx, file.Type, bounds, 100 + 8 * file.Records.Count);
            for (int i = 0; i < file.Records.Count; i++)
            {
                var content = RecordContent(file.Records[i]);
                WriteBigEndian(shx, (int)shp.Length / 2);
                WriteBigEndian(shx, content.Length / 2);
                WriteBigEndian(shp, i + 1);
                WriteBigEndian(shp, content.Length / 2);
                shp.Write(content, 0, content.Length);
            }
            var shpBytes = shp.ToArray();
            BinaryPrimitives.WriteInt32BigEndian(shpBytes.AsSpan(24), shpBytes.Length / 2);
            File.WriteAllBytes(file.Filename, shpBytes);
            File.WriteAllBytes(Path.ChangeExtension(file.Filename, ".shx"), shx.ToArray());
        }

        private static ShapeRecord ReadRecord(byte[] bytes, int offset)
        {
            // A type with no case below, such as a multipoint (8, 18, 28) or a null shape (0), is
            // kept with no parts and no vertices, while shapelib reads a multipoint's points.
            var record = new ShapeRecord { Type = (ShapeType)BitConverter.ToInt32(bytes, offset), PartStarts = new int[0], X = new double[0], Y = new double[0] };

            // the X/Y part of a Z or M shape is laid out as the 2-D shape's
            switch ((int)record.Type % 10)
            {
                case (int)ShapeType.Point:
                    record.X = new[] { BitConverter.ToDouble(bytes, offset + 4) };
                    record.Y = new[] { BitConverter.ToDouble(bytes, offset + 12) };
                    break;
                case (int)ShapeType.PolyLine:
                case (int)ShapeType.Polygon:
                    int numParts = BitConverter.ToInt32(bytes, offset + 36);
                    int numPoints = BitConverter.ToInt32(bytes, offset + 40);
                    record.PartStarts = Enumerable.Range(0, numParts).Select(p => BitConverter.ToInt32(bytes, offset + 44 + 4 * p)).ToArray();
                    int points = offset + 44 + 4 * numParts;
                    record.X = Enumerable.Range(0, numPoints).Select(p => BitConverter.ToDouble(bytes, points + 16 * p)).ToArray();
                    record.Y = Enumerable.Range(0, numPoints).Select(p => BitConverter.ToDouble(bytes, points + 16 * p + 8)).ToArray();
                    break;
            }
            return record;
        }

        private static byte[] RecordContent(ShapeRecord record)
        {
            var content = new MemoryStream();
            var writer = new BinaryWriter(content);
            writer.Write((int)record.Type);
            if (record.Type == ShapeType.Point)
            {
                writer.Write(record.X[0]);
                writer.Write(record.Y[0]);
            }
            else
            {
                foreach (var bound in Bounds(new[] { record }))
                {
                    writer.Write(bound);
                }
                writer.Write(record.PartStarts.Length);
                writer.Write(record.X.Length);
                foreach (var partStart in record.PartStarts)
                {
                    writer.Write(partStart);
                }
                for (int i = 0; i < record.X.Length; i++)
                {
                    writer.Write(record.X[i]);
                    writer.Write(record.Y[i]);
                }
            }
            writer.Flush();
            return content.ToArray();
        }

        private static void WriteHeader(Stream stream, ShapeType type, double[] bounds, int fileLength)
        {
            var writer = new BinaryWriter(stream);
            WriteBigEndian(stream, 9994);
            writer.Write(new byte[20]);
            WriteBigEndian(stream, fileLength / 2);
            writer.Write(1000);
            writer.Write((int)type);
            foreach (var bound in bounds)
            {
                writer.Write(bound);
            }
            writer.Write(new byte[32]); // Z and M ranges
            writer.Flush();
        }

        private static void WriteBigEndian(Stream stream, int value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            stream.Write(bytes, 0, 4);
        }

        // Xmin, Ymin, Xmax, Ymax of all vertices; zeros when there are none
        private static double[] Bounds(IEnumerable<ShapeRecord> records)
        {
            var x = records.SelectMany(r => r.X).ToList();
            var y = records.SelectMany(r => r.Y).ToList();
            return x.Count == 0 ? new double[4] : new[] { x.Min(), y.Min(), x.Max(), y.Max() };
        }

        private static IntPtr CreateObject(ShapeType shpType, int nShapeId, int[] partStarts, double[] x, double[] y)
        {
            var shape = new SHPObject
            {
                shpType = shpType,
                nShapeId = nShapeId,
                nParts = partStarts.Length,
                paPartStart = Marshal.AllocHGlobal(sizeof(int) * Math.Max(1, partStarts.Length)),
                nVertices = x.Length,
                padfX = Marshal.AllocHGlobal(sizeof(double) * Math.Max(1, x.Length)),
                padfY = Marshal.AllocHGlobal(sizeof(double) * Math.Max(1, y.Length))
            };
            Marshal.Copy(partStarts, 0, shape.paPartStart, partStarts.Length);
            Marshal.Copy(x, 0, shape.padfX, x.Length);
            Marshal.Copy(y, 0, shape.padfY, y.Length);

            var psObject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SHPObject)));
            Marshal.StructureToPtr(shape, psObject, false);
            return psObject;
        }

        private static bool CanCreate(string filename)
        {
            try
            {
                File.Create(filename).Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region DBF

        public static IntPtr DBFCreate(string szDBFFile)
        {
            var file = new DbfFile { Filename = Path.ChangeExtension(szDBFFile, ".dbf"), Writable = true };
            return CanCreate(file.Filename) ? GCHandle.ToIntPtr(GCHandle.Alloc(file)) : IntPtr.Zero;
        }

        public static IntPtr DBFOpen(string szDBFFile, string szAccess)
        {
            var file = new DbfFile { Filename = Path.ChangeExtension(szDBFFile, ".dbf"), Writable = szAccess.Contains("+") };
            try
            {
                // Only the field descriptors are read: rows are not loaded, so an opened file has
                // no rows, and one opened with + is rewritten on close with just the rows written
                // since, unlike shapelib, which reads and keeps the existing records.
                var bytes = File.ReadAllBytes(file.Filename);
                int headerLength = BitConverter.ToInt16(bytes, 8);
                for (int offset = 32; offset + 32 < headerLength; offset += 32)
                {
                    // Every type but C counts as numeric, integer when it has no decimals, so a
                    // logical or date field comes back as FTInteger, where shapelib reports it as
                    // FTLogical or FTDate.
                    file.Fields.Add(new DbfField
                    {
                        Name = Encoding.Latin1.GetString(bytes, offset, 11).TrimEnd('\0'),
                        Type = bytes[offset + 11] == 'C' ? DBFFieldType.FTString : bytes[offset + 17] == 0 ? DBFFieldType.FTInteger : DBFFieldType.FTDouble,
                        Width = bytes[offset + 16],
                        Decimals = bytes[offset + 17]
                    });
                }
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
            return GCHandle.ToIntPtr(GCHandle.Alloc(file));
        }

        // returns the new field's index; names are cut to the 10 characters dBASE allows
        public static int DBFAddField(IntPtr hDBF, string szFieldName, DBFFieldType eType, int nWidth, int nDecimals)
        {
            var file = (DbfFile)GCHandle.FromIntPtr(hDBF).Target;
            file.Fields.Add(new DbfField { Name = szFieldName.Length > 10 ? szFieldName.Substring(0, 10) : szFieldName, Type = eType, Width = nWidth, Decimals = nDecimals });
            return file.Fields.Count - 1;
        }

        public static bool DBFWriteDoubleAttribute(IntPtr hDBF, int iShape, int iField, double dFieldValue)
        {
            var file = (DbfFile)GCHandle.FromIntPtr(hDBF).Target;
            var field = file.Fields[iField];
            return WriteAttribute(file, iShape, iField, dFieldValue.ToString("F" + field.Decimals, CultureInfo.InvariantCulture).PadLeft(field.Width));
        }

        public static bool DBFWriteIntegerAttribute(IntPtr hDBF, int iShape, int iField, int nFieldValue)
        {
            return DBFWriteDoubleAttribute(hDBF, iShape, iField, nFieldValue);
        }

        public static bool DBFWriteStringAttribute(IntPtr hDBF, int iShape, int iField, string szFieldValue)
        {
            var file = (DbfFile)GCHandle.FromIntPtr(hDBF).Target;
            return WriteAttribute(file, iShape, iField, szFieldValue.PadRight(file.Fields[iField].Width));
        }

        public static void DBFClose(IntPtr hDBF)
        {
            var handle = GCHandle.FromIntPtr(hDBF);
            var file = (DbfFile)handle.Target;
            handle.Free();
            if (!file.Writable)
            {
                return;
            }

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            var today = DateTime.Today;
            writer.Write((byte)3);
            writer.Write(new[] { (byte)(today.Year - 1900), (byte)today.Month, (byte)today.Day });
            writer.Write(file.Rows.Count);
            writer.Write((short)(32 + 32 * file.Fields.Count + 1));
            writer.Write((short)(1 + file.Fields.Sum(f => f.Width)));
            writer.Write(new byte[20]);
            foreach (var field in file.Fields)
            {
                var name = new byte[11];
                Encoding.Latin1.GetBytes(field.Name, 0, field.Name.Length, name, 0);
                writer.Write(name);
                writer.Write((byte)(field.Type == DBFFieldType.FTString ? 'C' : 'N'));
                writer.Write(new byte[4]);
                writer.Write((byte)field.Width);
                writer.Write((byte)field.Decimals);
                writer.Write(new byte[14]);
            }
            writer.Write((byte)0x0D);
            foreach (var row in file.Rows)
            {
                writer.Write((byte)' ');
                for (int f = 0; f < file.Fields.Count; f++)
                {
                    var text = f < row.Length ? row[f] : null;
                    writer.Write(Encoding.Latin1.GetBytes(text ?? new string(' ', file.Fields[f].Width)));
                }
            }
            writer.Write((byte)0x1A);
            writer.Flush();
            File.WriteAllBytes(file.Filename, stream.ToArray());
        }

        // a value longer than its field is cut to the field's width, and the write reports false
        private static bool WriteAttribute(DbfFile file, int iShape, int iField, string text)
        {
            // Blank rows are added until iShape exists, so writing far past the end leaves empty
            // records between; shapelib accepts a record index at most equal to the record count
            // and returns false otherwise.
            while (file.Rows.Count <= iShape)
            {
                file.Rows.Add(new string[file.Fields.Count]);
            }
            var row = file.Rows[iShape];
            if (row.Length < file.Fields.Count)
            {
                Array.Resize(ref row, file.Fields.Count);
                file.Rows[iShape] = row;
            }
            int width = file.Fields[iField].Width;
            row[iField] = text.Length > width ? text.Substring(0, width) : text;
            return text.Length <= width;
        }

        #endregion
    }
}
