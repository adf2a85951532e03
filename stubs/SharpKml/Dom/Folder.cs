// Stand-in for SharpKml.Dom.Folder of the SharpKml library (not served): <Folder>.
namespace SharpKml.Dom
{
    public class Folder : Container
    {
        internal override string TagName
        {
            get { return "Folder"; }
        }
    }
}
