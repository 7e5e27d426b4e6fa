using System.ComponentModel;

namespace Melranex.Communication.Ipc.Data
{
    /// <summary>
    /// Result codes of IPC calls; zero is success, and each code's description is the text sent
    /// when no details are given.
    /// </summary>
    public enum ErrorCode
    {
        [Description("No error.")]
        NoError = 0,

        Ok = NoError,

        [Description("Unknown error.")]
        Unknown = 1,

        [Description("The remote call failed.")]
        RpcCallError = 2,

        [Description("The channel name is missing or nobody serves it.")]
        ChannelNameMissing = 3,

        [Description("The gRPC channel was not found.")]
        GrpcClientChannelNotFound = 4,

        [Description("No implementation was found for the called service.")]
        GrpcImplementationNotFound = 5,

        [Description("The server could not build the route for the call.")]
        GrpcServerConstructRoutingFailed = 6,

        [Description("The server failed while routing the call.")]
        GrpcServerRoutingFailed = 7,

        [Description("The communication over the channel failed.")]
        GrpcCommunicationFailed = 8,

        [Description("The session token is wrong.")]
        WrongSessionToken = 9,

        [Description("The session was not found.")]
        SessionNotFound = 10,

        [Description("The session has expired.")]
        SessionExpired = 11,

        [Description("The payload could not be encrypted.")]
        PayloadEncryptionFailed = 12,
    }
}
