// Stand-in for WCF's System.ServiceModel.EndpointAddress (not served for .NET 10).
using System;

namespace System.ServiceModel
{
    public class EndpointAddress
    {
        public EndpointAddress(string uri)
        {
            Uri = new Uri(uri);
        }

        public Uri Uri { get; private set; }
    }
}
