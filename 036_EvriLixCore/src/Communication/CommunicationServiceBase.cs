using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Routing.Server;
using Melranex.Communication.Ipc.Routing.Utils;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Logging;

namespace EvriLix.Core.Communication
{
    /// <summary>
    /// The one call that the main app and the tray serve each other on their channels: a
    /// <see cref="ProxyMessage"/> in, the JSON of a <see cref="JsonResponse"/> out.
    /// </summary>
    public interface IProxyMessageHost
    {
        Task<string> Invoke(ProxyMessage message);
    }

    /// <summary>
    /// Messaging between the main app and the tray process: each side hosts its own named channel,
    /// where <see cref="OnHostInvoked"/> answers the other side's messages, and sends its messages
    /// over the other side's channel.
    /// </summary>
    public abstract class CommunicationServiceBase : IDisposable
    {
        private readonly object _lock = new object();
        private MelranexGrpcServerRouter _host;
        private IProxyMessageHost _client;

        /// <summary>
        /// Raised when this side's channel cannot be hosted: the other process cannot reach it.
        /// </summary>
        public event EventHandler CloseAppRequested;

        protected abstract string HostChannelName { get; }

        protected abstract string ClientChannelName { get; }

        /// <summary>
        /// True: every message goes over a connection of its own, none is kept between calls.
        /// </summary>
        protected abstract bool IsSingleCallSession { get; }

        /// <summary>
        /// Answers a message of the other process with the JSON of a <see cref="JsonResponse"/>.
        /// </summary>
        protected abstract Task<string> OnHostInvoked(ProxyMessage message);

        public void Initialize()
        {
            try
            {
                lock (_lock)
                {
                    _host ??= new MelranexGrpcServerRouter(HostChannelName, string.Empty,
                        new IGrpcServiceBuilder[] { new HostService(this) });
                }
            }
            catch (System.Exception ex)
            {
                MelranexLoggerInitializer.GetInstance()?.Error($"Unable to host the communication channel {HostChannelName}", ex);
                CloseAppRequested?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Shutdown()
        {
            lock (_lock)
            {
                _host?.Dispose();
                _host = null;
                _client = null;
            }
        }

        /// <summary>
        /// True while the other process serves its channel.
        /// </summary>
        protected bool IsClientChannelActive()
        {
            return CommunicationHelper.IsOtherAppActive(ClientChannelName);
        }

        /// <summary>
        /// Sends the message over the other process's channel and reads its answer as T: a failed
        /// result when the call fails or the answer carries an error code.
        /// </summary>
        protected async Task<Result<T>> SendClientMessageWithResponse<T>(ProxyMessage message) where T : JsonResponse
        {
            try
            {
                var json = await GetClient(message.InvalidateSession).Invoke(message);
                var response = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);
                if (response == null)
                {
                    return Result.Fail<T>(ErrorCode.ResponsePayloadError.ToString(), (int)ErrorCode.ResponsePayloadError);
                }

                return response.ErrorCode == ErrorCode.NoError
                    ? Result.Ok(response)
                    : Result.Fail(response.ErrorMessage ?? response.ErrorCode.ToString(), (int)response.ErrorCode, response);
            }
            catch (System.Exception ex)
            {
                MelranexLoggerInitializer.GetInstance()?.Error($"Message {message.MessageType} to {ClientChannelName} failed", ex);
                return Result.Fail<T>(ex);
            }
        }

        private IProxyMessageHost GetClient(bool invalidateSession)
        {
            if (IsSingleCallSession || invalidateSession)
            {
                return ClientUtilities.ChannelToClient<IProxyMessageHost>(ClientChannelName);
            }

            lock (_lock)
            {
                return _client ??= ClientUtilities.ChannelToClient<IProxyMessageHost>(ClientChannelName);
            }
        }

        public void Dispose()
        {
            Shutdown();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// What the channel serves: hands each message to the owner; an exception becomes the
        /// error of the answer.
        /// </summary>
        private class HostService : IGrpcService<IProxyMessageHost>, IProxyMessageHost
        {
            private readonly CommunicationServiceBase _owner;

            public HostService(CommunicationServiceBase owner)
            {
                _owner = owner;
            }

            public async Task<string> Invoke(ProxyMessage message)
            {
                try
                {
                    return await _owner.OnHostInvoked(message);
                }
                catch (System.Exception ex)
                {
                    MelranexLoggerInitializer.GetInstance()?.Error($"Handling message {message?.MessageType} failed", ex);
                    return new JsonResponse(ErrorCode.UnhandledException, ex.Message).ToJson();
                }
            }
        }
    }
}
