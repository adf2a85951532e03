using SharpKml.Dom;

namespace SharpKmlHelpers
{
    public static partial class KmlIo
    {
        /// <summary>
        /// Gets the kml file contents from a kml file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        static Kml GetKmlFromKmlFile(string filename)
        {
            // load the kml, falling back to parsing it as text
            var kmlFile = OpenFile(filename);

            if (kmlFile == null || kmlFile.Root == null)
            {
                return null;
            }

            // convert it to a dom structure
            var kml = kmlFile.Root as Kml;

            // Also null when the root element is not a Kml, because the as cast yields null
            // instead of throwing.
            return kml;
        }
    }
}
