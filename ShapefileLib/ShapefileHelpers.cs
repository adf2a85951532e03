/*
 * Converts between the application's Polygon objects and point lists and shapefiles through the
 * ShapeLib wrapper, in both directions. Export methods set the shared static UtmZone, write
 * geometry with CreateSHP, which turns every UTM vertex back into latitude and longitude, and then
 * write a .dbf whose record order follows the shape order. Import methods copy each shape's vertex
 * and part arrays out of native memory and split them into rings. They take the zone from the .prj
 * through ProjNet or from a caller string such as 55S, converting latitude and longitude to UTM
 * when needed. Attribute tables are read into a DataTable through ParseDBF.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Shapes2DHelper;
using ProjNet.CoordinateSystems;
using ProjNet.IO.CoordinateSystems;
using System.IO;
using CommonLib.HelperCode;

namespace ShapefileLib
{
    public static class ShapefileHelpers
    {
        /// <summary>
        /// Wraps one polygon in a list and writes it with the typed table and an ID column; the
        /// table's first row becomes that polygon's record.
        /// </summary>
        public static void ExportBoundaryToShapefile(string filename, Polygon polygon, DataTable dbfTable, string utmZone)
        {
            ExportBoundariesToShapefile(filename, new List<Polygon> {polygon}, dbfTable, utmZone, true);
        }

        /// <summary>
        /// Order matters: UtmZone must be set before CreateSHP, which reads it for every vertex.
        /// The .dbf is written afterwards, with row n of dbfTable describing polygons[n], so the
        /// table needs at least as many rows as there are polygons. UtmZone stays set after the
        /// call and is shared by every export, so two exports must not run at the same time.
        /// </summary>
        public static void ExportBoundariesToShapefile(string filename, List<Polygon> polygons, DataTable dbfTable, string utmZone, bool includeIndexColumnInDbf = true)
        {
            try
            {
                UtmZone = utmZone;
                CreateSHP(filename, polygons);
                CreateDBFUsingTypedDb(filename, polygons, dbfTable, includeIndexColumnInDbf);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Polylines get a .dbf with a single ID column numbered 0 to Count - 1, one record per
        /// line.
        /// </summary>
        public static void ExportPolyLinesToShapefile(string filename, List<List<Point>> polylines, string utmZone)
        {
            try
            {
                UtmZone = utmZone;
                CreateSHP(filename, polylines);
                CreateDBFSimple(filename, polylines.Count);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// This overload writes computed attributes instead of a caller table: each polygon's Value
        /// and its net area in two units, through CreateDBF.
        /// </summary>
        public static void ExportZoneBoundariesToShapefile(string filename, List<Polygon> polygons, string utmZone)
        {
            try
            {
                UtmZone = utmZone;
                CreateSHP(filename, polygons);
                CreateDBF(filename, polygons);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Same as ExportBoundariesToShapefile, with the ID column always included.
        /// </summary>
        public static void ExportZoneBoundariesToShapefile(string filename, List<Polygon> polygons, DataTable dbfTable, string utmZone)
        {
            try
            {
                UtmZone = utmZone;
                CreateSHP(filename, polygons);
                CreateDBFUsingTypedDb(filename, polygons, dbfTable);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes one point per table row, with X from the longitude column and Y from the latitude
        /// column, each found by its name, plus a .dbf of the typed columns. Any existing .dbf and
        /// target file are deleted first. Without both coordinate columns nothing is written and a
        /// message is shown.
        /// </summary>
        public static void ExportDataTableToShapefile(string filename, DataTable dataTable)
        {
            List<string> myList = (from x in dataTable.Columns.Cast<DataColumn>() select x.ColumnName).ToList();

            int indexOfLatitude = SphericalCoordCalcs.IndexOfLatitudeString(myList);
            int indexOfLongitude = SphericalCoordCalcs.IndexOfLongitudeString(myList);

            // A negative index means that column was not found.
            if (indexOfLatitude > -1 && indexOfLongitude > -1)
            {
                try
                {

                    if (File.Exists(Path.ChangeExtension(filename, ".dbf")))
                    { File.Delete(Path.ChangeExtension(filename, ".dbf")); }

                    // The .dbf path is derived from filename, so out.shp writes out.dbf next to
                    // it.
                    IntPtr dbfHandle = ShapeLib.DBFCreate(Path.ChangeExtension(filename, ".dbf"));
                    if (dbfHandle.Equals(IntPtr.Zero))
                    {
                        MessageBox.Show("Error:  Unable to create dbf for {0}!", filename);
                        return;
                    }

                    List<bool> isBoolList = new List<bool>(dataTable.Columns.Count);
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                    {
                        isBoolList.Add(false);
                    }
                    int tempInt = 0;
                    for (int rowNum = 0; rowNum < dataTable.Rows.Count; rowNum++)
                    {
                        for (int colNum = 0; colNum < dataTable.Columns.Count; colNum++)
                        {
                            if (!int.TryParse(dataTable.Rows[rowNum][colNum].ToString(), out tempInt))
                            {
                                isBoolList[colNum] = true;
                            }
                        }
                    }

                    for (int colNum = 0; colNum < dataTable.Columns.Count; colNum++)
                    {
                        // Field definitions by column type: a double becomes a numeric field 8
                        // wide with 6 decimals, an int a numeric field 6 wide with no decimals,
                        // and a string a 20-character text field. Columns of any other type get no
                        // field.
                        switch (dataTable.Columns[colNum].DataType.ToString())
                        {
                            case "System.Double":
                                ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dataTable.Columns[colNum].ColumnName),
                                                     ShapeLib.DBFFieldType.
                                                                            FTDouble, 8, 6);
                                break;
                            case "System.Int32":
                                ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dataTable.Columns[colNum].ColumnName),
                                                     ShapeLib.DBFFieldType.
                                                                            FTDouble, 6, 0);
                                break;
                            case "System.String":
                                ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dataTable.Columns[colNum].ColumnName),
                                                     ShapeLib.DBFFieldType.
                                                         FTString, 20,
                                                     0);
                                break;
                        }
                    }

                    for (int rowNum = 0; rowNum < dataTable.Rows.Count; rowNum++)
                    {
                        // fieldNum advances only when a value is written, so it stays aligned with
                        // the fields added above when some columns were skipped. Columns of types
                        // string, DateTime and double give fields 0 and 1, and the double lands in
                        // field 1.
                        int fieldNum = 0;
                        for (int colNum = 0; colNum < dataTable.Columns.Count; colNum++)
                        {
                            switch (dataTable.Columns[colNum].DataType.ToString())
                            {
                                case "System.Double":
                                    ShapeLib.DBFWriteDoubleAttribute(dbfHandle, rowNum, fieldNum++,
                                                                     Convert.ToDouble(dataTable.Rows[rowNum][colNum]));
                                    break;
                                case "System.Int32":
                                    ShapeLib.DBFWriteIntegerAttribute(dbfHandle, rowNum, fieldNum++, Convert.ToInt32(dataTable.Rows[rowNum][colNum]));
                                    break;
                                case "System.String":
                                    ShapeLib.DBFWriteStringAttribute(dbfHandle, rowNum, fieldNum++,
                                                                     dataTable.Rows[rowNum][colNum].ToString());
                                    break;
                            }
                        }
                    }
                    ShapeLib.DBFClose(dbfHandle);

                    if (File.Exists(filename))
                    { File.Delete(filename); }

                    // The .shp is created only after the .dbf has been written and closed.
                    IntPtr shpHandle = ShapeLib.SHPCreate(filename, ShapeLib.ShapeType.Point);
                    if (shpHandle.Equals(IntPtr.Zero))
                    {
                        MessageBox.Show("Error:  Unable to create shp for {0}!", filename);
                        return;
                    }
                    // Rows are written in table order, so shape n and .dbf record n describe the
                    // same row.
                    for (int rowNum = 0; rowNum < dataTable.Rows.Count; rowNum++)
                    {
                        const int numVertices = 1;
                        // 1 is the shapefile code for a Point shape, used through the cast below.
                        const int point = 1;
                        double[] x = { Convert.ToDouble(dataTable.Rows[rowNum][indexOfLongitude]) };
                        double[] y = { Convert.ToDouble(dataTable.Rows[rowNum][indexOfLatitude]) };
                        double[] z = { 0.0 };
                        IntPtr vShape = ShapeLib.SHPCreateSimpleObject((ShapeLib.ShapeType)point,
                                                                       numVertices, x, y, z);
                        // Shape index -1 makes ShapeLib append a new record.
                        ShapeLib.SHPWriteObject(shpHandle, -1, vShape);
                        // Each object was allocated by the native library and is destroyed right
                        // after it is written.
                        ShapeLib.SHPDestroyObject(vShape);
                    }
                    ShapeLib.SHPClose(shpHandle);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                MessageBox.Show("It appears my brain is not smart enough to figure out where the geographic " +
                    "coordinates are in this data. Without those I can't create a SHP file. Sorry!");
            }
        }

        /// <summary>
        /// Writes each entry as a single point, using only the first point of its list. The .dbf
        /// gets NUM (the 1-based position), NAME (the key cut to 25 characters), and LON and LAT
        /// (that point's X and Y). Returns false only when the .shp cannot be created; an entry
        /// with an empty point list throws.
        /// </summary>
        public static bool WritePoints(string filename, List<KeyValuePair<string, List<Point>>> listOfGeometries)
        {
            ShapeLib.ShapeType shpType = ShapeLib.ShapeType.Point;
            IntPtr shpHandle = ShapeLib.SHPCreate(filename, shpType);
            if (shpHandle.Equals(IntPtr.Zero))
            {
                MessageBox.Show("Could not create {0}.shp\nProbable cause: File is in use");
                return false;
            }

            // Only element 0 of these arrays is ever filled and used, as each shape has exactly
            // one vertex.
            double[] geoms_x = new double[listOfGeometries.Count];
            double[] geoms_y = new double[listOfGeometries.Count];
            IntPtr dbfHandle = IntPtr.Zero;
            // Create DBF file
            dbfHandle = ShapeLib.DBFCreate(filename);
            // LON and LAT are numeric fields 10 wide with 10 decimals.
            int length = 10, decimals = 10;
            ShapeLib.DBFAddField(dbfHandle, "NUM", ShapeLib.DBFFieldType.FTInteger, 16, 0);
            ShapeLib.DBFAddField(dbfHandle, "NAME", ShapeLib.DBFFieldType.FTString, 25, 0);
            ShapeLib.DBFAddField(dbfHandle, "LON", ShapeLib.DBFFieldType.FTDouble, length, decimals);
            ShapeLib.DBFAddField(dbfHandle, "LAT", ShapeLib.DBFFieldType.FTDouble, length, decimals);

            for (int item = 0; item < listOfGeometries.Count; item++)
            {
                geoms_x[0] = listOfGeometries[item].Value[0].X;
                geoms_y[0] = listOfGeometries[item].Value[0].Y;

                // One vertex with no parts and item as the shape id; .shp record item pairs with
                // .dbf record item.
                IntPtr shpObj = ShapeLib.SHPCreateObject(shpType, item, 0, null, null, 1, geoms_x, geoms_y, null, null);
                ShapeLib.SHPWriteObject(shpHandle, item, shpObj);
                ShapeLib.SHPDestroyObject(shpObj);



                ShapeLib.DBFWriteIntegerAttribute(dbfHandle, item, 0, (item + 1));
                ShapeLib.DBFWriteStringAttribute(dbfHandle, item, 1, ShortenString(listOfGeometries[item].Key, 25));

                ShapeLib.DBFWriteDoubleAttribute(dbfHandle, item, 2, listOfGeometries[item].Value[0].X);
                ShapeLib.DBFWriteDoubleAttribute(dbfHandle, item, 3, listOfGeometries[item].Value[0].Y);

            }

            ShapeLib.SHPClose(shpHandle);
            ShapeLib.DBFClose(dbfHandle);

            return true;
        }

        /// <summary>
        /// Writes each entry as a polyline through all of its points in order, with z set to 0, and
        /// a .dbf with NUM and NAME fields. Returns false if either file cannot be created, closing
        /// the .shp in the second case.
        /// </summary>
        public static bool WriteLine(string filename, List<KeyValuePair<string, List<Point>>> listOfGeometries)
        {

            ShapeLib.ShapeType shpType = ShapeLib.ShapeType.PolyLine;
            IntPtr shpHandle = ShapeLib.SHPCreate(filename, shpType);
            if (shpHandle.Equals(IntPtr.Zero))
            {
                MessageBox.Show("Could not create {0}.shp\nProbable cause: File is in use");
                return false;
            }

            IntPtr dbfHandle = IntPtr.Zero;
            dbfHandle = ShapeLib.DBFCreate(filename);
            if (dbfHandle.Equals(IntPtr.Zero))
            {
                MessageBox.Show("Error: Unable to create .dbf for " + filename);
                ShapeLib.SHPClose(shpHandle);
                return false;
            }

            for (int item = 0; item < listOfGeometries.Count; item++)
            {
                int length = listOfGeometries[item].Value.Count;
                double[] geoms_x = new double[length];
                double[] geoms_y = new double[length];
                for (int i = 0; i < length; i++)
                {
                    geoms_x[i] = listOfGeometries[item].Value[i].X;
                    geoms_y[i] = listOfGeometries[item].Value[i].Y;
                }

                // A new zero-filled array supplies the z value for every vertex.
                IntPtr shpObj = ShapeLib.SHPCreateSimpleObject(shpType, length, geoms_x, geoms_y, new double[length]);


                ShapeLib.SHPWriteObject(shpHandle, item, shpObj);
                ShapeLib.SHPDestroyObject(shpObj);

                // The fields are added while handling the first entry, so an empty list gives a
                // .dbf with no fields. NUM is written as 1 for every record, unlike in
                // WritePoints.
                if (item == 0)
                {
                    ShapeLib.DBFAddField(dbfHandle, "NUM", ShapeLib.DBFFieldType.FTInteger, 16, 0);
                    ShapeLib.DBFAddField(dbfHandle, "NAME", ShapeLib.DBFFieldType.FTString, 25, 0);
                }
                string text = listOfGeometries[item].Key;
                ShapeLib.DBFWriteIntegerAttribute(dbfHandle, item, 0, 1);
                // Keys longer than the 25-character NAME field keep only their first 25
                // characters.
                if (text.Length > 25)
                {
                    text = text.Substring(0, 25);
                }

                ShapeLib.DBFWriteStringAttribute(dbfHandle, item, 1, text);
            }

            ShapeLib.SHPClose(shpHandle);
            ShapeLib.DBFClose(dbfHandle);

            return true;
        }

        /// <summary>
        /// Same layout and return values as WriteLine, but each entry becomes a polygon with a
        /// single ring.
        /// </summary>
        public static bool WritePolygon(string filename, List<KeyValuePair<string, List<Point>>> listOfGeometries)
        {

            ShapeLib.ShapeType shpType = ShapeLib.ShapeType.Polygon;
            IntPtr shpHandle = ShapeLib.SHPCreate(filename, shpType);
            if (shpHandle.Equals(IntPtr.Zero))
            {
                MessageBox.Show("Could not create {0}.shp\nProbable cause: File is in use");
                return false;
            }

            IntPtr dbfHandle = IntPtr.Zero;
            dbfHandle = ShapeLib.DBFCreate(filename);
            if (dbfHandle.Equals(IntPtr.Zero))
            {
                MessageBox.Show("Error: Unable to create .dbf for " + filename);
                ShapeLib.SHPClose(shpHandle);
                return false;
            }

            for (int item = 0; item < listOfGeometries.Count; item++)
            {
                // One slot more than the input, so the ring can be closed: four input points give
                // five vertices, the last a copy of the first. Input that already repeats its
                // first point ends with that point twice.
                int length = listOfGeometries[item].Value.Count + 1;
                double[] geoms_x = new double[length];
                double[] geoms_y = new double[length];
                for (int i = 0; i < length - 1; i++)
                {
                    geoms_x[i] = listOfGeometries[item].Value[i].X;
                    geoms_y[i] = listOfGeometries[item].Value[i].Y;
                }

                // Add first point to end to close polygon
                geoms_x[length - 1] = listOfGeometries[item].Value[0].X;
                geoms_y[length - 1] = listOfGeometries[item].Value[0].Y;

                IntPtr shpObj = ShapeLib.SHPCreateSimpleObject(shpType, length, geoms_x, geoms_y, new double[length]);


                ShapeLib.SHPWriteObject(shpHandle, item, shpObj);
                ShapeLib.SHPDestroyObject(shpObj);

                if (item == 0)
                {
                    ShapeLib.DBFAddField(dbfHandle, "NUM", ShapeLib.DBFFieldType.FTInteger, 16, 0);
                    ShapeLib.DBFAddField(dbfHandle, "NAME", ShapeLib.DBFFieldType.FTString, 25, 0);
                }
                string text = listOfGeometries[item].Key;
                ShapeLib.DBFWriteIntegerAttribute(dbfHandle, item, 0, 1);
                if (text.Length > 25)
                {
                    text = text.Substring(0, 25);
                }

                ShapeLib.DBFWriteStringAttribute(dbfHandle, item, 1, text);
            }

            ShapeLib.SHPClose(shpHandle);
            ShapeLib.DBFClose(dbfHandle);

            return true;
        }

        /// <summary>
        /// Cuts text to at most maxLength characters; shorter text is returned unchanged.
        /// </summary>
        private static string ShortenString(string text, int maxLength)
        {
            if (text.Length > maxLength)
            {
                return text.Substring(0, maxLength);
            }
            return text;
        }

        /// <summary>
        /// Returns the first vertex of every readable shape in the .shp, whatever its shape type,
        /// in file order. Shapes ShapeLib cannot read are skipped with no placeholder, so later
        /// indexes shift. The .dbf is opened and closed but never read.
        /// </summary>
        public static List<Point> ReadPoints(string filename)
        {
            var outList = new List<Point>();
            ShapeLib.ShapeType shpType = ShapeLib.ShapeType.Point;
            int numberOfShapes = -1;
            double[] bounds_min = new double[4];
            double[] bounds_max = new double[4];
            IntPtr shpHandle = ShapeLib.SHPOpen(filename, "rb");
            IntPtr dbfHandle = ShapeLib.DBFOpen(filename, "rb");

            // SHPGetInfo overwrites the starting count and type with the file's values.
            ShapeLib.SHPGetInfo(shpHandle, ref numberOfShapes, ref shpType, bounds_min, bounds_max);

            for (int shapeNum = 0; shapeNum < numberOfShapes; shapeNum++)
            {
                IntPtr psShape = ShapeLib.SHPReadObject(shpHandle, shapeNum);

                if (psShape != IntPtr.Zero)
                {
                    ShapeLib.SHPObject psCShape = new ShapeLib.SHPObject();
                    // The native SHPObject is copied into a managed instance; its padfX and padfY
                    // still point into native memory and are copied out next.
                    Marshal.PtrToStructure(psShape, psCShape);

                    double[] dfX = new double[psCShape.nVertices];
                    double[] dfY = new double[psCShape.nVertices];

                    Marshal.Copy(psCShape.padfX, dfX, 0, dfX.Length);
                    Marshal.Copy(psCShape.padfY, dfY, 0, dfY.Length);

                    // Only the first vertex is kept, so a line or multipoint contributes just its
                    // start.
                    outList.Add(new Point(dfX[0], dfY[0]));
                }
            }
            if (dbfHandle != IntPtr.Zero) ShapeLib.DBFClose(dbfHandle);
            if (shpHandle != IntPtr.Zero) ShapeLib.SHPClose(shpHandle);
            return outList;
        }

        /// <summary>
        /// Reads the .prj next to filename and reports a zone only for a transverse Mercator
        /// projection on one of the four listed geographic systems. The default result, IsUtm false
        /// with zone -1 and S, comes back when there is no .prj, when it fails to parse, when it is
        /// not a projected system, or when any test below fails.
        /// </summary>
        public static UtmZoneDetails TryParseUtmDetails(string filename)
        {
            UtmZoneDetails retVal = new UtmZoneDetails() { IsUtm = false, UtmNs = "S", UtmZone = -1 };
            int utmZoneNum = -1;
            string utmNorthSouth = "N";
            bool projectionFound = false;

            string projectionFile = Path.ChangeExtension(filename, ".prj");
            if (File.Exists(projectionFile))
            {
                string esriProjection = File.ReadAllText(projectionFile);

                ProjectedCoordinateSystem projectedCoordinateSystem = null;
                try
                {
                    // ProjNet parses the WKT text; a purely geographic system fails the cast and
                    // leaves the value null.
                    IInfo coorSys = ProjNet.IO.CoordinateSystems.CoordinateSystemWktReader.Parse(esriProjection);
                    projectedCoordinateSystem = coorSys as ProjectedCoordinateSystem;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("There was a problem reading the projection information associated with this shapefile." + Environment.NewLine + Environment.NewLine +
                                    "The error was:" + Environment.NewLine + Environment.NewLine + ex.Message);
                }
                if (projectedCoordinateSystem != null)
                {
                    // Names are compared upper-cased, so gcs_wgs_1984 matches as well.
                    switch (projectedCoordinateSystem.GeographicCoordinateSystem.Name.ToUpperInvariant())
                    {
                        case ("GDA94"):
                        case ("GCS_WGS_1984"):
                        case ("WGS84_/_GEOGRAPHIC"):
                        case ("GCS_GEOGRAPHIC COORDINATE SYSTEM"):
                            switch (projectedCoordinateSystem.Projection.ClassName.ToUpperInvariant())
                            {
                                case ("TRANSVERSE_MERCATOR"):
                                    // An EPSG authority lets UnitConversions derive both zone and
                                    // hemisphere from the code.
                                    if (projectedCoordinateSystem.Authority.ToUpperInvariant() == "EPSG")
                                    {
                                        //GDA 94 EPSG
                                        utmZoneNum = UnitConversions.GetUtmZoneFromSRID((int)projectedCoordinateSystem.AuthorityCode);
                                        utmNorthSouth = UnitConversions.GetUtmNSFromSRID((int)projectedCoordinateSystem.AuthorityCode);
                                        projectionFound = true;
                                    }
                                    else if (projectedCoordinateSystem.Authority.Length == 0)
                                    {
                                        // Without an authority, the hemisphere comes from the
                                        // false northing: exactly 10,000,000 m, the UTM offset for
                                        // the southern hemisphere, means S, and anything else
                                        // means N.
                                        ProjectionParameter falseNorthing = projectedCoordinateSystem.Projection.GetParameter("false_northing");

                                        if (falseNorthing.Value == 10000000)
                                        {
                                            utmNorthSouth = "S";
                                        }
                                        else
                                        {
                                            utmNorthSouth = "N";

                                        }

                                        ProjectionParameter cenMerid = projectedCoordinateSystem.Projection.GetParameter("central_meridian");
                                        // The zone comes from the central meridian, rounded half
                                        // away from zero. 153 gives 25.5, which rounds to 26, so
                                        // zone 56. -3 gives -0.5, which rounds to -1, so 31 - 1 =
                                        // 30. 3 gives 0.5, which rounds to 1, so 30 + 1 = 31.
                                        utmZoneNum = cenMerid.Value > 0 ? 30 + (int)Math.Round(cenMerid.Value / 6.0, 0, MidpointRounding.AwayFromZero) : 31 + (int)Math.Round(cenMerid.Value / 6.0, 0, MidpointRounding.AwayFromZero);
                                        projectionFound = true;
                                    }
                                    else
                                    {
                                        // An unknown authority shows a message and returns the
                                        // default result at once.
                                        MessageBox.Show("Unable to determine UTM Zone. Please report this error to VeltaNo.com");
                                        return retVal;
                                    }

                                    break;
                            }

                            break;
                    }
                }
            }
            if (projectionFound)
            {
                retVal = new UtmZoneDetails()
                {
                    IsUtm = true,
                    UtmNs = utmNorthSouth,
                    UtmZone = utmZoneNum
                };
            }
            return retVal;
        }

        /// <summary>
        /// Reads the polygons and attaches the .dbf attributes of their source shape as pairs of
        /// column name and value text. A polygon's Id is the index of the shape it came from, so
        /// several outer rings of one shape read the same row. On a read error the list is empty
        /// and the error text is passed on; utmZoneString is updated as in
        /// GetPolygonsFromShapefile.
        /// </summary>
        public static Tuple<string, List<Polygon>> GetPolygonsAndAttributesFromShapefile(string filename, ref string utmZoneString)
        {
            var polyTuple = GetPolygonsFromShapefile(filename, ref utmZoneString);


            var retList = new List<Polygon>();

            var errorString = polyTuple.Item1;

            if (string.IsNullOrEmpty(errorString))
            {
                var dbfTable = ImportDatatableFromShapeFileDbfFile(filename);
                var columnCount = dbfTable.Columns.Count;

                var controlRow = 0;

                foreach (var poly in polyTuple.Item2)
                {
                    // With no columns, as when the .dbf could not be read and an empty table came
                    // back, no row is looked up and Attributes stays empty.
                    var row = columnCount > 0 ? dbfTable.Rows[poly.Id] : null;
                    poly.Attributes = new List<Tuple<string, string>>();
                    for (int i = 0; i < columnCount; i++)
                    {
                        poly.Attributes.Add(new Tuple<string, string>(dbfTable.Columns[i].ColumnName, row[i].ToString()));
                    }
                    retList.Add(poly);
                    controlRow ++;
                }
            }

            return new Tuple<string, List<Polygon>>(errorString, retList);
        }

        /// <summary>
        /// Returns the polygons of a polygon shapefile in UTM, with any error text in Item1. Each
        /// clockwise ring starts a new Polygon, and each following counter-clockwise ring becomes a
        /// hole of the last one, as shapefiles store outer rings clockwise. utmZoneString is both
        /// input and output: it is read only when the .prj gives no zone, and on success it holds
        /// the zone used, such as 56S.
        /// </summary>
        public static Tuple<string, List<Polygon>> GetPolygonsFromShapefile(string filename, ref string utmZoneString)
        {
            string errorString = string.Empty;
            var outList = new List<Polygon>();

            var structuredRings = GetAllStructuredRings(filename);
            errorString = structuredRings.Item1;
            // On a read error the projection is not examined and utmZoneString is left as it was.
            if (string.IsNullOrEmpty(errorString))
            {
                // Try and determine projection
                UtmZoneDetails utmZoneDetails = TryParseUtmDetails(filename);
                int utmZone = -1;
                string utmNS = string.Empty;
                if (utmZoneDetails.IsUtm)
                {
                    utmZone = utmZoneDetails.UtmZone;
                    utmNS = utmZoneDetails.UtmNs;
                    // With a UTM .prj, the coordinates are already in that zone and are kept as
                    // they are.
                    utmZoneString = string.Concat(utmZoneDetails.UtmZone, utmZoneDetails.UtmNs);
                }
                else
                {
                    // The caller's hint: 55S and 55s both give zone 55 south. The part before the
                    // letter must be an integer, or int.Parse throws.
                    if (utmZoneString.ToUpper().EndsWith("N"))
                    {
                        utmNS = "N";
                        utmZone = int.Parse(utmZoneString.Substring(0, utmZoneString.Length - 1));
                    }
                    else if (utmZoneString.ToUpper().EndsWith("S"))
                    {
                        utmNS = "S";
                        utmZone = int.Parse(utmZoneString.Substring(0, utmZoneString.Length - 1));
                    }
                    else
                    {
                        // Neither source gave a zone, so it comes from the first point of the
                        // first shape. That point's Y, read as latitude, gives N when above 0 and
                        // S otherwise, including 0. A file with no readable shape throws here.
                        utmZone = CoordsConvert.GetUtmZone(structuredRings.Item2[0][0][0]);
                        utmNS = structuredRings.Item2[0][0][0].Y > 0 ? "N" : "S";
                    }
                    utmZoneString = string.Concat(utmZone, utmNS);

                    // Points are converted from latitude and longitude to UTM in place, inside the
                    // lists that GetAllStructuredRings returned.
                    foreach (var outerList in structuredRings.Item2)
                    {
                        foreach (var innerList in outerList)
                        {
                            for (int i = 0; i < innerList.Count; i++)
                            {
                                var theLlPoint = innerList[i];
                                innerList[i] = CommonLib.HelperCode.CoordsConvert.ConvertLlToUtm(theLlPoint, utmZone);
                            }
                        }
                    }
                }
                // for each shape
                //  for each ring
                //   if winding is correct then it is the first polygon
                //   if winding is not correct then it is a inner list.

                int controlId = 0;
                foreach (var outerList in structuredRings.Item2)
                {
                    foreach (var ring in outerList)
                    {
                        // The file's first ring must be clockwise; a counter-clockwise ring with
                        // no polygon before it indexes outList at -1 and throws
                        // ArgumentOutOfRangeException.
                        if (PolygonMath.WindingIsClockwise(ring))
                        {
                            var poly = new Polygon(ring);
                            // controlId counts the shapes in the ring list, so it matches the .shp
                            // index only when every shape was read.
                            poly.Id = controlId;
                            poly.UtmNs = utmNS;
                            poly.UtmZone = utmZone;
                            outList.Add(poly);
                        }
                        else
                        {
                            // A hole is attached to the most recent outer polygon, even when that
                            // polygon came from an earlier shape.
                            outList[outList.Count - 1].AddInnerRing(new Polygon(ring));
                        }
                    }
                    controlId++;
                }
            }
            return new Tuple<string, List<Polygon>>(errorString, outList);
        }

        /// <summary>
        /// Splits each readable polygon shape into rings using its part start indexes. Item2 holds
        /// shapes, then rings, then points, in file order, with coordinates as stored in the file.
        /// A file of another type gives an error naming its type and an empty list. Any exception
        /// becomes "GetAllRings Error" text instead of being thrown, and the .shp handle is closed
        /// in every case.
        /// </summary>
        public static Tuple<string, List<List<List<Point>>>> GetAllStructuredRings(string filename)
        {
            string error = string.Empty;

            var retListList = new List<List<List<Point>>>();
            IntPtr shpHandle = IntPtr.Zero;


            try
            {
                int numberOfShapes = -1;
                double[] bounds_min = new double[4];
                double[] bounds_max = new double[4];
                ShapeLib.ShapeType shpType = ShapeLib.ShapeType.Polygon;
                shpHandle = ShapeLib.SHPOpen(filename, "rb");

                ShapeLib.SHPGetInfo(shpHandle, ref numberOfShapes, ref shpType, bounds_min, bounds_max);

                // Any reported type other than Polygon gives an error instead of data.
                if (shpType == ShapeLib.ShapeType.Polygon)
                {
                    for (int nShapeId = 0; nShapeId < numberOfShapes; nShapeId++)
                    {
                        IntPtr psShape = ShapeLib.SHPReadObject(shpHandle, nShapeId);


                        if (psShape != IntPtr.Zero)
                        {

                            ShapeLib.SHPObject psCShape = new ShapeLib.SHPObject();
                            Marshal.PtrToStructure(psShape, psCShape);


                            double[] dfX = new double[psCShape.nVertices];
                            double[] dfY = new double[psCShape.nVertices];

                            // Both coordinate arrays are copied out of native memory before the
                            // parts are split.
                            Marshal.Copy(psCShape.padfX, dfX, 0, psCShape.nVertices);
                            Marshal.Copy(psCShape.padfY, dfY, 0, psCShape.nVertices);

                            int[] paParts = new int[psCShape.nParts];
                            Marshal.Copy(psCShape.paPartStart, paParts, 0, psCShape.nParts);
                            // The paPartStart give the location in the vertices where a sub-polygon starts.
                            // If there is only one part this will be 0
                            var listOfRings = new List<List<Point>>(psCShape.nParts);

                            for (int j = 0; j < paParts.Length; j++)
                            {
                                // A part runs from its own start index up to the next part's
                                // start, and the last part runs to nVertices. With 10 vertices and
                                // starts {0, 6}, ring 0 holds vertices 0 to 5 and ring 1 holds
                                // vertices 6 to 9.
                                int loopStart = paParts[j];
                                int loopEnd;
                                if (j < paParts.Length - 1)
                                {
                                    loopEnd = paParts[j + 1];
                                }
                                else
                                {
                                    loopEnd = psCShape.nVertices;
                                }

                                var polyList = new List<Point>();

                                for (int counter = loopStart; counter < loopEnd; counter++)
                                {
                                    var drawPoint = new Point(dfX[counter], dfY[counter]);
                                    polyList.Add(drawPoint);
                                }

                                if (j == 0)
                                {
                                    listOfRings.Add(polyList);
                                }
                                else
                                {
                                    listOfRings.Add(polyList);
                                }
                            }
                            retListList.Add(listOfRings);
                        }
                    }
                }
                else
                {
                    error = "The shapefile must contain polygons. It's actual type is: " + shpType;
                }
            }
            catch (Exception ex)
            {
                error = "GetAllRings Error: " + ex.Message;
            }
            finally
            {
                // The handle is checked before closing, because the open call itself may be what
                // failed.
                if (shpHandle != IntPtr.Zero) ShapeLib.SHPClose(shpHandle);
            }

            return new Tuple<string, List<List<List<Point>>>>(error, retListList);
        }

        /// <summary>
        /// Builds Polygons directly from the .shp. The zone comes from the .prj, then from
        /// utmZoneString, then from the first vertex. When the .prj gives no zone, every vertex is
        /// read as longitude and latitude and converted with cCon. The first part of a shape is an
        /// outer polygon, and later parts are matched to it by containment, not by winding.
        /// </summary>
        public static List<Polygon> ImportZoneBoundariesFromShapeFile(string filename, ref string utmZoneString)
        {
            List<Polygon> extractedPolygons = new List<Polygon>();
            int numberOfShapes = -1;
            double[] bounds_min = new double[4];
            double[] bounds_max = new double[4];
            ShapeLib.ShapeType shpType = ShapeLib.ShapeType.Polygon;
            IntPtr shpHandle = ShapeLib.SHPOpen(filename, "rb");
            IntPtr dbfHandle = ShapeLib.DBFOpen(filename, "rb");

            ShapeLib.SHPGetInfo(shpHandle, ref numberOfShapes, ref shpType, bounds_min, bounds_max);

            int utmZone = -1;
            string utmNS = "N";
            string utmZoneString2 = "-1N";
            double lat = -1;
            double lon = -1;
            double yUtm = -1;
            double xUtm = -1;
            bool utmOk = false;
            // Try and read the PRJ if it exists
            string projectionFile = Path.ChangeExtension(filename, ".prj");
            if (File.Exists(projectionFile))
            {
                string esriProjection = File.ReadAllText(projectionFile);

                ProjectedCoordinateSystem projectedCoordinateSystem = null;
                try
                {
                    IInfo coorSys = ProjNet.IO.CoordinateSystems.CoordinateSystemWktReader.Parse(esriProjection);
                    projectedCoordinateSystem = coorSys as ProjectedCoordinateSystem;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("There was a problem reading the projection information associated with this shapefile." + Environment.NewLine + Environment.NewLine +
                                    "The error was:" + Environment.NewLine + Environment.NewLine + ex.Message);
                }
                if (projectedCoordinateSystem != null)
                {
                    switch (projectedCoordinateSystem.GeographicCoordinateSystem.Name.ToUpperInvariant())
                    {
                        case ("GDA94"):
                        case ("GCS_WGS_1984"):
                        case ("WGS84_/_GEOGRAPHIC"):
                        case ("GCS_GEOGRAPHIC COORDINATE SYSTEM"):
                        // An empty geographic system name is accepted here, unlike in
                        // TryParseUtmDetails.
                        case (""):
                            switch (projectedCoordinateSystem.Projection.ClassName.ToUpperInvariant())
                            {
                                case ("TRANSVERSE_MERCATOR"):
                                    if (projectedCoordinateSystem.Authority.ToUpperInvariant() == "EPSG")
                                    {
                                        //GDA 94 EPSG
                                        utmZone = UnitConversions.GetUtmZoneFromSRID((int)projectedCoordinateSystem.AuthorityCode);
                                        utmNS = UnitConversions.GetUtmNSFromSRID((int)projectedCoordinateSystem.AuthorityCode);
                                        // utmZoneString2 is what the caller finally gets back,
                                        // such as 56S.
                                        utmZoneString2 = utmZone + utmNS;
                                        utmOk = true;
                                    }
                                    else if (projectedCoordinateSystem.Authority.Length == 0)
                                    {
                                        ProjectionParameter falseNorthing = projectedCoordinateSystem.Projection.GetParameter("false_northing");

                                        if (falseNorthing.Value == 10000000)
                                        {
                                            utmNS = "S";
                                        }
                                        else
                                        {
                                            utmNS = "N";

                                        }

                                        ProjectionParameter cenMerid = projectedCoordinateSystem.Projection.GetParameter("central_meridian");
                                        utmZone = cenMerid.Value > 0 ? 30 + (int)Math.Round(cenMerid.Value / 6.0, 0, MidpointRounding.AwayFromZero) : 31 + (int)Math.Round(cenMerid.Value / 6.0, 0, MidpointRounding.AwayFromZero);
                                        utmZoneString2 = utmZone + utmNS;
                                        utmOk = true;

                                    }
                                    else
                                    { MessageBox.Show("Can't figure out wich zone it's mean to be in. Ask Dana to look at this"); }

                                    break;
                            }

                            break;
                    }
                }
            }

            // Used only when the .prj gave nothing. A hint such as 55S or 55N sets the hemisphere,
            // and a hint with no letter keeps N; what remains must parse as an integer. The hint
            // sets utmZone but not utmZoneString2.
            if (!utmOk && utmZoneString.Length > 0)
            {
                if (utmZoneString.ToUpper().EndsWith("N"))
                {
                    utmNS = "N";
                    utmZoneString = utmZoneString.Substring(0, utmZoneString.Length - 1);
                }
                else if (utmZoneString.ToUpper().EndsWith("S"))
                {
                    utmNS = "S";
                    utmZoneString = utmZoneString.Substring(0, utmZoneString.Length - 1);
                }
                utmZone = Int32.Parse(utmZoneString);
            }

            // Each shape's polygons are gathered in list first, so holes are matched only within
            // their own shape.
            for (int nShapeId = 0; nShapeId < numberOfShapes; nShapeId++)
            {
                var list = new List<Polygon>();
                IntPtr psShape = ShapeLib.SHPReadObject(shpHandle, nShapeId);


                if (psShape != IntPtr.Zero)
                {
                    ShapeLib.SHPObject psCShape = new ShapeLib.SHPObject();
                    Marshal.PtrToStructure(psShape, psCShape);


                    double[] dfX = new double[psCShape.nVertices];
                    double[] dfY = new double[psCShape.nVertices];

                    Marshal.Copy(psCShape.padfX, dfX, 0, psCShape.nVertices);
                    Marshal.Copy(psCShape.padfY, dfY, 0, psCShape.nVertices);

                    int[] paParts = new int[psCShape.nParts];
                    // The part start indexes are copied out alongside the vertices.
                    Marshal.Copy(psCShape.paPartStart, paParts, 0, psCShape.nParts);

                    // The paPartStart give the location in the vertices where a sub-polygon starts.
                    // If there is only one part this will be 0

                    for (int j = 0; j < paParts.Length; j++)
                    {
                        int loopStart = paParts[j];
                        int loopEnd;
                        if (j < paParts.Length - 1)
                        {
                            loopEnd = paParts[j + 1];
                        }
                        else
                        {
                            loopEnd = psCShape.nVertices;
                        }

                        var polyList = new List<Point>();

                        for (int counter = loopStart; counter < loopEnd; counter++)
                        {
                            // With a zone from the .prj, the stored values pass through unchanged
                            // as easting X and northing Y.
                            yUtm = dfY[counter];
                            xUtm = dfX[counter];
                            if (!utmOk)
                            {
                                lon = dfX[counter];
                                lat = dfY[counter];

                                // Zone and hemisphere come from the first vertex only when nothing
                                // else set them; after that they stay fixed for every later vertex
                                // of every shape.
                                if (utmZone < 0)
                                {
                                    utmZone = cCon.iGetUtmZone(lat, lon);
                                    if (lat < 0)
                                    {
                                        utmNS = "S";
                                    }
                                    else
                                    {
                                        utmNS = "N";
                                    }
                                    utmZoneString2 = utmZone + utmNS;
                                }


                                // cCon converts using the zone string in utmZoneString2, which is
                                // passed by reference.
                                cCon.iLatLon2UTM(lat, lon, ref yUtm, ref xUtm, ref utmZoneString2);
                            }
                            var drawPoint = new Point(xUtm, yUtm);
                            polyList.Add(drawPoint);
                        }


                        // The first part of a shape becomes an outer polygon whose Id is the
                        // native shape id.
                        if (j == 0)
                        {
                            Polygon extracedPolygon = new Polygon(polyList);
                            extracedPolygon.Id = psCShape.nShapeId;
                            extracedPolygon.UtmZone = utmZone;
                            extracedPolygon.UtmNs = utmNS;
                            list.Add(extracedPolygon);
                        }
                        else
                        {
                            // A later part becomes a hole of the first polygon in this shape whose
                            // boundary holds all its points. Otherwise it becomes a further
                            // polygon with the same Id, so one shape can yield several polygons.
                            bool found = false;
                            foreach (var poly in list)
                            {
                                {
                                    // if the polyline fits inside the boundary of this polygon then add it in
                                    if (PolygonMath.BoundaryContainsAllPoints(poly.PolyCoords, polyList))
                                    {
                                        poly.AddInnerRing(new Polygon(polyList));
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            if (!found)
                            {
                                Polygon extracedPolygon = new Polygon(polyList);
                                extracedPolygon.Id = psCShape.nShapeId;
                                extracedPolygon.UtmZone = utmZone;
                                extracedPolygon.UtmNs = utmNS;

                                list.Add(extracedPolygon);
                            }
                        }
                    }
                }


                // A shape that fails to read adds nothing to the result.
                extractedPolygons.AddRange(list);
            }

            if (dbfHandle != IntPtr.Zero) ShapeLib.DBFClose(dbfHandle);
            if (shpHandle != IntPtr.Zero) ShapeLib.SHPClose(shpHandle);
            // The caller's string is overwritten with utmZoneString2, for example 56S taken from
            // the .prj or from the first vertex.
            utmZoneString = utmZoneString2;
            return extractedPolygons;
        }

        /// <summary>
        /// Accepts either the .shp or the .dbf path; a .shp extension, in any letter case, is
        /// swapped for .dbf. Read errors are shown with their stack trace, and an empty DataTable
        /// with no columns is returned.
        /// </summary>
        public static DataTable ImportDatatableFromShapeFileDbfFile(string filename)
        {
            if (Path.GetExtension(filename).ToLowerInvariant() == ".shp")
            {
                filename = Path.ChangeExtension(filename, ".dbf");
            }
            var dt = new DataTable();
            try
            {
                dt = ParseDBF.ReadDBF(filename);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\r\r" + exception.StackTrace, "Exception!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return dt;
        }

        /// <summary>
        /// A single converter shared by the exports and by ImportZoneBoundariesFromShapeFile.
        /// </summary>
        static CoordinateConversion cCon = new CoordinateConversion();
        /// <summary>
        /// The zone string that both CreateSHP overloads read for every vertex; each public export
        /// sets it first.
        /// </summary>
        static string UtmZone = string.Empty;

        /// <summary>
        /// Writes each polyline as one PolyLine shape, converting every vertex from UTM in the
        /// current UtmZone, with no z values. If the .shp cannot be created, it returns without any
        /// message.
        /// </summary>
        private static void CreateSHP(string filename, List<List<Point>> polylines)
        {
            ShapeLib.ShapeType shpType = ShapeLib.ShapeType.PolyLine;

            IntPtr shpHandle = ShapeLib.SHPCreate(filename, shpType);
            if (shpHandle.Equals(IntPtr.Zero))
            {
                return;
            }

            for (int polylineNum = 0; polylineNum < polylines.Count; polylineNum++)
            {
                var polyline = polylines[polylineNum];

                double[] x = new double[polyline.Count];
                double[] y = new double[polyline.Count];

                // X and Y receive each converted vertex by reference and are copied into the
                // arrays at once.
                double X = 0;
                double Y = 0;
                for (int i = 0; i < polyline.Count; i++)
                {
                    // Convert back into Lat lon from UTM
                    cCon.iUTM2LatLon(polyline[i].Y, polyline[i].X, UtmZone, ref Y, ref X);
                    x[i] = X;
                    y[i] = Y;
                }

                IntPtr shpObj = ShapeLib.SHPCreateSimpleObject(shpType, polyline.Count, x, y, null);

                // Index -1 appends, so the shape order matches the list order and the ID numbers
                // from CreateDBFSimple.
                ShapeLib.SHPWriteObject(shpHandle, -1, shpObj);
                ShapeLib.SHPDestroyObject(shpObj);
            }
            ShapeLib.SHPClose(shpHandle);
        }

        /// <summary>
        /// Writes each Polygon as one Polygon shape whose parts are the outer ring followed by
        /// every inner ring, all as Ring parts in one vertex list. Each ring is closed by repeating
        /// its first point when needed. An unclosed 4-point outer ring and a 3-point hole give 5 +
        /// 4 = 9 vertices with part starts {0, 5}. A polygon or ring with no points throws.
        /// </summary>
        private static void CreateSHP(string filename, List<Polygon> polygons)
        {
            ShapeLib.ShapeType shpType = ShapeLib.ShapeType.Polygon;

            IntPtr shpHandle = ShapeLib.SHPCreate(filename, shpType);
            if (shpHandle.Equals(IntPtr.Zero))
            {
                return;
            }

            for (int polyNum = 0; polyNum < polygons.Count; polyNum++)
            {
                List<Point> polyCoords = new List<Point>();
                List<int> partStartIndicies = new List<int>();
                List<ShapeLib.PartType> partTypes = new List<ShapeLib.PartType>();

                partStartIndicies.Add(0);
                partTypes.Add(ShapeLib.PartType.Ring);

                for (int i = 0; i < polygons[polyNum].PolyCoords.Count; i++)
                {
                    polyCoords.Add(polygons[polyNum].PolyCoords[i]);
                }
                // Point is a struct, so != compares coordinates, not references.
                if (polyCoords[0] != polyCoords[polyCoords.Count - 1])
                {
                    polyCoords.Add(polyCoords[0]);
                }

                foreach (Polygon innerRing in polygons[polyNum].InnerRings)
                {
                    var ringCoords = new List<Point>();
                    // A hole starts right after the vertices collected so far.
                    partStartIndicies.Add(polyCoords.Count);
                    partTypes.Add(ShapeLib.PartType.Ring);

                    for (int i = 0; i < innerRing.PolyCoords.Count; i++)
                    {
                        ringCoords.Add(innerRing.PolyCoords[i]);
                    }
                    if (ringCoords[0] != ringCoords[ringCoords.Count - 1])
                    {
                        ringCoords.Add(ringCoords[0]);
                    }
                    polyCoords.AddRange(ringCoords);
                }

                double[] x = new double[polyCoords.Count];
                double[] y = new double[polyCoords.Count];

                double X = 0;
                double Y = 0;
                for (int i = 0; i < polyCoords.Count; i++)
                {
                    // Convert back into Lat lon from UTM
                    cCon.iUTM2LatLon(polyCoords[i].Y, polyCoords[i].X, UtmZone, ref Y, ref X);
                    x[i] = X;
                    y[i] = Y;
                }

                // The part count is the number of holes plus one. The Polygon Id is passed as the
                // shape id, but the write below appends with -1, so the file order follows the
                // list order.
                IntPtr shpObj = ShapeLib.SHPCreateObject(shpType, polygons[polyNum].Id, (polygons[polyNum].InnerRings.Count + 1), partStartIndicies.ToArray(), partTypes.ToArray(), polyCoords.Count, x, y, null, null);

                ShapeLib.SHPWriteObject(shpHandle, -1, shpObj);
                ShapeLib.SHPDestroyObject(shpObj);
            }
            ShapeLib.SHPClose(shpHandle);
        }

        /// <summary>
        /// Writes RATE, two area fields and ID for each polygon. RATE holds Value. The area fields
        /// hold NetArea divided by 10,000, and that result divided by 0.404685642, the hectares in
        /// an acre: 40,468.5642 gives 4.04685642 and 10.0. ID is the list position.
        /// </summary>
        private static void CreateDBF(string filename, List<Polygon> polygons)
        {
            Console.WriteLine("\n*****Creating dbf*****\n");
            IntPtr dbfHandle = ShapeLib.DBFCreate(filename);
            if (dbfHandle.Equals(IntPtr.Zero))
            {
                Console.WriteLine("Error:  Unable to create {0}.dbf!", filename);
                return;
            }
            // Add DBF Fields
            ShapeLib.DBFAddField(dbfHandle, "RATE", ShapeLib.DBFFieldType.FTDouble, 8, 4);
            ShapeLib.DBFAddField(dbfHandle, "AGIS_AREA_", ShapeLib.DBFFieldType.FTDouble, 8, 4);
            ShapeLib.DBFAddField(dbfHandle, "AGIS_AREA0", ShapeLib.DBFFieldType.FTDouble, 8, 4);
            ShapeLib.DBFAddField(dbfHandle, "ID", ShapeLib.DBFFieldType.FTInteger, 3, 0);

            int shapeId = 0;
            for (int i = 0; i < polygons.Count; i++)
            {
                int j = 0;
                ShapeLib.DBFWriteDoubleAttribute(dbfHandle, shapeId, j++, polygons[i].Value);
                ShapeLib.DBFWriteDoubleAttribute(dbfHandle, shapeId, j++, polygons[i].NetArea / 10000.0);
                ShapeLib.DBFWriteDoubleAttribute(dbfHandle, shapeId, j++, (polygons[i].NetArea / 10000.0) / 0.404685642);
                ShapeLib.DBFWriteIntegerAttribute(dbfHandle, shapeId, j++, shapeId);
                shapeId++;
            }
            ShapeLib.DBFClose(dbfHandle);
        }

        /// <summary>
        /// Writes a .dbf with only an ID field, numbered 0 to numberOfShapes - 1; a field 3 wide
        /// holds values up to 999.
        /// </summary>
        private static void CreateDBFSimple(string filename, int numberOfShapes)
        {
            Console.WriteLine("\n*****Creating dbf*****\n");
            IntPtr dbfHandle = ShapeLib.DBFCreate(filename);
            if (dbfHandle.Equals(IntPtr.Zero))
            {
                Console.WriteLine("Error:  Unable to create {0}.dbf!", filename);
                return;
            }

            ShapeLib.DBFAddField(dbfHandle, "ID", ShapeLib.DBFFieldType.FTInteger, 3, 0);

            int shapeId = 0;
            for (int i = 0; i < numberOfShapes; i++)
            {
                int j = 0;
                ShapeLib.DBFWriteIntegerAttribute(dbfHandle, shapeId, j++, shapeId);
                shapeId++;
            }
            ShapeLib.DBFClose(dbfHandle);
        }

        private static void CreateDBF(string filename, List<Polygon> polygons, DataTable dbfTable)
        {
            Console.WriteLine("\n*****Creating dbf*****\n");
            IntPtr dbfHandle = ShapeLib.DBFCreate(filename);

            if (dbfHandle.Equals(IntPtr.Zero))
            {
                Console.WriteLine("Error:  Unable to create {0}.dbf!", filename);
                return;
            }

            List<bool> isBoolList = new List<bool>(dbfTable.Columns.Count);
            for (int i = 0; i < dbfTable.Columns.Count; i++)
            {
                isBoolList.Add(false);
            }
            int tempInt = 0;
            for (int rowNum = 0; rowNum < dbfTable.Rows.Count; rowNum++)
            {
                for (int colNum = 0; colNum < dbfTable.Columns.Count; colNum++)
                {
                    if (!int.TryParse(dbfTable.Rows[rowNum][colNum].ToString(), out tempInt))
                    {
                        isBoolList[colNum] = true;
                    }
                }
            }

            // Add DBF Fields
            for (int colNum = 0; colNum < dbfTable.Columns.Count; colNum++)
            {


                if (isBoolList[colNum])
                {
                    ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dbfTable.Columns[colNum].ColumnName), ShapeLib.DBFFieldType.FTDouble, 8, 4);
                }
                else
                {
                    ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dbfTable.Columns[colNum].ColumnName), ShapeLib.DBFFieldType.FTDouble, 6, 0);
                }
            }
            // ID comes after the table fields, so its field index equals the table's column count.
            ShapeLib.DBFAddField(dbfHandle, "ID", ShapeLib.DBFFieldType.FTInteger, 3, 0);

            int shapeId = 0;
            for (int polyNum = 0; polyNum < polygons.Count; polyNum++)
            {
                int columnNum = 0;
                for (int colNum = 0; colNum < dbfTable.Columns.Count; colNum++)
                {
                    if (isBoolList[colNum])
                    {
                        ShapeLib.DBFWriteDoubleAttribute(dbfHandle, shapeId, columnNum++, Convert.ToDouble(dbfTable.Rows[polyNum][colNum]));
                    }
                    else
                    {
                        ShapeLib.DBFWriteDoubleAttribute(dbfHandle, shapeId, columnNum++, Convert.ToInt32(dbfTable.Rows[polyNum][colNum]));
                    }
                }
                // Records are numbered from 0 in polygon order.
                ShapeLib.DBFWriteIntegerAttribute(dbfHandle, shapeId, columnNum++, shapeId);
                shapeId++;
            }
            ShapeLib.DBFClose(dbfHandle);
        }

        /// <summary>
        /// Writes a .dbf straight from a typed table, one record per row and no ID column.
        /// Supported column types are string (50 characters, longer values cut), double (8 wide, 4
        /// decimals) and int (numeric, 6 wide, written as a double). Any other type throws while
        /// the fields are being defined.
        /// </summary>
        public static void ExportDataTableToDbf(string filename, DataTable dbfTable)
        {
            Console.WriteLine("\n*****Creating dbf*****\n");
            IntPtr dbfHandle = ShapeLib.DBFCreate(filename);

            if (dbfHandle.Equals(IntPtr.Zero))
            {
                Console.WriteLine("Error:  Unable to create {0}.dbf!", filename);
                return;
            }

            // Add DBF Fields
            for (int colNum = 0; colNum < dbfTable.Columns.Count; colNum++)
            {
                if (dbfTable.Columns[colNum].DataType == typeof(string))
                {
                    ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dbfTable.Columns[colNum].ColumnName), ShapeLib.DBFFieldType.FTString, 50, 0);

                }
                else if (dbfTable.Columns[colNum].DataType == typeof(double))
                {
                    ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dbfTable.Columns[colNum].ColumnName), ShapeLib.DBFFieldType.FTDouble, 8, 4);
                }
                else if (dbfTable.Columns[colNum].DataType == typeof(int))
                {
                    ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dbfTable.Columns[colNum].ColumnName), ShapeLib.DBFFieldType.FTDouble, 6, 0);
                }
                else
                {
                    throw new Exception("The column type '" + dbfTable.Columns[colNum].DataType.ToString() + "' is not supported in the implementation of ExportDataTableToDbf");
                }
            }

            int shapeId = 0;
            for (int polyNum = 0; polyNum < dbfTable.Rows.Count; polyNum++)
            {
                int columnNum = 0;
                for (int colNum = 0; colNum < dbfTable.Columns.Count; colNum++)
                {
                    if (dbfTable.Columns[colNum].DataType == typeof(string))
                    {
                        // Text longer than the 50-character field keeps only its first 50
                        // characters.
                        string temp = dbfTable.Rows[polyNum][colNum].ToString().Length > 50 ? dbfTable.Rows[polyNum][colNum].ToString().Substring(0, 50) : dbfTable.Rows[polyNum][colNum].ToString();
                        ShapeLib.DBFWriteStringAttribute(dbfHandle, shapeId, columnNum++, temp);

                    }
                    else if (dbfTable.Columns[colNum].DataType == typeof(double))
                    {
                        ShapeLib.DBFWriteDoubleAttribute(dbfHandle, shapeId, columnNum++, Convert.ToDouble(dbfTable.Rows[polyNum][colNum]));
                    }
                    else if (dbfTable.Columns[colNum].DataType == typeof(int))
                    {
                        ShapeLib.DBFWriteDoubleAttribute(dbfHandle, shapeId, columnNum++, Convert.ToInt32(dbfTable.Rows[polyNum][colNum]));
                    }
                    else
                    {
                        throw new Exception("The column type '" + dbfTable.Columns[colNum].DataType.ToString() + "' is not supported in the implementation of CreateDBFUsingTypedDb");
                    }
                }
                shapeId++;
            }
            ShapeLib.DBFClose(dbfHandle);
        }

        /// <summary>
        /// Like ExportDataTableToDbf, but records follow the polygon list: record n takes row n of
        /// dbfTable, so the table needs at least polygons.Count rows and extra rows are ignored.
        /// ID, when included, is the polygon's list position and follows the table fields.
        /// </summary>
        private static void CreateDBFUsingTypedDb(string filename, List<Polygon> polygons, DataTable dbfTable, bool includeIndexColumn = true)
        {

            Console.WriteLine("\n*****Creating dbf*****\n");
            IntPtr dbfHandle = ShapeLib.DBFCreate(filename);

            if (dbfHandle.Equals(IntPtr.Zero))
            {
                Console.WriteLine("Error:  Unable to create {0}.dbf!", filename);
                return;
            }

            // Add DBF Fields
            for (int colNum = 0; colNum < dbfTable.Columns.Count; colNum++)
            {
                if (dbfTable.Columns[colNum].DataType == typeof(string))
                {
                    ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dbfTable.Columns[colNum].ColumnName), ShapeLib.DBFFieldType.FTString, 50, 0);

                }
                else if (dbfTable.Columns[colNum].DataType == typeof(double))
                {
                    ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dbfTable.Columns[colNum].ColumnName), ShapeLib.DBFFieldType.FTDouble, 8, 4);
                }
                else if (dbfTable.Columns[colNum].DataType == typeof(int))
                {
                    ShapeLib.DBFAddField(dbfHandle, MakeDbfHeaderName(dbfTable.Columns[colNum].ColumnName), ShapeLib.DBFFieldType.FTDouble, 6, 0);
                }
                else
                {
                    throw new Exception("The column type '" + dbfTable.Columns[colNum].DataType.ToString() + "' is not supported in the implementation of CreateDBFUsingTypedDb");
                }
            }

            if (includeIndexColumn)
            {
                ShapeLib.DBFAddField(dbfHandle, "ID", ShapeLib.DBFFieldType.FTInteger, 3, 0);
            }

            int shapeId = 0;
            for (int polyNum = 0; polyNum < polygons.Count; polyNum++)
            {
                int columnNum = 0;
                for (int colNum = 0; colNum < dbfTable.Columns.Count; colNum++)
                {
                    if (dbfTable.Columns[colNum].DataType == typeof(string))
                    {
                        string temp = dbfTable.Rows[polyNum][colNum].ToString().Length > 50 ? dbfTable.Rows[polyNum][colNum].ToString().Substring(0, 50) : dbfTable.Rows[polyNum][colNum].ToString();
                        ShapeLib.DBFWriteStringAttribute(dbfHandle, shapeId, columnNum++, temp);

                    }
                    else if (dbfTable.Columns[colNum].DataType == typeof(double))
                    {
                        ShapeLib.DBFWriteDoubleAttribute(dbfHandle, shapeId, columnNum++, Convert.ToDouble(dbfTable.Rows[polyNum][colNum]));
                    }
                    else if (dbfTable.Columns[colNum].DataType == typeof(int))
                    {
                        ShapeLib.DBFWriteDoubleAttribute(dbfHandle, shapeId, columnNum++, Convert.ToInt32(dbfTable.Rows[polyNum][colNum]));
                    }
                    else
                    {
                        throw new Exception("The column type '" + dbfTable.Columns[colNum].DataType.ToString() + "' is not supported in the implementation of CreateDBFUsingTypedDb");
                    }
                }
                if (includeIndexColumn)
                {
                    ShapeLib.DBFWriteIntegerAttribute(dbfHandle, shapeId, columnNum++, shapeId);
                }
                shapeId++;
            }
            ShapeLib.DBFClose(dbfHandle);
        }

        /// <summary>
        /// dBase field names hold at most 10 characters, so the name is upper-cased, cut to 10 and
        /// has its spaces replaced: Paddock Name becomes PADDOCK_NA. Two names that share their
        /// first ten characters produce the same field name.
        /// </summary>
        private static string MakeDbfHeaderName(string name)
        {
            int charLength = Math.Min(name.Length, 10);
            string newName = name.ToUpper().Substring(0, charLength).Replace(" ", "_");

            return newName;
        }

        /// <summary>
        /// Deletes the .shp, .shx, .dbf, .prj and .sbn files that share filename's base name,
        /// whatever extension filename has. Missing files are not an error. The first failure stops
        /// the sequence, shows the error and returns false, leaving the later files in place.
        /// </summary>
        public static bool DeleteShapefile(string filename)
        {
            string filenameNew = filename;
            try
            {
                if (File.Exists(Path.ChangeExtension(filenameNew, ".shp")))
                {
                    File.Delete(Path.ChangeExtension(filenameNew, ".shp"));
                }
                if (File.Exists(Path.ChangeExtension(filenameNew, ".shx")))
                {
                    File.Delete(Path.ChangeExtension(filenameNew, ".shx"));
                }
                if (File.Exists(Path.ChangeExtension(filenameNew, ".dbf")))
                {
                    File.Delete(Path.ChangeExtension(filenameNew, ".dbf"));
                }
                if (File.Exists(Path.ChangeExtension(filenameNew, ".prj")))
                {
                    File.Delete(Path.ChangeExtension(filenameNew, ".prj"));
                }
                if (File.Exists(Path.ChangeExtension(filenameNew, ".sbn")))
                {
                    File.Delete(Path.ChangeExtension(filenameNew, ".sbn"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error deleting existing shapefile." + Environment.NewLine + ex.Message);
                return false;
            }
            return true;
        }
    }
}
