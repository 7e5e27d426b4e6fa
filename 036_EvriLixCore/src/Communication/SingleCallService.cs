using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;

namespace EvriLix.Core.Communication
{
    /// <summary>
    /// One message to the tray process, answered before the call returns, over a connection of its
    /// own: for callers that host no channel of their own.
    /// </summary>
    public static class SingleCallService
    {
        public static Result<T> MakeCall<T>(ProxyMessage message) where T : JsonResponse
        {
            return Task.Run(() => new TrayCall().Send<T>(message)).GetAwaiter().GetResult();
        }

        private class TrayCall : CommunicationServiceBase
        {
            protected override string HostChannelName => null;

            protected override string ClientChannelName => "EvriLix-systray-communication-channel";

            protected override bool IsSingleCallSession => true;

            protected override Task<string> OnHostInvoked(ProxyMessage message) => Task.FromResult(new JsonResponse().ToJson());

            public Task<Result<T>> Send<T>(ProxyMessage message) where T : JsonResponse => SendClientMessageWithResponse<T>(message);
        }
    }
}
