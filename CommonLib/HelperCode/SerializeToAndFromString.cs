/*
 * Converts an object to XML text with XmlSerializer and back, reading and writing through
 * in-memory string readers and writers.
 */
using System.IO;
using System.Xml.Serialization;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// Turns an object into XML text and back.
    /// </summary>
    public static class SerializeToAndFromString
    {
        public static string Serialize(object obj)
        {
            // The serializer is built from the object's runtime type, so a derived object is
            // written with all its own members.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                // Because the output goes through a StringWriter, the XML declaration names UTF-16
                // encoding.
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            // The text must match the root element and members of T, or Deserialize throws.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
