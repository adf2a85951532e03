// Stand-in for SharpKml.Dom.StyleSelector of the SharpKml library (not served): the base of a feature's style.
namespace SharpKml.Dom
{
    public abstract class StyleSelector : Element
    {
    }
}
