// Stand-in for WCF's System.ServiceModel.ServiceHost (not served for .NET 10):
// hosts one singleton service instance on named pipes (System.IO.Pipes) open to the current user only, one pipe per endpoint,
// and runs the calls one at a time as WCF does by default.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.ServiceModel
{
    public class ServiceHost
    {
        private readonly object _singletonInstance;
        private readonly Uri _baseAddress;
        private readonly Dictionary<string, Type> _endpoints = new Dictionary<string, Type>();
        private CancellationTokenSource _closing;

        public ServiceHost(object singletonInstance, params Uri[] baseAddresses)
        {
            _singletonInstance = singletonInstance;
            // Only the first base address is kept and any others are ignored, unlike WCF's
            // ServiceHost, which keeps one base address per URI scheme; every relative endpoint
            // address is resolved against this one.
            _baseAddress = baseAddresses.Length > 0 ? baseAddresses[0] : null;
        }

        public void AddServiceEndpoint(Type implementedContract, NetNamedPipeBinding binding, string address)
        {
            Uri endpointAddress = _baseAddress == null ? new Uri(address) : new Uri(new Uri(_baseAddress.ToString().TrimEnd('/') + "/"), address);
            _endpoints.Add(PipeMessage.PipeName(endpointAddress), implementedContract);
        }

        public void Open()
        {
            _closing = new CancellationTokenSource();
            foreach (KeyValuePair<string, Type> endpoint in _endpoints)
            {
                string pipeName = endpoint.Key;
                Type contract = endpoint.Value;
                Task.Run(() => Listen(pipeName, contract, _closing.Token));
            }
        }

        public void Close()
        {
            // This only cancels the waits for new connections, and calls already being answered
            // keep running, unlike WCF, where Close waits for pending calls to finish within its
            // close timeout.
            _closing.Cancel();
        }

        private async Task Listen(string pipeName, Type contract, CancellationToken closing)
        {
            while (!closing.IsCancellationRequested)
            {
                NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
                try
                {
                    await pipe.WaitForConnectionAsync(closing);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }
                _ = Task.Run(() => Answer(pipe, contract));
            }
        }

        private void Answer(NamedPipeServerStream pipe, Type contract)
        {
            using (pipe)
            {
                try
                {
                    BinaryReader reader = new BinaryReader(pipe, Encoding.UTF8, true);
                    BinaryWriter writer = new BinaryWriter(pipe, Encoding.UTF8, true);
                    MethodInfo operation = contract.GetMethod(reader.ReadString());
                    object[] args = new object[reader.ReadInt32()];
                    for (int i = 0; i < args.Length; i++)
                    {
                        args[i] = PipeMessage.ReadValue(reader);
                    }
                    try
                    {
                        object result;
                        lock (_singletonInstance)
                        {
                            result = operation.Invoke(_singletonInstance, args);
                        }
                        PipeMessage.WriteValue(writer, result);
                    }
                    catch (TargetInvocationException e)
                    {
                        PipeMessage.WriteFault(writer, e.InnerException.Message);
                    }
                    writer.Flush();
                    // wait until the client has read the answer and closed its end
                    pipe.ReadByte();
                }
                catch (IOException)
                {
                    // the client went away before the answer
                }
            }
        }
    }
}
