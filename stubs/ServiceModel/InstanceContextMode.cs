// Stand-in for WCF's System.ServiceModel.InstanceContextMode (not served for .NET 10).
namespace System.ServiceModel
{
    public enum InstanceContextMode
    {
        Single = 2
    }
}
