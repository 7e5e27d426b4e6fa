/*
 * Mirrors the client debug logging on the server chain, logging each incoming call, its response
 * and any exception at debug or error level. A hash-based tag links the entries of one request,
 * and payloads are Base64Url-encoded. Exceptions are rethrown after logging, so outer stages still
 * receive them.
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
    public class DebugLoggingServerInterceptor : ServerInterceptorBase
    {
        /// <summary>
        /// As in the client version, the logger is fetched statically rather than injected.
        /// </summary>
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public override IpcResponse ExecuteRequest(IpcRequest request)
        {
            // The tag is per request object: two requests whose hashes collide share a tag, so it
            // correlates entries but does not identify calls uniquely.
            var msgHash = request.GetHashCode().ToString("x8");

            try
            {
                LogRequest(msgHash, request);
                IpcResponse response = base.ExecuteRequest(request);
                // Runs only if the inner stage returns; otherwise the catch logs the failure
                // instead of a response.
                LogResponse(msgHash, request.Method, response);
                return response;
            }
            catch (System.Exception ex)
            {
                LogError(msgHash, request, ex);
                // Rethrows with the original stack trace after logging.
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
            _logger.Debug("[" + msgHash + "] Incoming gRPC method call to `" + request.Method + "` with payload `" +
                          Base64Url.Encode(request.Payload) + "`");
        }

        private void LogResponse(string msgHash, string method, IpcResponse response)
        {
            _logger.Debug("[" + msgHash + "] Incoming gRPC method `" + method +
                          "` generated response with code " + response.ErrorCode + ": `" +
                          Base64Url.Encode(response.Response) + "`");
        }

        /// <summary>
        /// Header pairs are listed in the order request.Headers enumerates them, each on a
        /// "&gt;&gt;" line, followed by the encoded payload and a blank line.
        /// </summary>
        private void LogError(string msgHash, IpcRequest request, System.Exception ex)
        {
            var errorBuilder = new StringBuilder();
            errorBuilder.AppendLine("[" + msgHash + "] Incoming gRPC call to method `" + request.Method +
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
