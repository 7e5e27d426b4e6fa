using System;
using Melranex.Communication.Ipc.Data;

namespace Melranex.Communication.Ipc.Annotations
{
    /// <summary>
    /// An IPC call that failed, on either side; the code travels back to the caller with the
    /// message.
    /// </summary>
    public class MelranexClientGrpcException : Exception
    {
        public MelranexClientGrpcException(string message, ErrorCode code = ErrorCode.Unknown, Exception innerException = null)
            : base(message, innerException)
        {
            Code = code;
        }

        public ErrorCode Code { get; }
    }
}
