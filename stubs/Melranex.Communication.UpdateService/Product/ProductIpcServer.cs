// Stand-in for the maker's update-service library (Melranex.Communication.UpdateService), which is not in this
// repository: the product's server of the service's callbacks, written from its callers (the update clients of 025, 046 and 059) over
// the chained IPC of 043/044. Compiled into EvriLix.Library (build/parts/043_MelranexCommunicationIpc.props).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Chaining.Interfaces;
using Melranex.Communication.Ipc.Chaining.Transport;
using Melranex.Communication.Ipc.Core;
using Melranex.Communication.Ipc.Core.Data;
using Melranex.Communication.Ipc.Core.Utils;
using Melranex.Communication.Ipc.Data;
using Melranex.Communication.UpdateService.Data.Json;
using Newtonsoft.Json;

namespace Melranex.Communication.UpdateService.Product
{
    /// <summary>
    /// Serves the update service's callbacks for one session, on the pipe <see cref="ChannelName"/>
    /// names after the session's token. A callback is taken only when encrypted with the session's
    /// key; it goes to the handler set for it, and the answer carries the handler's result code and
    /// the message as the handler left it (the service reads the chosen action from it).
    /// </summary>
    public class ProductIpcServer : IServer, IDisposable
    {
        private readonly RpcSession _session;
        private readonly GrpcTransportServer _server;

        public ProductIpcServer(RpcSession session)
        {
            _session = session;
            _server = new GrpcTransportServer(ChannelName(session), this);
            _server.Start();
        }

        public Func<UpdateFoundMessage, Task<RpcResult>> OnUpdatesFound { get; set; }

        public Func<UpdateDownloadedMessage, Task<RpcResult>> OnUpdatesDownloaded { get; set; }

        public Func<Task<RpcResult>> OnNoUpdatesFound { get; set; }

        public Func<UpdateInstallResultMessage, Task<RpcResult>> OnAppShutdownRequired { get; set; }

        public Func<UpdateInstallResultMessage, Task<RpcResult>> OnSystemRebootRequired { get; set; }

        public Func<UpdateInstallResultMessage, Task<RpcResult>> OnUpdatesInstalled { get; set; }

        public Func<UpdateInstallResultMessage, Task<RpcResult>> OnUpdatesFailedToInstall { get; set; }

        public static string ChannelName(RpcSession session)
        {
            return "UpdateServiceProduct-" + Base64Url.Encode(session.Token.ToByteArray());
        }

        public IpcResponse ExecuteRequest(IpcRequest request)
        {
            return ExecuteRequestAsync(request).GetAwaiter().GetResult();
        }

        public async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            if (!request.Headers.TryGetValue("Session", out var token) || token != Base64Url.Encode(_session.Token.ToByteArray()) ||
                !request.Headers.TryGetValue("Iv", out var iv) ||
                !_session.DecryptData(request.Payload, Base64Url.Decode(iv), out var payload))
            {
                return new IpcResponse { ErrorCode = (int)ErrorCode.WrongSessionToken, Response = Encoding.UTF8.GetBytes("The session token is wrong.") };
            }

            var json = Encoding.UTF8.GetString(payload);
            switch (request.Method)
            {
                case nameof(OnUpdatesFound):
                    return await Dispatch(OnUpdatesFound, json);
                case nameof(OnUpdatesDownloaded):
                    return await Dispatch(OnUpdatesDownloaded, json);
                case nameof(OnNoUpdatesFound):
                    return OnNoUpdatesFound == null ? NotHandled() : Answer(await OnNoUpdatesFound(), null);
                case nameof(OnAppShutdownRequired):
                    return await Dispatch(OnAppShutdownRequired, json);
                case nameof(OnSystemRebootRequired):
                    return await Dispatch(OnSystemRebootRequired, json);
                case nameof(OnUpdatesInstalled):
                    return await Dispatch(OnUpdatesInstalled, json);
                case nameof(OnUpdatesFailedToInstall):
                    return await Dispatch(OnUpdatesFailedToInstall, json);
                default:
                    return NotHandled();
            }
        }

        private async Task<IpcResponse> Dispatch<T>(Func<T, Task<RpcResult>> handler, string json)
        {
            if (handler == null)
            {
                return NotHandled();
            }

            var message = JsonConvert.DeserializeObject<T>(json);
            var result = await handler(message);
            return Answer(result, message);
        }

        private IpcResponse NotHandled()
        {
            return Answer(RpcResult.Failure(ErrorCode.GrpcImplementationNotFound, null), null);
        }

        private IpcResponse Answer(RpcResult result, object message)
        {
            var text = result.IsSuccess ? JsonConvert.SerializeObject(message) : result.ErrorDetails ?? result.ErrorCode.ToString();
            if (!_session.EncryptData(Encoding.UTF8.GetBytes(text), out var iv, out var encrypted))
            {
                return new IpcResponse { ErrorCode = (int)ErrorCode.PayloadEncryptionFailed };
            }

            return new IpcResponse
            {
                ErrorCode = (int)result.ErrorCode,
                Response = encrypted,
                Headers = new Dictionary<string, string> { ["Iv"] = Base64Url.Encode(iv) },
            };
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
