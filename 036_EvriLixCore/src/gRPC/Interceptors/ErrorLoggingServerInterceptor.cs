/*
 * Wraps incoming IPC requests in the Melranex server interceptor chain and logs failures without
 * changing the outcome. Both execution paths call the base class first. A response with a non-zero
 * ErrorCode is logged and then returned unchanged. An exception is logged and then rethrown. The
 * two LogError overloads differ only by their second argument: one writes the error code and the
 * UTF-8 payload, the other writes the exception's type name and message.
 */
using System;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Chaining.Abstract;
using Melranex.Communication.Ipc.Core.Data;
using EvriLix.Core.Extensions;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Core.gRPC.Interceptors
{
    public class ErrorLoggingServerInterceptor : ServerInterceptorBase
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public override IpcResponse ExecuteRequest(IpcRequest request)
        {
            try
            {
                IpcResponse resp = base.ExecuteRequest(request);

                // The handler's error response is still sent back; the only extra effect is the
                // log line.
                if (resp.ErrorCode != 0)
                {
                    LogError(request, resp);
                }

                return resp;
            }
            catch (System.Exception ex)
            {
                LogError(request, ex);
                // A bare throw keeps the original stack trace, so the failure still reaches the
                // caller of the interceptor chain.
                throw;
            }
        }

        public override async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            try
            {
                IpcResponse resp = await base.ExecuteRequestAsync(request);

                if (resp.ErrorCode != 0)
                {
                    LogError(request, resp);
                }

                return resp;
            }
            catch (System.Exception ex)
            {
                LogError(request, ex);
                throw;
            }
        }

        private void LogError(IpcRequest request, IpcResponse response)
        {
            // The response payload is converted with ToUTF8StringValue for the message. No
            // exception is attached, and scope is 0.
            _logger.Error(
                message: $"Incoming gRPC call to method `{request.Method}` has generated an error with code `{response.ErrorCode}` and message `{response.Response.ToUTF8StringValue()}`",
                ex: null,
                scope: 0
            );
        }

        private void LogError(IpcRequest request, System.Exception ex)
        {
            // The null second argument means only the exception's type name and message are
            // logged, not its stack trace.
            _logger.Error(
                "Incoming gRPC call to method `" + request.Method + "` has thrown an exception `" + ex.GetType().Name +
                "`:\r\n`" + ex.Message + "`",
                null
            );
        }
    }
}
