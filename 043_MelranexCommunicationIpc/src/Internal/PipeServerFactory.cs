using System;
using GrpcDotNetNamedPipes;

namespace Melranex.Communication.Ipc.Internal
{
    internal static class PipeServerFactory
    {
        /// <summary>
        /// On Windows the pipe gets the secure server's access rules and client checks; elsewhere
        /// the pipe is a socket file that the file system's permissions guard.
        /// </summary>
        public static NamedPipeServer Create(string channelName)
        {
            return OperatingSystem.IsWindows() ? new SecureNamedPipeServer(channelName) : new NamedPipeServer(channelName);
        }
    }
}
