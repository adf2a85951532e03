// Stand-in for the client channel of WCF's named-pipe transport (not served for .NET 10):
// each call of the contract connects to the pipe, sends the operation name and arguments and reads back the result.
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;

namespace System.ServiceModel
{
    internal class PipeChannel : DispatchProxy
    {
        private const int ConnectTimeout = 2000;

        internal string PipeName { get; set; }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
            {
                pipe.Connect(ConnectTimeout);
                BinaryWriter writer = new BinaryWriter(pipe, Encoding.UTF8, true);
                writer.Write(targetMethod.Name);
                writer.Write(args.Length);
                foreach (object arg in args)
                {
                    PipeMessage.WriteValue(writer, arg);
                }
                writer.Flush();
                BinaryReader reader = new BinaryReader(pipe, Encoding.UTF8, true);
                return PipeMessage.ReadValue(reader);
            }
        }
    }
}
