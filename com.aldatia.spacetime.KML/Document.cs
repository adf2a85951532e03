/*
 * A Container that can be built with a name, or with a name and id, and that adds a Schema array.
 * Schema stays null until set and is written as repeated Schema elements without a wrapper.
 */
using System;
using System.Xml.Serialization;

namespace com.aldatia.spacetime.KML
{
    [Serializable]
    [XmlType(TypeName = "DocumentType")]
	public class Document : Container
    {
        public Document() {}
        public Document(string name) { this.Name = name;  }
        public Document(string name, string id) { this.Id = id; this.Name = name; }

        private SchemaType[] schemaField;

        [XmlElement("Schema")]
        public SchemaType[] Schema
        {
            get { return this.schemaField; }
            set { this.schemaField = value; }
        }
    }
}
