// Stand-in for WCF's System.ServiceModel.ServiceContractAttribute (not served for .NET 10): marks a pipe contract.
using System;

namespace System.ServiceModel
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
    public sealed class ServiceContractAttribute : Attribute
    {
    }
}
