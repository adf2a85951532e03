// Stand-in for SharpKml.Dom.ExtendedData of the SharpKml library (not served): a feature's <ExtendedData> name/value pairs.
using System.Collections.Generic;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public class ExtendedData : Element
    {
        private readonly List<Data> _data = new List<Data>();

        public IEnumerable<Data> Data
        {
            get { return _data; }
        }

        /// <summary>
        /// A null or already parented Data is accepted here; SharpKml's AddData throws for both.
        /// </summary>
        public void AddData(Data data)
        {
            _data.Add(Adopt(data));
        }

        internal override string TagName
        {
            get { return "ExtendedData"; }
        }

        internal override void AddChild(Element child)
        {
            if (child is Data)
            {
                AddData((Data)child);
            }
        }

        internal override void WriteXml(XElement xml)
        {
            foreach (var data in _data)
            {
                xml.Add(Serializer.ToXml(data));
            }
        }
    }
}
