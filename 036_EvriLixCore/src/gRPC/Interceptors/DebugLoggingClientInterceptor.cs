/*
 * Logs every outgoing IPC call at debug level around the next stage of the client chain, in both
 * synchronous and asynchronous forms. Each call gets a tag from the request's hash code, and that
 * tag prefixes its request, response and error entries so they can be matched. Payloads and
 * responses are written as Base64Url; exceptions are logged with the request headers and then
 * rethrown.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Chaining.Abstract;
using Melranex.Communication.Ipc.Core.Data;
using Melranex.Communication.Ipc.Core.Utils;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Core.gRPC.Interceptors
{
    public class DebugLoggingClientInterceptor : ClientInterceptorBase
    {
        /// <summary>
        /// The logger comes from the static initializer rather than the constructor, so the
        /// interceptor needs no injected dependencies.
        /// </summary>
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public override IpcResponse ExecuteRequest(IpcRequest request)
        {
            // Formats the hash as eight lowercase hex digits: 255 becomes "000000ff", and -1
            // becomes "ffffffff".
            var msgHash = request.GetHashCode().ToString("x8");

            try
            {
                LogRequest(msgHash, request);
                IpcResponse response = base.ExecuteRequest(request);
                // A response carrying an error code is logged here like any other; only thrown
                // exceptions reach LogError.
                LogResponse(msgHash, request.Method, response);
                return response;
            }
            catch (System.Exception ex)
            {
                LogError(msgHash, request, ex);
                // A bare throw keeps the original stack trace for callers.
                throw;
            }
        }

        public override async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            var msgHash = request.GetHashCode().ToString("x8");

            try
            {
                LogRequest(msgHash, request);
                IpcResponse response = await base.ExecuteRequestAsync(request);
                LogResponse(msgHash, request.Method, response);
                return response;
            }
            catch (System.Exception ex)
            {
                LogError(msgHash, request, ex);
                throw;
            }
        }

        private void LogRequest(string msgHash, IpcRequest request)
        {
            _logger.Debug("[" + msgHash + "] Calling gRPC method `" + request.Method + "` with payload `" +
                          Base64Url.Encode(request.Payload) + "`");
        }

        private void LogResponse(string msgHash, string method, IpcResponse response)
        {
            _logger.Debug("[" + msgHash + "] Outgoing gRPC method `" + method + "` returned response with code " +
                          response.ErrorCode + ": `" + Base64Url.Encode(response.Response) + "`");
        }

        /// <summary>
        /// Builds one multi-line entry: a header naming the method and exception type, one
        /// "&gt;&gt;" line per request header, then the encoded payload.
        /// </summary>
        private void LogError(string msgHash, IpcRequest request, System.Exception ex)
        {
            var errorBuilder = new StringBuilder();
            errorBuilder.AppendLine("[" + msgHash + "] Outgoing gRPC call to method `" + request.Method +
                                    "` has thrown an exception " + ex.GetType().Name + "!");
            errorBuilder.AppendLine("> Headers:");
            foreach (var pair in request.Headers)
            {
                errorBuilder.AppendLine(">> " + pair.Key + "=" + pair.Value);
            }

            errorBuilder.AppendLine("> Payload:");
            errorBuilder.AppendLine(Base64Url.Encode(request.Payload));
            errorBuilder.AppendLine();
            _logger.Error(errorBuilder.ToString(), ex);
        }
    }
}
