/*
 * Loads placemarks through PctvRead, can rename each from one of its ExtendedData attributes, and
 * writes them as a KML document or a .pctv file. The first overload only gathers and relabels,
 * then hands the list to the second, which builds the document and saves it. The placemarks sit
 * inside nested folders named grower, farm, field, season and vector type, in that order. Both
 * overloads return an empty string on success and an error message otherwise, so callers must test
 * the returned text rather than catch exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using CommonLib.HelperCode.IO;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;

namespace TalveTor.HelperCode
{
    public class PctvWrite
    {
        #region Methods - public static

        public static string ExportPlacemarks(string targetFilename, string sourceFilename, string grower, string farm,
                                              string field, string season, string vectorType,
                                              string labelAttributeName = "", string exportType = "pctv")
        {
            try
            {
                // The same grower, farm, field, season and vector type also go to the second
                // overload, where they name the folder levels.
                var p = PctvRead.GetPlacemarks(sourceFilename, grower, farm, field, season, vectorType);

                //grab the labelling attribute and use it for the placemark name
                if (labelAttributeName.Length > 0)
                {
                    foreach (var item in p)
                    {
                        if (item.ExtendedData != null && item.ExtendedData.Data != null)
                        {
                            var dataItems = item.ExtendedData.Data;
                            // Only placemarks that carry a Data entry with exactly this name are
                            // renamed; if several match, the first one's value is used, and the
                            // rest keep their existing names.
                            if (dataItems.Where(x => x.Name == labelAttributeName).Count() > 0)
                            {
                                var placeMark = item;
                                placeMark.Name =
                                    item.ExtendedData.Data.Where(x => x.Name == labelAttributeName).First().Value.ToString();
                            }
                        }
                    }
                }

                return (p == null) ? "No data was available to export?" : ExportPlacemarks(targetFilename, p, grower, farm, field, season, vectorType, exportType);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }// end of Export

        /// <summary>
        /// Writes nothing when given a null list. An export type other than "kml" or "pctv", in any
        /// letter case, builds the document but saves no file, and still returns an empty string.
        /// </summary>
        public static string ExportPlacemarks(string filename, List<Placemark> list, string grower, string farm, string field, string season, string vectorType, string exportType = "pctv")
        {
            try
            {
                if (list == null)
                    return "No data was available to export?";

                var d = new Document { Name = "Pctv Export File" };

                d.Description = new Description();
                d.Description.Text = "<a href=\"http://www.fieldmaps.example\">www.fieldmaps.example</a>";
                d.GXBalloonVisibility = true;

                d.ExtendedData = new ExtendedData();
                var data = new Data();
                data.Name = "Created";
                data.DisplayName = data.Name;
                // A UTC time is written with the current culture's format, so the text differs
                // from machine to machine.
                data.Value = DateTime.UtcNow.ToString();

                d.ExtendedData.AddData(data);

                var data2 = new Data();
                data2.Name = "Created By";
                data2.DisplayName = data2.Name;
                data2.Value = "BralaZa Gateway";

                d.ExtendedData.AddData(data2);

                var folder0 = new Folder { Name = grower };
                var folder1 = new Folder { Name = farm };
                var folder2 = new Folder { Name = field };
                var folder3 = new Folder { Name = season };
                var folder4 = new Folder { Name = vectorType };

                // Folders are nested from the innermost outward, so the result is grower > farm >
                // field > season > vectorType, with every placemark going into the vector type
                // folder.
                folder3.AddFeature(folder4);
                folder2.AddFeature(folder3);
                folder1.AddFeature(folder2);
                folder0.AddFeature(folder1);

                d.AddFeature(folder0);

                foreach (var item in list)
                {
                    // Working on a clone leaves the caller's placemarks unchanged. Their style and
                    // style URL are cleared so that only the style set below applies.
                    var plm = item.Clone();
                    plm.StyleSelector = null;
                    plm.StyleUrl = null;

                    // Only polygons receive a style and a description. Other geometries are
                    // exported with no style at all.
                    if (plm.Geometry != null && plm.Geometry is Polygon)
                    {
                        //polygon style
                        var style = new Style();
                        style.Polygon = new PolygonStyle
                            {
                                Fill = true,
                                Color = new Color32(102, 0, 170, 85)
                            };
                        style.Line = new LineStyle
                            {
                                Width = 2,
                                Color = new Color32(204, 255, 255, 255)
                            };

                        plm.StyleSelector = style;

                        plm.Description = new Description();
                        plm.Description.Text =
                            vectorType +
                            "<br/><a href=\"http://www.fieldmaps.example\">www.fieldmaps.example</a>";
                    }

                    folder4.AddFeature(plm);
                }//foreach

                //now convert the dom to kmlfile and write
                var kml = new Kml { Feature = d };
                var kmlFile = KmlFile.Create(kml, false);

                if (exportType.ToLowerInvariant() == "kml")
                {
                    // The extension is replaced rather than added, so "out.txt" becomes "out.kml".
                    filename = Path.ChangeExtension(filename, ".kml");
                    kmlFile.Save(filename);
                }
                else if (exportType.ToLowerInvariant() == "pctv")
                {
                    filename = Path.ChangeExtension(filename, ".pctv");
                    var serializer = new Serializer();
                    serializer.Serialize(kmlFile.Root);
                    var xml = serializer.Xml;
                    var bytes = Encoding.UTF8.GetBytes(xml);
                    var md5 = new MD5CryptoServiceProvider();
                    var hash = md5.ComputeHash(bytes);
                    // The .pctv layout is the UTF-8 XML followed by its 16-byte MD5 hash. For
                    // example, 1000 bytes of XML give a 1016-byte file with the hash at offsets
                    // 1000 to 1015, so a reader can split off the last 16 bytes and check them
                    // against the rest.
                    var output = new byte[bytes.Length + 16];
                    Buffer.BlockCopy(bytes, 0, output, 0, bytes.Length);
                    Buffer.BlockCopy(hash, 0, output, bytes.Length, 16);
                    FileIoHelpers.WriteByteArrayToDisk(output, filename);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }//end of method

        #endregion
    }
}
