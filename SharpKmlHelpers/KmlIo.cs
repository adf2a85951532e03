using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using SharpKml.Dom;

namespace SharpKmlHelpers
{
    public static partial class KmlIo
    {
        /// <summary>
        /// Opens a file that wants to be kml; falls back to parsing it as text
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static SharpKml.Engine.KmlFile OpenFile(string filename)
        {
            SharpKml.Engine.KmlFile kmlFile = null;
            try
            {
                kmlFile = SharpKml.Engine.KmlFile.Load(filename);
            }
            catch (Exception e)
            {
                // Any load failure is shown to the user in a message box and swallowed, so callers
                // only ever see null, never the exception.
                MessageBox.Show(e.GetType() + "\n" + e.Message);
                return null;
            }

            // make sure that if Load returned no data, that we should be trying to load the file as a text file
            if (kmlFile.Root == null)
            {
                // A file that loads but has no recognised root is tried again by reading it as raw
                // text and parsing that text.
                kmlFile = OpenFileByParsingText(filename);

                // check again, should be null at this point if it does not work
                if (kmlFile == null || kmlFile.Root == null)
                {
                    return null;
                }
            }

            return kmlFile;
        }


        /// <summary>
        /// Unlike OpenFile, exceptions from reading the file are not caught here and reach the
        /// caller.
        /// </summary>
        public static SharpKml.Engine.KmlFile OpenFileByParsingText(string filename)
        {
            SharpKml.Engine.KmlFile kmlFile = null;

            // create a parser object
            var parser = new SharpKml.Base.Parser();

            // load the file as text
            var txt = File.ReadAllText(filename);

            // parse the string into a kml structure
            parser.ParseString(txt, false);

            kmlFile = SharpKml.Engine.KmlFile.Create(parser.Root, true);

            // Parsing unrecognised text still produces a KmlFile, so the missing root has to be
            // checked explicitly.
            if (kmlFile.Root == null)
            {
                MessageBox.Show("Unable to find any recognized Kml in the specified file: " + filename);
                return null;
            }

            return kmlFile;
        }


        /// <summary>
        /// Same steps as OpenFileByParsingText, but for KML text already in memory, such as the
        /// text read from a KMZ archive.
        /// </summary>
        public static SharpKml.Engine.KmlFile OpenFileByParsingKmlString(string kmlString)
        {
            SharpKml.Engine.KmlFile kmlFile = null;

            // create a parser object
            var parser = new SharpKml.Base.Parser();

            // parse the string into a kml structure
            parser.ParseString(kmlString, false);

            kmlFile = SharpKml.Engine.KmlFile.Create(parser.Root, true);

            if (kmlFile.Root == null)
            {
                MessageBox.Show("Unable to find any recognized Kml in the specified kml string");
                return null;
            }

            return kmlFile;
        }


        /// <summary>
        /// Gets the main Kml interface off the loaded file.   
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static Kml GetKmlFromFile(string filename)
        {
            // get file extension
            var extension = Path.GetExtension(filename);

            // kml files are just text files
            if (string.Equals(extension, ".kml", StringComparison.OrdinalIgnoreCase))
            {
                return GetKmlFromKmlFile(filename);
            }
            // kmz are compressed files containing multiple kml 
            else if (string.Equals(extension, ".kmz", StringComparison.OrdinalIgnoreCase))
            {
                return GetKmlFromKmzFile(filename);
            }

            // Any extension other than .kml or .kmz gives null rather than an error. The
            // comparison ignores case.
            return null;
        }


        /// <summary>
        /// Gets the kml file contents from a kmz file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        static Kml GetKmlFromKmzFile(string filename)
        {
            // uncompress the KMZ archive
            var kmz = SharpKml.Engine.KmzFile.Open(filename);

            // read the kml file
            var kmlString = kmz.ReadKml();

            // get the first real kml
            var kmlFile = OpenFileByParsingKmlString(kmlString);

            // Only the KML text returned by ReadKml is parsed; no other entry of the archive is
            // read here.
            if (kmlFile == null || kmlFile.Root == null)
            {
                return null;
            }

            // convert it to a dom structure
            var kml = kmlFile.Root as Kml;

            return kml;
        }


        /// <summary>
        /// Gets a list of placemarks from a kml structure.  (This is a helper method for iterating through *all* placemarks)
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public static List<Placemark> ExtractPlacemarks(Feature feature)
        {
            // Walks depth-first in document order. A null feature, or one that is neither a
            // Placemark nor a Container, contributes nothing.
            List<Placemark> pms = new List<Placemark>();

            var placemark = feature as Placemark;
            var container = feature as Container;

            if (placemark != null)
            {
                pms.Add(placemark);
            }
            else if (container != null)
            {
                foreach (var f in container.Features)
                {
                    pms.AddRange(ExtractPlacemarks(f));
                }
            }

            return pms;
        }
    }
}
