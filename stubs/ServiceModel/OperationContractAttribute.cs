// Stand-in for WCF's System.ServiceModel.OperationContractAttribute (not served for .NET 10): marks a pipe operation.
using System;

namespace System.ServiceModel
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OperationContractAttribute : Attribute
    {
    }
}
