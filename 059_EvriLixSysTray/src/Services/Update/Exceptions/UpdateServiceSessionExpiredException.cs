using System;
using Melranex.Communication.Ipc.Core;

namespace EvriLix.SysTray.Services.Update.Exceptions
{
    // This exception is for showing corresponding error message when the session has expired.
    internal class UpdateServiceSessionExpiredException : UnauthorizedAccessException
    {
        public RpcResult Result { get; }

        /// <summary>
        /// The single-argument form uses the result's ErrorDetails as the exception message.
        /// </summary>
        public UpdateServiceSessionExpiredException(RpcResult result)
            : this(result, result.ErrorDetails)
        {
        }

        public UpdateServiceSessionExpiredException(RpcResult result, string message)
            : base(message)
        {
            // Kept so the handler showing the session-expired message can inspect the originating
            // RPC result.
            Result = result;
        }
    }
}
