/*
 * Defines the WCF service contract that modules expose to one another: string-named commands that
 * report success as bool, string-named requests that return an object, and calls for the process
 * id and shutdown.
 */
using System.ServiceModel;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace ClientServerLib
{
    [ServiceContract()]
    public interface IModuleTalker
    {
        [OperationContract]
        bool GenericCommand( string command );

        [OperationContract]
        bool GenericCommandWithParams( string command, object parameters );

        [OperationContract]
        object GenericRequest( string request );

        [OperationContract]
        object GenericRequestWithParams( string request, object parameters );

        [OperationContract]
        int RequestProcessId();

        [OperationContract]
        void RequestShutdown();
    }
}
