using Melranex.Communication.Ipc.Data;

namespace Melranex.Communication.Ipc.Core
{
    /// <summary>
    /// Result of a call without a reply: a code, zero on success, and the details of a failure.
    /// </summary>
    public class RpcResult
    {
        protected RpcResult(ErrorCode errorCode, string errorDetails)
        {
            ErrorCode = errorCode;
            ErrorDetails = errorDetails;
        }

        public ErrorCode ErrorCode { get; }

        public string ErrorDetails { get; }

        public bool IsSuccess => ErrorCode == ErrorCode.NoError;

        public static RpcResult Success()
        {
            return new RpcResult(ErrorCode.NoError, null);
        }

        public static RpcResult Failure(ErrorCode errorCode, string details)
        {
            return new RpcResult(errorCode, details);
        }
    }
}
