/*
 * Exception carrying the failing RpcResult; as an UnauthorizedAccessException, it is caught by
 * handlers for that type.
 */
using System;
using Melranex.Communication.Ipc.Core;

namespace EvriLix.Services.UpdaterService.Exceptions
{
    internal class UpdateServiceSessionExpiredException : UnauthorizedAccessException
    {
        public RpcResult Result { get; }

        /// <summary>
        /// Uses the result's ErrorDetails as the message.
        /// </summary>
        public UpdateServiceSessionExpiredException(RpcResult result)
            : this(result, result.ErrorDetails)
        {
        }

        public UpdateServiceSessionExpiredException(RpcResult result, string message)
            : base(message)
        {
            Result = result;
        }
    }
}
