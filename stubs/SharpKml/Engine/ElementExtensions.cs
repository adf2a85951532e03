// Stand-in for SharpKml.Engine.ElementExtensions of the SharpKml library (not served): Clone, a deep copy of an element
// (without its Parent) made by writing it out and reading it back.
using SharpKml.Base;
using SharpKml.Dom;

namespace SharpKml.Engine
{
    public static class ElementExtensions
    {
        public static T Clone<T>(this T element) where T : Element
        {
            return (T)new Parser().Create(Serializer.ToXml(element));
        }
    }
}
