/*
 * Wraps outgoing IPC requests in the Melranex interceptor chain and logs failures without changing
 * the outcome. The blocking path and the async path both hand the request to the base class. A
 * response with a non-zero ErrorCode is logged and then still returned. An exception is logged and
 * then rethrown. Each log line names the request's Method, followed either by the error code with
 * the response payload converted to UTF-8 text, or by the exception's type name and message.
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
    public class ErrorLoggingClientInterceptor : ClientInterceptorBase
    {
        /// <summary>
        /// Each interceptor instance gets its logger from MelranexLoggerInitializer.GetInstance
        /// when the instance is created.
        /// </summary>
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public override IpcResponse ExecuteRequest(IpcRequest request)
        {
            try
            {
                IpcResponse resp = base.ExecuteRequest(request);

                // A non-zero code is only logged, so the caller still receives the response and
                // must check ErrorCode itself.
                if (resp.ErrorCode != 0)
                {
                    LogError(request, resp);
                }

                return resp;
            }
            catch (System.Exception ex)
            {
                LogException(request, ex);
                // A bare throw keeps the original stack trace, so logging never hides the failure
                // from the caller.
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
                LogException(request, ex);
                throw;
            }
        }

        private void LogError(IpcRequest request, IpcResponse response)
        {
            // The payload goes into the text through ToUTF8StringValue. No exception object is
            // attached, and scope is 0.
            _logger.Error(
                message: $"Outgoing gRPC call to method `{request.Method}` has generated an error with code `{response.ErrorCode}` and message `{response.Response.ToUTF8StringValue()}`",
                ex: null,
                scope: 0
            );
        }

        private void LogException(IpcRequest request, System.Exception ex)
        {
            // The exception object itself is passed as null, so only its type name and message
            // reach the log, not its stack trace.
            _logger.Error(
                "Outgoing gRPC call to method `" + request.Method + "` has thrown an exception `" + ex.GetType().Name +
                "`:\r\n`" + ex.Message + "`",
                null
            );
        }
    }
}
