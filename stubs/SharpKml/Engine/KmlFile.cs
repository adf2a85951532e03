// Stand-in for SharpKml.Engine.KmlFile of the SharpKml library (not served): a KML document held as its root element,
// loaded from and saved to a file (the string overloads of the SharpKml version the suite was written against).
using System.IO;
using System.Text;
using SharpKml.Base;
using SharpKml.Dom;

namespace SharpKml.Engine
{
    public class KmlFile
    {
        private KmlFile(Element root)
        {
            Root = root;
        }

        public Element Root { get; private set; }

        // duplicates: whether repeated ids are allowed; this stand-in keeps no id index, so any are
        public static KmlFile Create(Element root, bool duplicates)
        {
            return new KmlFile(root);
        }

        // Root is null when the file holds no KML 2.2 element
        public static KmlFile Load(string filename)
        {
            var parser = new Parser();
            parser.ParseString(File.ReadAllText(filename), true);
            return new KmlFile(parser.Root);
        }

        public void Save(string filename)
        {
            var serializer = new Serializer();
            serializer.Serialize(Root);
            File.WriteAllText(filename, serializer.Xml, new UTF8Encoding(false));
        }
    }
}
