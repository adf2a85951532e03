/*
 * Tests SharpKml-based export and import of placemarks filed by grower, farm, field, season and
 * layer, plus the KML built for an image layer. PctvWrite writes placemarks as plain KML or as a
 * .pctv file, which the test shows is the KML bytes followed by their 16-byte MD5. PctvRead reads
 * them back by the same five names. PctvLayerList names a layer Point, Boundary, Path or Mixed
 * from its placemarks' geometries.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using CommonLib.HelperCode;
using KmzLib;
using SharpKml.Dom;
using SharpKml.Engine;
using SharpKmlHelpers;
using TalveTor.HelperCode;
using Xunit;

namespace Tests
{
    public class KmlShapefileTests
    {
        private static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), "KmlShapefileTests_" + Path.GetRandomFileName() + extension);
        }

        [Fact]
        public void KmzRelated_CreateKmlForLayer_GroundOverlayOverTheBounds()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The layer KML is built under de-DE to check that bounds are written with a decimal
            // point; the culture is restored before parsing.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            string kml;
            try
            {
                // The four numbers are north, south, west, east, as the LatLonBox assertions below
                // show.
                kml = KmzRelated.CreateKmlForLayer("Yield 2024", "layer.png", -33.5, -33.75, 151.25, 151.5);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            XNamespace ns = "http://www.opengis.net/kml/2.2";
            XElement overlay = XDocument.Parse(kml).Root.Element(ns + "GroundOverlay");
            Assert.Equal("Yield 2024", (string)overlay.Element(ns + "name"));
            Assert.Equal("layer.png", (string)overlay.Element(ns + "Icon").Element(ns + "href"));
            XElement box = overlay.Element(ns + "LatLonBox");
            Assert.Equal(new[] { "-33.5", "-33.75", "151.5", "151.25" },
                new[] { "north", "south", "east", "west" }.Select(n => (string)box.Element(ns + n)));
        }
        private static Placemark SamplePlacemark(string name, Geometry geometry, string ph)
        {
            Placemark placemark = new Placemark { Name = name, Geometry = geometry, ExtendedData = new ExtendedData() };
            placemark.ExtendedData.AddData(new Data { Name = "pH", Value = ph });
            return placemark;
        }

        private static List<Placemark> SamplePlacemarks()
        {
            CoordinateCollection ring = new CoordinateCollection();
            foreach (double[] lonLat in new[] { new[] { 151.2, -33.5 }, new[] { 151.3, -33.5 }, new[] { 151.3, -33.6 }, new[] { 151.2, -33.5 } })
            {
                // SharpKml's Vector takes latitude first, so each lon,lat pair is swapped here.
                // The last pair repeats the first, closing the ring.
                ring.Add(new SharpKml.Base.Vector(lonLat[1], lonLat[0]));
            }
            Polygon polygon = new Polygon { OuterBoundary = new OuterBoundary { LinearRing = new LinearRing { Coordinates = ring } } };
            return new List<Placemark>
            {
                SamplePlacemark("S1", new SharpKml.Dom.Point { Coordinate = new SharpKml.Base.Vector(-33.5, 151.25) }, "6.5"),
                SamplePlacemark("Zone 1", polygon, "7.1")
            };
        }

        [Fact]
        public void PctvWrite_ExportPlacemarksAsKml_ReadsBackByGrowerFarmFieldSeason()
        {
            string file = TempFile(".kml");

            // An empty string from ExportPlacemarks means success, and the last argument 'kml'
            // asks for plain KML.
            Assert.Equal("", PctvWrite.ExportPlacemarks(file, SamplePlacemarks(), "Smith", "Home", "North", "2024", "Samples", "kml"));
            KmlFile kmlFile = KmlFile.Load(file);
            List<Placemark> back = PctvRead.GetPlacemarks(kmlFile, "Smith", "Home", "North", "2024", "Samples");

            Assert.Equal(new[] { "S1", "Zone 1" }, back.Select(p => p.Name));
            Assert.Equal(151.25, ((SharpKml.Dom.Point)back[0].Geometry).Coordinate.Longitude);
            Assert.Equal(4, ((Polygon)back[1].Geometry).OuterBoundary.LinearRing.Coordinates.Count);
            // Looking up 'PH' finds the 'pH' data, so attribute names match regardless of case.
            Assert.Equal(new[] { "6.5", "7.1" }, PctvRead.GetAttributeValuesFromPlacemarks(back, "PH"));
            // Changing only the season returns no placemarks, so all five names must match.
            Assert.Empty(PctvRead.GetPlacemarks(kmlFile, "Smith", "Home", "North", "2023", "Samples"));
            File.Delete(file);
        }

        [Fact]
        public void PctvWrite_ExportPlacemarksAsPctv_IsKmlFollowedByItsMd5()
        {
            string file = TempFile(".pctv");

            Assert.Equal("", PctvWrite.ExportPlacemarks(file, SamplePlacemarks(), "Smith", "Home", "North", "2024", "Samples"));
            byte[] bytes = File.ReadAllBytes(file);
            // The last 16 bytes are the MD5 digest, and everything before them is the KML text.
            byte[] kml = bytes.Take(bytes.Length - 16).ToArray();

            Assert.Equal(MD5.HashData(kml), bytes.Skip(kml.Length));
            XNamespace ns = "http://www.opengis.net/kml/2.2";
            XElement document = XDocument.Parse(Encoding.UTF8.GetString(kml)).Root.Element(ns + "Document");
            Assert.Equal("Pctv Export File", (string)document.Element(ns + "name"));
            // The five names appear as folders in the order grower, farm, field, season, layer.
            Assert.Equal(new[] { "Smith", "Home", "North", "2024", "Samples" },
                document.Descendants(ns + "Folder").Select(f => (string)f.Element(ns + "name")));
            File.Delete(file);
        }

        [Fact]
        public void PctvLayerList_GetPlacemarkType_NamesTheLayersGeometry()
        {
            List<Placemark> placemarks = SamplePlacemarks();

            Assert.Equal("Point", PctvLayerList.GetPlacemarkType(placemarks.Take(1)));
            Assert.Equal("Boundary", PctvLayerList.GetPlacemarkType(placemarks.Skip(1)));
            Assert.Equal("Mixed", PctvLayerList.GetPlacemarkType(placemarks));
            // A LineString alone counts as Path, while the point and polygon together gave Mixed.
            Assert.Equal("Path", PctvLayerList.GetPlacemarkType(new[] { new Placemark { Geometry = new LineString() } }));
        }
    }
}
