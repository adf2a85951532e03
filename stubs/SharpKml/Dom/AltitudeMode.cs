// Stand-in for SharpKml.Dom.AltitudeMode of the SharpKml library (not served): the KML 2.2 altitudeMode values.
namespace SharpKml.Dom
{
    public enum AltitudeMode
    {
        ClampToGround,
        RelativeToGround,
        Absolute
    }
}
