/*
 * Round-trips map data through the GPX and KML libraries and checks the SolneNex file helpers'
 * compression and MD5 hash. Each GPX or KML test writes through the library into a temporary file
 * or stream, reads it back and compares the values with what was written. The KML tests share
 * MakeKml to build one document and AssertKml to check what comes back. The GPX round trip also
 * reads the saved XML directly, so it checks the element layout of the file and not only what the
 * library reads. Temporary files are deleted at the end of each test that makes them, but only
 * when its assertions pass.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using com.aldatia.spacetime.KML;
using GpxLib;
using SolneNex;
using Xunit;

namespace Tests
{
    public class FormatsTests
    {
        /// <summary>
        /// The direct XML checks look for elements in this namespace, so the round-trip test fails
        /// if the writer puts rte or trk elements in any other one.
        /// </summary>
        private static readonly XNamespace GpxNs = "http://www.topografix.com/GPX/1/1";

        [Fact]
        public void Gpx_WaypointRouteAndTrack_RoundTrip()
        {
            Gpx gpx = new Gpx("FormatsTests");
            // Lat, lon and elevation are decimals, so -33.5, 151.25 and 1200 must come back
            // exactly equal, with no rounding in the write or the read.
            gpx.Wpts = new List<GpxWaypoint> { new GpxWaypoint(-33.5m, 151.25m) { Name = "Gate", Ele = 1200m, Fix = GpsFix._3d } };
            gpx.Rtes = new List<GpxRoute> { new GpxRoute { Name = "Lane", RtePts = new List<GpxWaypoint> { new GpxWaypoint(-33.5m, 151.25m), new GpxWaypoint(-33.6m, 151.3m) } } };
            gpx.Trks = new List<GpxTrack> { new GpxTrack { Name = "Drive", TrkSegs = new List<GpxTrackSegment> { new GpxTrackSegment { TrkPts = new List<GpxWaypoint> { new GpxWaypoint(-33.5m, 151.25m), new GpxWaypoint(-33.55m, 151.27m), new GpxWaypoint(-33.6m, 151.3m) } } } } };
            // GetTempFileName creates an empty file, which Save then overwrites.
            string file = Path.GetTempFileName();
            gpx.GetGpxXml().Save(file);

            Gpx back;
            using (FileStream stream = File.OpenRead(file))
            {
                back = new Gpx(stream);
            }
            GpxWaypoint wpt = Assert.Single(back.Wpts);
            Assert.Equal(-33.5m, wpt.Lat);
            Assert.Equal(151.25m, wpt.Lon);
            Assert.Equal("Gate", wpt.Name);
            Assert.Equal(1200m, wpt.Ele);
            Assert.Equal(GpsFix._3d, wpt.Fix);
            // Creator is the string given to the constructor, so this checks that it is written to
            // the file and read back.
            Assert.Equal("FormatsTests", back.Creator);
            Assert.Equal("Lane", Assert.Single(back.Rtes).Name);
            Assert.Equal(2, back.Rtes[0].RtePts.Count);
            Assert.Equal(3, Assert.Single(Assert.Single(back.Trks).TrkSegs).TrkPts.Count);

            // Reading the saved file with LINQ to XML rather than with Gpx checks the written
            // layout on its own: one rte with two rtept, and one trk whose trkseg has three trkpt.
            XElement root = XDocument.Load(file).Root;
            XElement rte = Assert.Single(root.Elements(GpxNs + "rte"));
            Assert.Equal("Lane", (string)rte.Element(GpxNs + "name"));
            Assert.Equal(2, rte.Elements(GpxNs + "rtept").Count());
            XElement trk = Assert.Single(root.Elements(GpxNs + "trk"));
            Assert.Equal("Drive", (string)trk.Element(GpxNs + "name"));
            Assert.Equal(3, trk.Element(GpxNs + "trkseg").Elements(GpxNs + "trkpt").Count());
            File.Delete(file);
        }

        [Fact]
        public void Gpx_ReadsWaypointsOfGpx10AndNamespacelessFiles()
        {
            // One root declares the GPX 1.0 namespace and the other declares none; the same
            // waypoint body must be found under either, so the reader cannot depend on the 1.1
            // namespace alone.
            foreach (string root in new[] { "<gpx version=\"1.0\" xmlns=\"http://www.topografix.com/GPX/1/0\">", "<gpx version=\"1.1\">" })
            {
                Gpx gpx;
                using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(root + "<wpt lat=\"-33.5\" lon=\"151.25\"><name>Gate</name></wpt></gpx>")))
                {
                    gpx = new Gpx(stream);
                }
                GpxWaypoint wpt = Assert.Single(gpx.Wpts);
                Assert.Equal(-33.5m, wpt.Lat);
                Assert.Equal(151.25m, wpt.Lon);
            }
        }

        private static Document MakeKml()
        {
            LineString line = new LineString();
            // Coordinate takes longitude first, then latitude, then an optional altitude, the same
            // order as the KML text, so (151.3, -33.6, 12.5) is written as 151.3,-33.6,12.5.
            line.Coordinates.Add(new Coordinate(151.25, -33.5));
            line.Coordinates.Add(new Coordinate(151.3, -33.6, 12.5));
            LinearRing ring = new LinearRing();
            // The ring is given as raw KML text; its last position repeats the first to close it,
            // and AssertKml expects all four positions back.
            ring.CoordinateString = "151.2,-33.5,0 151.3,-33.5,0 151.3,-33.6,0 151.2,-33.5,0";
            Polygon polygon = new Polygon();
            polygon.OuterRing = ring;

            Document doc = new Document("Farm");
            doc.Features.Add(new Placemark("Gate", new Point(new Coordinate(151.25, -33.5))));
            doc.Features.Add(new Placemark("Lane", line));
            doc.Features.Add(new Placemark("Paddock", polygon));
            return doc;
        }

        private static void AssertKml(KMLDocument back)
        {
            // The root feature must come back as a Document, and its items must keep the order
            // Gate, Lane, Paddock in which MakeKml added them.
            Document doc = Assert.IsType<Document>(back.Feature);
            Assert.Equal("Farm", doc.Name);
            Assert.Equal(new[] { "Gate", "Lane", "Paddock" }, doc.Items.Select(f => f.Name));
            Placemark[] placemarks = doc.Items.Cast<Placemark>().ToArray();
            Assert.Equal(new Coordinate(151.25, -33.5), Assert.IsType<Point>(placemarks[0].Geometry).Coordinate);
            Assert.Equal(new[] { new Coordinate(151.25, -33.5), new Coordinate(151.3, -33.6, 12.5) }, Assert.IsType<LineString>(placemarks[1].Geometry).Coordinates.ToArray());
            Assert.Equal(4, Assert.IsType<Polygon>(placemarks[2].Geometry).OuterRing.Coordinates.Count);
        }

        [Fact]
        public void Kml_PlacemarksRoundTrip()
        {
            string file = Path.GetTempFileName();
            new KMLDocument(MakeKml()).WriteToFile(file);

            AssertKml(KMLDocument.ReadFromFile(file));

            // Writing again under German culture, where the decimal separator is a comma, checks
            // that numbers are formatted and parsed independently of culture; a culture-dependent
            // writer would emit 151,3 and break the comma-separated tuple.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                new KMLDocument(MakeKml()).WriteToFile(file);
                Assert.Contains("151.3,-33.6,12.5", File.ReadAllText(file));
                AssertKml(KMLDocument.ReadFromFile(file));
            }
            finally
            {
                // Restored in finally so that later tests on this thread do not run under de-DE
                // when an assertion fails.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
            File.Delete(file);
        }

        [Fact]
        public void Kmz_ReadsTheKmlInside()
        {
            // A KMZ is a zip archive holding a KML file. Passing true leaves the MemoryStream open
            // after the archive is disposed, and disposing the writer and then the archive
            // completes the zip before it is read.
            MemoryStream kmz = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(kmz, ZipArchiveMode.Create, true))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("doc.kml").Open()))
            {
                new KMLDocument(MakeKml()).Write(writer);
            }

            // One entry is written, so exactly one KML document is expected from the archive.
            AssertKml(Assert.Single(KMLDocument.ReadKMZorZip(kmz)));
        }

        [Fact]
        public void SolneNex_CompressThenDecompress()
        {
            string file = Path.GetTempFileName();
            // Two hundred identical lines compress well, which is why the size check below can
            // expect the compressed file to be smaller.
            File.WriteAllText(file, string.Concat(Enumerable.Repeat("grower,farm,field\n", 200)));
            string zipped = Path.GetTempFileName();
            // Compress returns bytes while Decompress returns the path of a new file, so the test
            // writes the bytes itself and deletes all three files at the end.
            File.WriteAllBytes(zipped, BRIRORENFileServerHelpers.Compress(file));

            string unzipped = BRIRORENFileServerHelpers.Decompress(zipped);

            Assert.True(new FileInfo(zipped).Length < new FileInfo(file).Length);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(unzipped));
            File.Delete(file);
            File.Delete(zipped);
            File.Delete(unzipped);
        }

        [Fact]
        public void SolneNex_MD5OfKnownFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");

            // File.WriteAllText writes UTF-8 without a byte order mark, so the file holds exactly
            // the three bytes of abc, and the expected value is their MD5 in lower-case hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", BRIRORENFileServerHelpers.GetMD5HashFromFile(file));
            File.Delete(file);
        }
    }
}
