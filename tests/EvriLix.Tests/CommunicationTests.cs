using System;
using System.Threading.Tasks;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using Xunit;

namespace EvriLix.Tests;

public class CommunicationTests
{
    /// <summary>One process's side: hosts one channel, sends over the other.</summary>
    private class Side : CommunicationServiceBase
    {
        private readonly string _host;
        private readonly string _client;
        public Func<ProxyMessage, string> Answer = message => new JsonResponse().ToJson();

        public Side(string host, string client)
        {
            _host = host;
            _client = client;
        }

        protected override string HostChannelName => _host;
        protected override string ClientChannelName => _client;
        protected override bool IsSingleCallSession => false;
        protected override Task<string> OnHostInvoked(ProxyMessage message) => Task.FromResult(Answer(message));

        public Task<Result<T>> Send<T>(ProxyMessage message) where T : JsonResponse => SendClientMessageWithResponse<T>(message);
        public bool OtherSideActive => IsClientChannelActive();
    }

    private static (Side app, Side tray) StartBoth()
    {
        var id = Guid.NewGuid().ToString("N");
        var app = new Side("evrilix-app-" + id, "evrilix-tray-" + id);
        var tray = new Side("evrilix-tray-" + id, "evrilix-app-" + id);
        app.Initialize();
        tray.Initialize();
        return (app, tray);
    }

    [Fact]
    public async Task TheAppAsksTheTrayOverItsChannelAndReadsTheAnswer()
    {
        var (app, tray) = StartBoth();
        using (app)
        using (tray)
        {
            tray.Answer = message => message.MessageType == (int)SystrayMessageTypeEnum.GetSystrayVersion
                ? new VersionResponse(new Version(4, 2)).ToJson()
                : new JsonResponse(ErrorCode.MethodNotImplemented, "unknown").ToJson();

            Assert.True(app.OtherSideActive);
            var version = await app.Send<VersionResponse>(new ProxyMessage(SystrayMessageTypeEnum.GetSystrayVersion, (string)null));
            Assert.True(version.Success);
            Assert.Equal(new Version(4, 2), version.Value.ResponseValue);

            var unknown = await app.Send<JsonResponse>(new ProxyMessage(SystrayMessageTypeEnum.GetVersion));
            Assert.False(unknown.Success);
            Assert.Equal((int)ErrorCode.MethodNotImplemented, unknown.ErrorCode);
        }
    }

    [Fact]
    public async Task AFailingHandlerOrAnAbsentProcessGivesAFailedResult()
    {
        var (app, tray) = StartBoth();
        using (app)
        {
            app.Answer = _ => throw new InvalidOperationException("broken");
            var failed = await tray.Send<BooleanResponse>(new ProxyMessage(AppMessageTypeEnum.HasItemsFromLocker, "x"));
            Assert.False(failed.Success);
            Assert.Equal((int)ErrorCode.UnhandledException, failed.ErrorCode);
            Assert.Equal("broken", failed.Error);

            tray.Shutdown();
            Assert.False((await app.Send<JsonResponse>(new ProxyMessage(SystrayMessageTypeEnum.GetVersion))).Success);
        }
    }
}
