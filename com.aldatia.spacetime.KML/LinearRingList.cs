/*
 * Wraps an ArrayList of rings, with all its members hidden from XmlSerializer. Add and Remove take
 * only LinearRing, but the Geometry[] constructor accepts any Geometry. ToArray casts every
 * element to LinearRing, so a non-ring entry added through that constructor makes ToArray throw
 * InvalidCastException.
 */
using System.Xml.Serialization;
using System.Collections;

namespace com.aldatia.spacetime.KML
{
    public class LinearRingList
    {
        private ArrayList ringList;

        public LinearRingList()
        {
            ringList = new ArrayList();
        }

        public LinearRingList(Geometry[] rings)
        {
            ringList = new ArrayList(rings);
        }

        [XmlIgnore]
        public int Count
        {
            get { return ringList.Count; }
        }

        [XmlIgnore]
        public Geometry this[int index]
        {
            get { return (Geometry)ringList[index]; }
        }

        public void Clear()
        {
            ringList.Clear();
        }

        public void Add(LinearRing ring)
        {
            ringList.Add(ring);
        }

        public void Remove(LinearRing ring)
        {
            ringList.Remove(ring);
        }

        public LinearRing[] ToArray()
        {
            return (LinearRing[])ringList.ToArray(typeof(LinearRing));
        }

    }
}
