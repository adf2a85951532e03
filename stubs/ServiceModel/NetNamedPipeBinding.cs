// Stand-in for WCF's System.ServiceModel.NetNamedPipeBinding (not served for .NET 10):
// the calls go over System.IO.Pipes (see PipeMessage).
namespace System.ServiceModel
{
    public class NetNamedPipeBinding
    {
    }
}
