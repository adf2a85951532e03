using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;

using MapLib;

using CommonLib.HelperCode.Extensions;

using Shapes;
using Shapes2DHelper;
using System.Security.AccessControl;
using SharpKml.Dom;
using SharpKml.Base;
using SharpKml.Engine;
using SharpKmlHelpers;
using CommonLib.HelperCode;
using CommonLib.HelperCode.IO;
using System.Windows.Media.TextFormatting;
using System.Windows.Controls;

using Point = System.Windows.Point;
using Style = SharpKml.Dom.Style;
using Polygon = SharpKml.Dom.Polygon;

namespace TalveTor.HelperCode
{
    /// <summary>
    /// Reads PCTv files, which hold UTF-8 KML text followed by a 16-byte MD5 of that text, and
    /// turns their placemarks into map shapes.
    /// </summary>
    public class PctvRead
    {
        /// <summary>
        /// Reads the contents of a PCTv file from the full filename
        /// Immediately reads the file, doesn't wait until needed for rendering
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static SharpKml.Engine.KmlFile ReadPctvDocument(string filename)
        {
            // Check existance
            if (File.Exists(filename) == true) // Extra Check
            {
                // Read bytes from file
                Byte[] fullBytes = FileIoHelpers.ReadFileBytes(filename);

                // Copy and setup portion with MD5Sum
                Byte[] fileBytesMD5Sum = new Byte[16];
                // The last 16 bytes of the file are the stored MD5 and everything before them is
                // the KML payload. For a 1000-byte file, bytes 0-983 are KML and bytes 984-999 are
                // the hash.
                Buffer.BlockCopy(fullBytes, (fullBytes.Length - 16), fileBytesMD5Sum, 0, 16);

                // Copy and setup portion with kml binary

                int kmlMessageBinaryDataLength = fullBytes.Length - 16;// The count of bytes to copy from the fileBitmap

                Byte[] kmlMessageBinary = new Byte[kmlMessageBinaryDataLength];
                // If the hash does not match, the method returns null without parsing, the same
                // result as for a missing file.
                Buffer.BlockCopy(fullBytes, 0, kmlMessageBinary, 0, kmlMessageBinaryDataLength);

                // Check MD5Sum
                if (MD5HashMatches(fileBytesMD5Sum, kmlMessageBinary) == true) // Good to go
                {
                    // Convert kml Message Binary to KML string
                    String myKmlMessageString = Encoding.UTF8.GetString(kmlMessageBinary);

                    // Convert kmlMessageString to Kml object
                   SharpKml.Engine.KmlFile pctvKmlFile = SharpKmlHelpers.KmlIo.OpenFileByParsingKmlString(myKmlMessageString);

                    // Return Kml Object
                    return pctvKmlFile;
                }
            }

            // Some error check was encountered
            return null;
        }
        /// <summary>
        /// Returns all the placemarks of a specific type from File by filename
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="vectorType"></param>
        /// <returns></returns>
        public static List<Placemark> GetAllPlacemarksOfType(string filename, string vectorType)
        {
            // Null when the file is missing, fails its MD5 check or holds no recognised KML.
            SharpKml.Engine.KmlFile kmlFile = ReadPctvDocument(filename);
            if (kmlFile != null)
            {
                return GetAllPlacemarksOfType(kmlFile, vectorType);
            }
            return null;
        }
        public static List<Placemark> GetAllPlacemarksOfType(SharpKml.Engine.KmlFile kmlFile, string vectorType)
        {
            // The root must be a Kml whose feature is a Document, and every placemark must sit
            // directly in a Folder, or the casts throw. The parent folder's name must equal
            // vectorType exactly, including case.
            List<Placemark> placemarkList = KmlIo.ExtractPlacemarks(((Document)((SharpKml.Dom.Kml)kmlFile.Root).Feature)).ToList().Where(pm => ((Folder)pm.Parent).Name == vectorType).ToList();
            return placemarkList;
        }
        /// <summary>
        /// Returns the placemarks from the specific grower, farm, field, season, with a certain vector type
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="grower"></param>
        /// <param name="farm"></param>
        /// <param name="field"></param>
        /// <param name="season"></param>
        /// <param name="vectorType"></param>
        /// <returns></returns>
        public static List<Placemark> GetPlacemarks(string filename, string grower, string farm, string field, string season, string vectorType)
        {
            SharpKml.Engine.KmlFile kmlFile = ReadPctvDocument(filename);
            if (kmlFile != null)
            {
                return GetPlacemarks(kmlFile, grower, farm, field, season, vectorType);
            }
            return null;
        }
        public static List<Placemark> GetPlacemarks(SharpKml.Engine.KmlFile kmlFile, string grower, string farm, string field, string season, string vectorType)
        {
            // Expected nesting, outermost first: grower, farm, field, season, then the vector-type
            // folder holding the placemark.
            List<Placemark> placemarkList = GetAllPlacemarksOfType(kmlFile, vectorType);

            // Cull the selected marks by grower, farms, fields and season
            List<Placemark> culledPlacemarkList = new List<Placemark>();

            foreach (Placemark mark in placemarkList)
            {
                // Each level must be a Folder with exactly the given name, including case. A
                // mismatch at any level drops the placemark. Folders above the grower are not
                // checked.
                if (mark.Parent.Parent is Folder && (mark.Parent.Parent as Folder).Name == season)
                {
                    if (mark.Parent.Parent.Parent is Folder && (mark.Parent.Parent.Parent as Folder).Name == field)
                    {
                        if (mark.Parent.Parent.Parent.Parent is Folder && (mark.Parent.Parent.Parent.Parent as Folder).Name == farm)
                        {
                            if (mark.Parent.Parent.Parent.Parent.Parent is Folder && (mark.Parent.Parent.Parent.Parent.Parent as Folder).Name == grower)
                            {
                                culledPlacemarkList.Add(mark);
                            }
                        }
                    }
                }
            }

            return culledPlacemarkList;
        }

        // Reading Attribute Names
        public static List<string> ReadAllAttributeNamesFromFile(string filename)
        {
            // Create a new list for holding the attributes names
            List<string> attributeNames = new List<string>();

            // Read KML document
            SharpKml.Engine.KmlFile kmlFile = ReadPctvDocument(filename);

            if (kmlFile != null)
            {
                // Names are gathered from every placemark in the file, whatever folder it sits in.
                List<Placemark> placemarkList = KmlIo.ExtractPlacemarks(((Document)((SharpKml.Dom.Kml)kmlFile.Root).Feature)).ToList();
                attributeNames = GetAttributeNamesFromPlacemarks(placemarkList);
            }

            return attributeNames;
        }
        public static List<string> GetAttributeNames(string filename, string grower, string farm, string field, string season, string vectorType)
        {
            // Read KML document
            List<Placemark> placemarkList = GetPlacemarks(filename, grower, farm, field, season, vectorType);
            // A missing or unreadable file gives an empty list, because a null placemark list is
            // accepted below.
            return GetAttributeNamesFromPlacemarks(placemarkList);
        }
        public static List<string> GetAttributeNamesFromPlacemarks(List<Placemark> placemarks)
        {
            // Create a new list for holding the attributes names
            List<string> attributeNames = new List<string>();

            // Names keep first-seen order and are deduplicated with exact-case comparison, so
            // "Yield" and "yield" are both listed.
            if (placemarks != null)
            {
                foreach (Placemark mark in placemarks)
                {
                    // Check if we have any attributes
                    if (mark.ExtendedData != null && mark.ExtendedData.Data != null)
                    {
                        // Loop through all the attributes
                        foreach (SharpKml.Dom.Data att in mark.ExtendedData.Data)
                        {
                            // Check if we have the attribute in our list of attribute names
                            if (attributeNames.Contains(att.Name) == false)
                            {
                                // Add attribute to attribute names
                                attributeNames.Add(att.Name);
                            }
                            // ENDIF we already have the attribute name
                        }
                        // NEXT attribute
                    }
                    // ENDIF we have attributes
                }
            }

            return attributeNames;
        }
        public static List<string> GetAttributeValuesFromPlacemarks(List<Placemark> placemarks, string attributeName)
        {
            // Create a new list for holding the attributes values
            List<string> attributeValues = new List<string>();

            // Names here are matched ignoring case. Every match is added, so a placemark carrying
            // the name twice contributes two values, and placemarks without it contribute none.
            foreach (Placemark mark in placemarks)
            {
                // Check if we have any attributes
                if (mark.ExtendedData != null && mark.ExtendedData.Data != null)
                {
                    // Loop through all the attributes
                    foreach (SharpKml.Dom.Data att in mark.ExtendedData.Data)
                    {
                        // Check for matching attribute name
                        if (att.Name.ToUpperInvariant() == attributeName.ToUpperInvariant())
                        {
                            // Save value
                            attributeValues.Add(att.Value);
                        }
                        // ENDIF matching attribute name
                    }
                    // NEXT attribute
                }
                // ENDIF we have attributes
            }

            return attributeValues;
        }

        public static int GetNumberOfLayerObjectsInFile(string filename)
        {
            int layerObjectCount = 0;
            // Read KML document
            SharpKml.Engine.KmlFile kmlFile = ReadPctvDocument(filename);
            if (kmlFile != null)
            {
                // Extract placemarks
                List<Placemark> placemarks = KmlIo.ExtractPlacemarks(((Document)((SharpKml.Dom.Kml)kmlFile.Root).Feature));

                // With two or more placemarks the result is the number of distinct parent folders.
                // With zero or one it is simply the placemark count.
                if (placemarks.Count > 1)
                {
                    List<SharpKml.Dom.Folder> folders = new List<SharpKml.Dom.Folder>();

                    foreach (Placemark mark in placemarks)
                    {
                        if (folders.Contains(mark.Parent as Folder) == false)
                        {
                            folders.Add((Folder)mark.Parent);
                        }
                    }
                    layerObjectCount = folders.Count;
                }
                else
                {
                    layerObjectCount = placemarks.Count;
                }
            }

            return layerObjectCount;
        }

        // APPLY TO MAPS
        public static string GetKmlFolderAsXml(string filename, string grower, string farm, string field, string season, string vectorType)
        {
            // Get the Placemarks for this vectorType
            List<Placemark> placemarks = GetPlacemarks(filename, grower, farm, field, season, vectorType);

            // A null placemark list gives an empty string. A readable file with no polygons still
            // yields a serialized empty folder.
            if (placemarks != null)
            {
                // Create a new folder to hold these results
                Folder newFolder = new Folder();

                // Loop thru each placemark
                foreach (Placemark kp in placemarks)
                {
                    // Check if we are working with a polygon
                    if (kp.Geometry != null && kp.Geometry.GetType() == typeof(Polygon))
                    {
                        // Copy this placemark for our new folder
                        Placemark newPlacemark = kp.Clone();

                        // Reset the styleSelector
                        if (newPlacemark.StyleSelector != null)
                        {
                            // The inline style and the style URL are both cleared so that only the
                            // style built below applies.
                            newPlacemark.StyleSelector = null;
                        }
                        if (newPlacemark.StyleUrl != null)
                        {
                            newPlacemark.StyleUrl = null;
                        }
                        // Style this new placemark
                        Style newStyle = new Style();
                        newStyle.Polygon = new PolygonStyle();
                        newStyle.Polygon.Fill = false;
                        newStyle.Line = new LineStyle();
                        newStyle.Line.Width = 2;
                        newStyle.Line.Color = new Color32(255, 255, 255, 255);
                        // Apply the new style
                        newPlacemark.StyleSelector = newStyle;

                        // Add this placemark to our new folder
                        newFolder.AddFeature(newPlacemark);
                    }
                    // ENDIF we are working with a polygon
                }
                // NEXT Placemark

                // Serialize my root
                Serializer serializer = new Serializer();
                serializer.SerializeRaw(newFolder);

                // Save the XML
                return serializer.Xml;
            }
            else
            {
                return string.Empty;
            }
        }

        // Reading Shapes
        public static List<ShapePolyLineWithHoles> CreatePolygonShapes(string filename, string grower, string farm, string field, string season, string vectorType, ref int utmZone, ref int startId)
        {
            // Get the Placemarks for this vectorType
            List<Placemark> placemarks = GetPlacemarks(filename, grower, farm, field, season, vectorType);

            // Hand off to method that will work with Placemarks
            // Let it return if no Placemarks were found
            if (placemarks != null)
            {
                // Labels are always hidden on this path.
                return CreatePolygonShapes(placemarks, false, ref utmZone, ref startId);
            }
            return null;
        }
        /// <summary>
        /// utmZone -1 means no zone has been chosen yet. The first polygon's first outer vertex
        /// then picks the zone, and the ref hands it back so later calls project into the same
        /// zone. startId goes up once per shape created and comes back as the next free id.
        /// </summary>
        public static List<ShapePolyLineWithHoles> CreatePolygonShapes(List<Placemark> listOfPolygonPlacemarks, bool showLabels,  ref int utmZone, ref int startId)
        {
            // Create a new list
            List<ShapePolyLineWithHoles> polyShapeList = new List<ShapePolyLineWithHoles>();

            // Create the default brush
            SolidColorBrush labelBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

            // Loop through each placemark
            foreach (Placemark kp in listOfPolygonPlacemarks)
            {
                // Check if we are working with a polygon
                if (kp.Geometry != null && kp.Geometry.GetType() == typeof(Polygon))
                {
                    // Work with this polygon
                    Polygon polygon = kp.Geometry as Polygon;

                    // Get the number of paths
                    int numberOfPaths = 1;
                    // One path for the outer boundary plus one per inner boundary. The arrays
                    // below are sized to match.
                    if (polygon.InnerBoundary != null && polygon.InnerBoundary.Count() > 0)
                    {
                        numberOfPaths += polygon.InnerBoundary.Count();
                    }

                    // Check if we have to calculate the UTM Zone
                    if (utmZone == -1)
                    {
                        Point firstPoint = polygon.OuterBoundary.LinearRing.Coordinates.Select(cc => new Point(cc.Longitude, cc.Latitude)).First();
                        utmZone = CoordsConvert.GetUtmZone(firstPoint);
                    }

                    // Loop through all paths for this polygon:
                    List<Point[]> points = new List<Point[]>(numberOfPaths);
                    double[] pointsArea = new double[numberOfPaths];

                    // A lambda cannot capture a ref parameter, so the zone is copied to a local
                    // before the projections below.
                    int nonRefUtmZone = utmZone;

                    // Outer Boundary
                    points.Add(polygon.OuterBoundary.LinearRing.Coordinates.Select(cc => CoordsConvert.ConvertLlToUtm(new Point(cc.Longitude, cc.Latitude), nonRefUtmZone)).ToArray());
                    // Index 0 always holds the outer boundary. Holes follow in document order at
                    // 1, 2 and so on, with their areas at the same indices.
                    pointsArea[0] = PolygonMath.PolygonArea(new List<Point>(points[0]));

                    // Inner Boundaries
                    if (polygon.InnerBoundary != null && polygon.InnerBoundary.Count() > 0)
                    {
                        int index = 1;
                        foreach (InnerBoundary ib in polygon.InnerBoundary)
                        {
                            points.Add(ib.LinearRing.Coordinates.Select(cc => CoordsConvert.ConvertLlToUtm(new Point(cc.Longitude, cc.Latitude), nonRefUtmZone)).ToArray());
                            pointsArea[index] = PolygonMath.PolygonArea(new List<Point>(points[index]));
                            index++;
                        }
                    }
                    // Create the Shape
                    ShapePolyLineWithHoles plShape = new ShapePolyLineWithHoles(points, pointsArea, Colors.Black, labelBrush, 1, DashStyles.Solid, PenLineCap.Flat, kp.Name, startId);
                    plShape.DisplayLabel = showLabels;
                    polyShapeList.Add(plShape);
                    // Update startId
                    startId++;
                }
                // ENDIF
            }
            // Return the List
            return polyShapeList;
        }

        /// <summary>
        /// Never colour-scales: the scale attribute is passed as empty and the flag as false.
        /// </summary>
        public static List<ShapeCircle> CreatePoints(List<Placemark> listOfPointPlacemarks, string selectedAttribute, bool showLabels,  ref int utmZone, ref int startId)
        {
            // Use existing method - for no applying attribute
            return CreatePoints(listOfPointPlacemarks, selectedAttribute,  showLabels, "",  false,  ref utmZone, ref startId);
        }
        /// <summary>
        /// Point placemarks become circles projected into utmZone, labelled and optionally coloured
        /// from an attribute. utmZone and startId follow the same rules as for polygons.
        /// </summary>
        public static List<ShapeCircle> CreatePoints(List<Placemark> listOfPointPlacemarks, string selectedAttribute, bool showLabels , string colorScaleAttribute, bool applyColorScale, ref int utmZone, ref int startId)
        {
            List<ShapeCircle> pointShapeList = new List<ShapeCircle>();
            ContinuousColorTables colorTable = ColorTablesLib.DefaultThermalContinuousColorTable();
           
            // Derive our Statistic for colorScaleAttribute
            DataStatistics stats = null;

            // String type issues
            // COULD HAVE 1 OF 2 THINGS
            // 1. Data actually is a "numeric" string
            // 2. Data actually is a "string" string (has characters?) - red, green, yellow

            Dictionary<string, int> distinctStringValues = new Dictionary<string, int>();

            // The attribute must appear by exact name among the collected names, or scaling is
            // switched off. Numeric values are scaled directly. Otherwise each distinct string
            // gets its rank in sorted order. For example, red, green, red sorts to green, red,
            // red, which gives green 0 and red 1. The stats are then taken over those ranks.
            if (applyColorScale == true)
            {
                // Loop through the points, looking to evaluate each attribute
                List<string> allPointAttributeNames = GetAttributeNamesFromPlacemarks(listOfPointPlacemarks);

                // Check if we found any attribute
                if (allPointAttributeNames != null && allPointAttributeNames.Count > 0 && allPointAttributeNames.Contains(colorScaleAttribute))
                {
                    // Examine all the attributes individually
                    List<string> allAttributePointValues = GetAttributeValuesFromPlacemarks(listOfPointPlacemarks, colorScaleAttribute);

                    // Check 1. are all attributes numeric?
                    if (allAttributePointValues.EntriesAreAllNumeric() == true)
                    {
                        // Here distinctStringValues stays empty, and that later selects the
                        // numeric colour path.
                        stats = StatsHelpers.GetStatisticsFromList(allAttributePointValues);
                    }
                    else
                    {
                        // Not a list of numbers

                        // Alphebetize the values
                        allAttributePointValues.Sort();

                        // Re-value the values
                        int distinctValueAssignmentStart = 0;
                        // Because the list is sorted, repeated values reuse the rank given when
                        // they were first seen.
                        foreach (string val in allAttributePointValues)
                        {
                            if (distinctStringValues.ContainsKey(val) == false)
                            {
                                distinctStringValues.Add(val, distinctValueAssignmentStart);
                                distinctValueAssignmentStart++;
                            }
                            // ENDIF value not already added - and all similar vaues will be assigned the same value score
                        }
                        // NEXT value

                        // Calculate Stats of converted values
                        stats = StatsHelpers.GetStatisticsFromList(distinctStringValues.Values.ToList());
                    }
                }
                else
                {
                    // Could not find any attribute values
                    applyColorScale = false;
                }
            }

            // Build points
            foreach (Placemark kp in listOfPointPlacemarks)
            {
                // Check if we are working with a point
                if (kp.Geometry != null && kp.Geometry.GetType() == typeof(SharpKml.Dom.Point))
                {
                    // Work with this point
                    SharpKml.Dom.Point point = kp.Geometry as SharpKml.Dom.Point;

                    if (utmZone == -1)
                    {
                        Point pt = new Point(point.Coordinate.Longitude, point.Coordinate.Latitude);
                        utmZone = CoordsConvert.GetUtmZone(pt);
                    }

                    string label = kp.Name;

                    // Label choice: with no selected attribute, the first attribute's value; with
                    // one, the value of the exact-name match; failing both, the placemark name.
                    if (kp.ExtendedData != null && kp.ExtendedData.Data != null && selectedAttribute == null)
                    {
                        foreach (SharpKml.Dom.Data att in kp.ExtendedData.Data)
                        {
                            label = att.Value;
                            break;
                        }
                    }
                    if (kp.ExtendedData != null && kp.ExtendedData.Data != null && selectedAttribute != null)
                    {
                        foreach (SharpKml.Dom.Data att in kp.ExtendedData.Data)
                        {
                            if (att.Name == selectedAttribute)
                            {
                                label = att.Value;
                                break;
                            }
                        }
                    }
                    // Dark green is kept when scaling is off, when the placemark lacks the scale
                    // attribute, or when a numeric value fails to parse.
                    Color colorToUse = Colors.DarkGreen;
                    if (applyColorScale && stats != null && kp.ExtendedData != null && kp.ExtendedData.Data != null)
                    {
                        // Need to use different colors for different attributes 
                        // Send in selected Attribute Name
                        // Send in colorList info
                        // colorScaleAttribute
                        Data atts = kp.ExtendedData.Data.Where(d => d.Name.ToUpperInvariant() == colorScaleAttribute.ToUpperInvariant()).FirstOrDefault();

                        if (atts != null)
                        {
                            string strValueToUse = atts.Value;

                            // An empty rank table means the numeric branch was taken when the
                            // stats were built.
                            if (distinctStringValues.Count == 0) // use existing numeric
                            {
                                double valueToUse = 0;
                                // Parsing uses the current culture.
                                if (Double.TryParse(strValueToUse, out valueToUse) == true)
                                {
                                    // Maps the value onto table index 1 to 255: the minimum gives
                                    // 1, the maximum 255, and a zero range always 1. For example,
                                    // minimum 10, range 40 and value 30 give 1 + 127 = 128.
                                    int pointer = stats.Range == 0 ? 1 : 1 + Convert.ToInt32(254 * (valueToUse - stats.Minimum) / stats.Range);
                                    colorToUse = Color.FromArgb(255, (byte)colorTable.ColorTableRed[pointer], (byte)colorTable.ColorTableGreen[pointer], (byte)colorTable.ColorTableBlue[pointer]);
                                }
                            }
                            else
                            {
                                // use distinct value colors
                                double valueToUse = distinctStringValues[strValueToUse];
                                // The string's rank takes the place of a numeric value and is
                                // scaled the same way.
                                int pointer = stats.Range == 0 ? 1 : 1 + Convert.ToInt32(254 * (valueToUse - stats.Minimum) / stats.Range);
                                colorToUse = Color.FromArgb(255, (byte)colorTable.ColorTableRed[pointer], (byte)colorTable.ColorTableGreen[pointer], (byte)colorTable.ColorTableBlue[pointer]);
                            }                           
                        }
                    }

                    // Create the Shape
                    ShapeCircle pSh = new ShapeCircle(CoordsConvert.ConvertLlToUtm(new System.Windows.Point(point.Coordinate.Longitude, point.Coordinate.Latitude), utmZone), 2, new SolidColorBrush(colorToUse), new SolidColorBrush(colorToUse), 0, label, startId);
                    pSh.DisplayLabel = showLabels;

                    // Attributes are copied as name and value pairs in document order.
                    if (kp.ExtendedData != null && kp.ExtendedData.Data != null)
                    {
                        List<Tuple<string, string>> pointAttributes = new List<Tuple<string, string>>(kp.ExtendedData.Data.Count());

                        foreach (SharpKml.Dom.Data att in kp.ExtendedData.Data)
                        {
                            pointAttributes.Add(new Tuple<string, string>(att.Name, att.Value));
                        }

                        pSh.Attributes = pointAttributes;
                    }

                    pointShapeList.Add(pSh);
                    // Update startId
                    startId++;
                }
                // ENDIF
            }
            // Return the List
            return pointShapeList;
        }

        // private methods
        private static bool MD5HashMatches(byte[] bytesMD5Hash, byte[] data)
        {
            // Create MD5 structure
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            // Get new MD5 Hash for data
            byte[] dataMD5Hash = md5.ComputeHash(data);

            // Check if equal
            return dataMD5Hash.SequenceEqual(bytesMD5Hash);
        }

        public static Point GetCenterPointFromPlacemarks(List<Placemark> placemarks)
        {
            List<Point> points = new List<Point>(placemarks.Count);
            foreach (Placemark pm in placemarks)
            {
                Point centerX = GetCenterPointFromPlacemark(pm);

                // Centers with X or Y exactly 0 are left out of the average. An empty input, or
                // one where every center is left out, makes Average throw
                // InvalidOperationException.
                if (centerX.X != 0 && centerX.Y != 0)
                {
                    points.Add(centerX);
                }
            }
            return new Point(points.Select(p => p.X).Average(), points.Select(p => p.Y).Average());
        }

        /// <summary>
        /// X is longitude and Y is latitude. Polygon and line centers are the plain mean of their
        /// vertices, not an area centroid. KML rings repeat their first coordinate at the end, so
        /// that vertex counts twice for a polygon.
        /// </summary>
        public static Point GetCenterPointFromPlacemark(Placemark placemark)
        {
            Point centerX = new Point();

            Type t = placemark.Geometry.GetType();

            if (t == typeof(SharpKml.Dom.Polygon))
            {
                SharpKml.Dom.Polygon poly = placemark.Geometry as SharpKml.Dom.Polygon;

                CoordinateCollection coords = poly.OuterBoundary.LinearRing.Coordinates;

                centerX = new Point(coords.Select(p => p.Longitude).Average(), coords.Select(p => p.Latitude).Average()); ;
            }
            else if (t == typeof(SharpKml.Dom.Point))
            {
                SharpKml.Dom.Point poly = placemark.Geometry as SharpKml.Dom.Point;

                centerX = new Point(poly.Coordinate.Longitude, poly.Coordinate.Latitude);
            }
            else if (t == typeof(SharpKml.Dom.LineString))
            {
                SharpKml.Dom.LineString poly = placemark.Geometry as SharpKml.Dom.LineString;

                CoordinateCollection coords = poly.Coordinates;

                centerX = new Point(coords.Select(p => p.Longitude).Average(), coords.Select(p => p.Latitude).Average()); ;

            }
            else
            {
                // Any geometry other than Polygon, Point or LineString throws.
                throw new Exception("The type '" + t + "' has not yet been implemented. [GetCenterPointFromPlacemarks]");
            }

            return centerX;

        }

        /// <summary>
        /// Collects point coordinates from every layer. Each layer reads and checks its file again,
        /// null layers are skipped, and duplicates across layers are kept.
        /// </summary>
        public static List<Point> GetPointCoordinatesFromPctvLayers(List<PctvLayerPreviewInfo> pctvLayers)
        {
            List<Point> pointCoords = new List<Point>();

            foreach (PctvLayerPreviewInfo pctvLayer in pctvLayers)
            {
                if (pctvLayer != null)
                {
                    // First try and determine if the point exists in this layer
                    List<SharpKml.Dom.Placemark> placemarks = PctvRead.GetPlacemarks(pctvLayer.Filename, pctvLayer.GrowerName, pctvLayer.FarmName, pctvLayer.FieldName, pctvLayer.SeasonName, pctvLayer.LayerName);

                    if (placemarks != null)
                    {
                        foreach (SharpKml.Dom.Placemark kp in placemarks)
                        {
                            // Check if we are working with a point
                            if (kp.Geometry != null && kp.Geometry.GetType() == typeof(SharpKml.Dom.Point))
                            {
                                // Work with this point
                                SharpKml.Dom.Point point = kp.Geometry as SharpKml.Dom.Point;
                                pointCoords.Add(new Point(point.Coordinate.Longitude, point.Coordinate.Latitude));

                            }// End IF we have a point
                        }// End Loop
                    }// End IF placemarks found 
                }// End IF we have a pctvLayer

            }// End foreach pctv layer
            return pointCoords;

        }// End Method
        public static List<Point> ReturnAdditionalPointCoordinatesFromPctvLayers(List<Point> currentPointCoords, List<PctvLayerPreviewInfo> pctvLayers)
        {
            List<Point> additionalPointCoords = PctvRead.GetPointCoordinatesFromPctvLayers(pctvLayers);

            // Loop thru our additonalPointCoords, removing any missed data - Could have used .Except - method but will keep with this procedure
            foreach (Point curPoint in currentPointCoords)
            {
                // Points compare by exact double equality, and Remove drops only the first match.
                // A coordinate repeated across layers therefore stays once per extra copy.
                if (additionalPointCoords.Contains(curPoint) == true)
                {
                    additionalPointCoords.Remove(curPoint);
                }
            }
            return additionalPointCoords;
        }
        public static List<PointDetail> GetPointAttributesFromPctvLayers(List<Point> currentPointCoords, List<PctvLayerPreviewInfo> pctvLayers)
        {
            List<PointDetail> addPointDeatils = new List<PointDetail>();

            // Loop thru each layer, Trying to find the needed points
            foreach (PctvLayerPreviewInfo pctvLayer in pctvLayers)
            {
                if (pctvLayer != null)
                {
                    // First try and determine if the point exists in this layer
                    List<SharpKml.Dom.Placemark> placemarks = PctvRead.GetPlacemarks(pctvLayer.Filename, pctvLayer.GrowerName, pctvLayer.FarmName, pctvLayer.FieldName, pctvLayer.SeasonName, pctvLayer.LayerName);

                    if (placemarks != null)
                    {
                        foreach (SharpKml.Dom.Placemark kp in placemarks)
                        {
                            // Check if we are working with a point
                            if (kp.Geometry != null && kp.Geometry.GetType() == typeof(SharpKml.Dom.Point))
                            {
                                // Work with this point
                                SharpKml.Dom.Point point = kp.Geometry as SharpKml.Dom.Point;

                                PointDetail pd = new PointDetail();
                                // Matching is on exact coordinates, so a point present in several
                                // layers yields one detail per layer.
                                pd.Location = new Point(point.Coordinate.Longitude, point.Coordinate.Latitude);

                                // Did we find a match to our desired point
                                if (currentPointCoords.Contains(pd.Location))
                                {
                                    // We found it, pull attributes
                                    pd.Name = kp.Name != null && kp.Name.Length > 0 ? kp.Name : string.Empty;
                                    // A non-empty Id must be an integer string, or Convert.ToInt32
                                    // throws. A missing or empty Id becomes -1.
                                    pd.Id = kp.Id != null && kp.Id.Length > 0 ? Convert.ToInt32(kp.Id) : -1;

                                    // Check for attributes
                                    if (kp.ExtendedData != null && kp.ExtendedData.Data != null)
                                    {
                                        foreach (SharpKml.Dom.Data att in kp.ExtendedData.Data)
                                        {
                                            pd.Attributes.Add(new Tuple<string, string>(att.Name, att.Value));
                                        }
                                    }
                                    // Save Point detail
                                    addPointDeatils.Add(pd);
                                }
                            }// End IF we have a point
                        }// End Loop
                    }// End IF placemarks found   
                }// End IF we have a pctvLayer
            }// End foreach pctv layer

            return addPointDeatils;
        }// End Method


    }// End Class
}// End Namespace
