// Stand-in for SharpKml.Engine.KmzFile of the SharpKml library (not served): a KMZ (zip) archive and the KML inside it.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SharpKml.Engine
{
    public class KmzFile
    {
        private readonly string _kml;

        private KmzFile(string kml)
        {
            _kml = kml;
        }

        public static KmzFile Open(string filename)
        {
            using (var archive = ZipFile.OpenRead(filename))
            {
                // the default file (doc.kml by convention) is the first .kml entry of the archive
                var entry = archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(".kml", StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    return new KmzFile(null);
                }
                using (var reader = new StreamReader(entry.Open()))
                {
                    return new KmzFile(reader.ReadToEnd());
                }
            }
        }

        // the text of the archive's KML file, null when there is none
        public string ReadKml()
        {
            return _kml;
        }
    }
}
