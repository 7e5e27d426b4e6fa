/*
 * Wraps an RPC outcome as an error code and details, plus an optional typed JSON message. Success
 * factories use ErrorCode.NoError with no details, and Failure factories carry no message, taking
 * details from an existing RpcResult, from the error code's description, or from the caller.
 */
using JetBrains.Annotations;
using Melranex.Communication.Ipc.Core;
using Melranex.Communication.Ipc.Data;
using Melranex.Communication.Ipc.Data.Abstract;
using Melranex.Communication.Ipc.Utils;

namespace Melranex.Communication.Ipc.Common
{
    public class RpcResult<T> : RpcResult where T : JsonMessage
    {
        [CanBeNull]
        public T Message { get; }

        protected RpcResult(ErrorCode errorCode, string errorDetails, [CanBeNull] T message) : base(errorCode, errorDetails)
        {
            Message = message;
        }

        private static RpcResult<T> Success()
        {
            return new RpcResult<T>(ErrorCode.NoError,
                null, null);
        }

        public static RpcResult<T> Success(T message)
        {
            return new RpcResult<T>(ErrorCode.NoError,
                null, message);
        }

        public static RpcResult<T> Failure(RpcResult rpcResult)
        {
            // Copies code and details from a result of any message type, so a failure can be
            // passed on retyped as RpcResult<T>.
            return new RpcResult<T>(rpcResult.ErrorCode, rpcResult.ErrorDetails, null);
        }

        public static RpcResult<T> Failure(ErrorCode errorCode)
        {
            return new RpcResult<T>(errorCode, errorCode.GetDescription(), null);
        }

        public static RpcResult<T> Failure(ErrorCode errorCode, string details)
        {
            return new RpcResult<T>(errorCode, details, null);
        }
    }
}
