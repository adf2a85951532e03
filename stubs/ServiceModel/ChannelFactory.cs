// Stand-in for WCF's System.ServiceModel.ChannelFactory<TChannel> (not served for .NET 10):
// CreateChannel returns a proxy whose calls go to the ServiceHost listening on the address's named pipe.
using System.Reflection;

namespace System.ServiceModel
{
    public class ChannelFactory<TChannel>
    {
        private readonly EndpointAddress _remoteAddress;

        public ChannelFactory(NetNamedPipeBinding binding, EndpointAddress remoteAddress)
        {
            _remoteAddress = remoteAddress;
        }

        public TChannel CreateChannel()
        {
            TChannel channel = DispatchProxy.Create<TChannel, PipeChannel>();
            ((PipeChannel)(object)channel).PipeName = PipeMessage.PipeName(_remoteAddress.Uri);
            return channel;
        }
    }
}
