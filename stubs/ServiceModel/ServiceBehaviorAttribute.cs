// Stand-in for WCF's System.ServiceModel.ServiceBehaviorAttribute (not served for .NET 10).
using System;

namespace System.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceBehaviorAttribute : Attribute
    {
        public InstanceContextMode InstanceContextMode { get; set; }
    }
}
