/*
 * Named-pipe names for the gRPC IPC channels, plus patterns for matching them.
 */
using EvriLix.Data.Enums;

namespace EvriLix.Data.Defaults
{
    public static class GrpcPipeNames
    {
        public const string DEEP_LINK = @"evrilix-systray/deep-link";
        public const string APP_ROUTING_IPC = @"evrilix-app/routing-ipc";
        public const string TRAY_ROUTING_IPC = @"evrilix-systray/routing-ipc";        
        /// <summary>
        /// A wildcard pattern, unlike the fixed names above it.
        /// </summary>
        public const string PIPES_PATTERN = @"evrilix-*.*";
        /// <summary>
        /// Written with a backslash, where the routing names above use a forward slash.
        /// </summary>
        public const string APP_ROUTING_PATTERN = @"evrilix-app\\routing-ipc";
    }
}
