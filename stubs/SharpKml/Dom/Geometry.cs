// Stand-in for SharpKml.Dom.Geometry of the SharpKml library (not served): the base of the KML geometries.
namespace SharpKml.Dom
{
    public abstract class Geometry : Element
    {
    }
}
