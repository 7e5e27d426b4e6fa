namespace Melranex.Communication.Ipc.Routing.Common
{
    /// <summary>
    /// A message that builds a request when client the communication
    /// - should be consistent on the server and client!
    /// </summary>
    internal class GrpcRequestMessage
    {
        /// <summary>
        /// Each argument travels as a string inside the JSON request.
        /// </summary>
        public string[] Arguments;
    }
}
