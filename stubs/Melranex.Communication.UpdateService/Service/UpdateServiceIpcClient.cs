// Stand-in for the maker's update-service library (Melranex.Communication.UpdateService), which is not in this
// repository: the product's client of the service's pipe, written from its callers (the update clients of 025, 046 and 059) over
// the chained IPC of 043/044. Compiled into EvriLix.Library (build/parts/043_MelranexCommunicationIpc.props).
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Chaining.Encryption;
using Melranex.Communication.Ipc.Chaining.Encryption.Interceptors;
using Melranex.Communication.Ipc.Chaining.Interfaces;
using Melranex.Communication.Ipc.Chaining.Transport;
using Melranex.Communication.Ipc.Common;
using Melranex.Communication.Ipc.Core;
using Melranex.Communication.Ipc.Core.Data;
using Melranex.Communication.Ipc.Data;
using Melranex.Communication.Ipc.Data.Abstract;
using Melranex.Communication.UpdateService.Data.Json;
using Newtonsoft.Json;

namespace Melranex.Communication.UpdateService.Service
{
    /// <summary>
    /// The product's side of the update service's pipe: a session is set up by a key exchange on
    /// first use, and each call goes as a JSON message encrypted with its key. A non-zero code in
    /// the answer is a failed result with the answer's text as details.
    /// </summary>
    public class UpdateServiceIpcClient
    {
        private readonly ClientSessionManager _sessionManager;
        private readonly ITransportClient _chain;

        public UpdateServiceIpcClient(string pipeName)
        {
            _sessionManager = new ClientSessionManager(() => new GrpcTransportClient(pipeName));
            _chain = new AesCbcEncryptionClientInterceptor(() => _sessionManager) { Next = new GrpcTransportClient(pipeName) };
        }

        public Task<RpcSession> GetSessionAsync()
        {
            return Task.Run(_sessionManager.GetSession);
        }

        public Task<RpcResult> RegisterProductV3(ProductRegistrationMessageV3 message, CancellationToken ct = default)
        {
            return Call(nameof(RegisterProductV3), message, ct);
        }

        public Task<RpcResult> RegisterProduct(ProductRegistrationMessage message, CancellationToken ct = default)
        {
            return Call(nameof(RegisterProduct), message, ct);
        }

        public Task<RpcResult> CheckForProductUpdates(CheckForProductUpdatesMessage message, CancellationToken ct = default)
        {
            return Call(nameof(CheckForProductUpdates), message, ct);
        }

        public Task<RpcResult> Heartbeat(SimpleProductRequestMessage message, CancellationToken ct = default)
        {
            return Call(nameof(Heartbeat), message, ct);
        }

        public Task<RpcResult<ServiceCapabilitiesMessage>> GetServiceCapabilities(CancellationToken ct = default)
        {
            return Query<ServiceCapabilitiesMessage>(nameof(GetServiceCapabilities), null, ct);
        }

        /// <summary>
        /// The latest release on the message's channel: its version, title and description.
        /// </summary>
        public Task<RpcResult<UpdateFoundMessage>> GetLatestRelease(GetLatestReleaseMessage message, CancellationToken ct = default)
        {
            return Query<UpdateFoundMessage>(nameof(GetLatestRelease), message, ct);
        }

        private async Task<RpcResult<T>> Query<T>(string method, JsonMessage message, CancellationToken ct) where T : JsonMessage
        {
            var response = await Send(method, message, ct);
            return response.ErrorCode != 0
                ? RpcResult<T>.Failure((ErrorCode)response.ErrorCode, Text(response))
                : RpcResult<T>.Success(JsonConvert.DeserializeObject<T>(Text(response)));
        }

        private async Task<RpcResult> Call(string method, JsonMessage message, CancellationToken ct)
        {
            var response = await Send(method, message, ct);
            return response.ErrorCode != 0 ? RpcResult.Failure((ErrorCode)response.ErrorCode, Text(response)) : RpcResult.Success();
        }

        private Task<IpcResponse> Send(string method, JsonMessage message, CancellationToken ct)
        {
            return _chain.ExecuteRequestAsync(new IpcRequest
            {
                Method = method,
                Payload = Encoding.UTF8.GetBytes(message == null ? "{}" : JsonConvert.SerializeObject(message)),
            }).WaitAsync(ct);
        }

        private static string Text(IpcResponse response)
        {
            return Encoding.UTF8.GetString(response.Response ?? new byte[0]);
        }
    }
}
