using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Analytics.Services.Topics.Sync;
using EvriLix.Core.Topics.Sync;
using EvriLix.Core.gRPC;
using Grpc.Core;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Cache;
using Melranex.Communication.Ipc.Chaining.Encryption;
using Melranex.Communication.Ipc.Chaining.Encryption.Interceptors;
using Melranex.Communication.Ipc.Chaining.Interceptors;
using Melranex.Communication.Ipc.Chaining.Routing.Builders;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Chaining.Routing.Server;
using Melranex.Communication.Ipc.Chaining.Transport;
using Melranex.Communication.Ipc.Data;
using Melranex.Communication.Ipc.Helpers;
using Melranex.Communication.Ipc.Routing.Server;
using Melranex.Communication.Ipc.Routing.Utils;
using Xunit;

namespace EvriLix.Tests;

public interface IEchoService
{
    Task<string> Echo(string text, int times);

    Task Fail(string reason);
}

public interface IListService
{
    List<int> Numbers();
}

public class EchoService : IGrpcService<IEchoService>, IEchoService
{
    public Task<string> Echo(string text, int times) => Task.FromResult(string.Concat(System.Linq.Enumerable.Repeat(text, times)));

    public Task Fail(string reason) => throw new InvalidOperationException(reason);
}

/// <summary>A served class as most of the programs' are: its service interface alone, no IGrpcService.</summary>
public class PlainEchoService : IEchoService
{
    public Task<string> Echo(string text, int times) => Task.FromResult(string.Concat(System.Linq.Enumerable.Repeat(text, times)));

    public Task Fail(string reason) => throw new InvalidOperationException(reason);
}

public class IpcTests
{
    private static string NewChannel() => "evrilix-test/" + Guid.NewGuid().ToString("N");

    /// <summary>The app's and the tray's chain: gzip, retry, encryption, then the pipe transport.</summary>
    private static (GrpcTransportServer server, ChainableRoutingIpcClient client) StartChain(string channel, ServerSessionManager sessions)
    {
        var server = new ChainableRoutingIpcServerBuilder(channel)
            .Add<AesCbcEncryptionServerInterceptor>(sessions)
            .Add<GzipServerInterceptor>()
            .Terminate(new ChainableRoutingIpcServer(new IGrpcServiceBuilder[] { new EchoService() }, channel))
            .Build();
        server.Start();
        var transport = new Lazy<GrpcTransportClient>(() => new GrpcTransportClient(channel));
        var client = new ChainableRoutingIpcClientBuilder()
            .Add<GzipClientInterceptor>()
            .Add<AesCbcEncryptionClientInterceptor>((Func<Melranex.Communication.Ipc.Chaining.Encryption.Interfaces.IClientSessionManager>)(() =>
                new ClientSessionManagerBuilder().Terminate(() => transport.Value).Build()))
            .Terminate(() => transport.Value)
            .Build();
        return (server, client);
    }

    [Fact]
    public async Task ChainedClientCallsTheServiceOfAnotherProcessOverTheNamedPipe()
    {
        var (server, client) = StartChain(NewChannel(), new ServerSessionManager());
        using (server)
        {
            Assert.Equal("abab", await client.Get<IEchoService>().Echo("ab", 2));
        }
    }

    [Fact]
    public async Task ProcessesJoinedThroughTheContainerCallEachOther()
    {
        // As the tray and the app set up their IPC: the server chain and the services in one
        // container, the client chain and the service clients in the other.
        var channel = NewChannel();
        var serverBuilder = new ContainerBuilder();
        serverBuilder.RegisterGrpcServiceType<PlainEchoService>();
        ChainableIpcBuilder.RegisterGrpcServerChain(serverBuilder, channel);
        using var serverContainer = serverBuilder.Build();
        using var transportServer = serverContainer.Resolve<GrpcTransportServer>();
        transportServer.Start();
        // The process's own classes take the served instance through its service interface.
        Assert.Same(serverContainer.Resolve<PlainEchoService>(), serverContainer.Resolve<IEchoService>());

        var clientBuilder = new ContainerBuilder();
        var router = ChainableIpcBuilder.BuildGrpcClientChain(clientBuilder, () => new GrpcTransportClient(channel), true);
        clientBuilder.RegisterClientOfType<IEchoService>(router);
        using var clientContainer = clientBuilder.Build();

        Assert.Equal("okok", await clientContainer.Resolve<IEchoService>().Echo("ok", 2));
    }

    [Fact]
    public async Task ChainedServiceErrorsReachTheCallerWithTheirCode()
    {
        var (server, client) = StartChain(NewChannel(), new ServerSessionManager());
        using (server)
        {
            var failed = await Assert.ThrowsAsync<MelranexClientGrpcException>(() => client.Get<IEchoService>().Fail("broken"));
            Assert.Equal(ErrorCode.GrpcServerRoutingFailed, failed.Code);
            Assert.Contains("broken", failed.Message);

            var unknown = await Assert.ThrowsAsync<MelranexClientGrpcException>(() => client.Get<IListServiceAsync>().Count());
            Assert.Equal(ErrorCode.GrpcServerConstructRoutingFailed, unknown.Code);
        }
    }

    public interface IListServiceAsync
    {
        Task<int> Count();
    }

    [Fact]
    public async Task ClientExchangesKeysAgainWhenTheServerLostItsSession()
    {
        var channel = NewChannel();
        var (server, client) = StartChain(channel, new ServerSessionManager());
        var echo = client.Get<IEchoService>();
        Assert.Equal("a", await echo.Echo("a", 1));
        server.Dispose();

        var (restarted, _) = StartChain(channel, new ServerSessionManager());
        using (restarted)
        {
            Assert.Equal("bb", await echo.Echo("b", 2));
        }
    }

    [Fact]
    public async Task ACallToAPipeThatNobodyServesIsUnavailable()
    {
        var transport = new GrpcTransportClient(NewChannel());
        var failed = await Assert.ThrowsAsync<RpcException>(() => transport.ExecuteRequestAsync(new Melranex.Communication.Ipc.Core.Data.IpcRequest { Method = "I:M" }));
        Assert.Equal(StatusCode.Unavailable, failed.StatusCode);

        var channel = NewChannel();
        Assert.False(await ClientUtilities.PingChannel(channel));
        var routed = await Assert.ThrowsAsync<MelranexClientGrpcException>(() => ClientUtilities.ChannelToClient<IEchoService>(channel).Echo("a", 1));
        Assert.Equal(ErrorCode.GrpcClientChannelNotFound, routed.Code);
    }

    [Fact]
    public async Task RoutingRouterServesItsServicesAndItsServerInfo()
    {
        var channel = NewChannel();
        using (new MelranexGrpcServerRouter(channel, "", new IGrpcServiceBuilder[] { new EchoService() }))
        {
            Assert.True(await ClientUtilities.PingChannel(channel));
            var echo = ClientUtilities.ChannelToClient<IEchoService>(channel);
            Assert.Equal("xyxyxy", await echo.Echo("xy", 3));
            Assert.Equal(channel, ClientUtilities.GetClientChannelName(echo));

            var failed = await Assert.ThrowsAsync<MelranexClientGrpcException>(() => echo.Fail("no"));
            Assert.Equal(ErrorCode.GrpcServerRoutingFailed, failed.Code);
        }
    }

    [Fact]
    public void PipeToolsFindAServedPipeAndItsServerProcess()
    {
        var channel = "evrilix-test-" + Guid.NewGuid().ToString("N");
        using var server = new GrpcTransportServer(channel, null);
        server.Start();

        Assert.Equal(new[] { channel }, Melranex.Communication.Ipc.Core.Utils.PipeTools.GetPipes(System.Text.RegularExpressions.Regex.Escape(channel)));
        Assert.Equal(Environment.ProcessId, Melranex.Communication.Ipc.Core.Utils.PipeTools.GetNamedPipeServerProcessId(".", channel));
        Assert.Equal(0, Melranex.Communication.Ipc.Core.Utils.PipeTools.GetNamedPipeServerProcessId(".", channel + "-nobody"));
    }

    [Fact]
    public void RouterRefusesServicesThatCannotTravelOverIpc()
    {
        using var router = new MelranexGrpcServerRouter(NewChannel());
        Assert.Throws<InvalidOperationException>(() => router.RegisterService<IListService>(new ListService()));
        Assert.Throws<MelranexClientGrpcException>(() => router.RegisterService<IEchoService>(null));

        // A sync result's sharees are a list, which the IPC carries: the tray serves the analytics module's sync events.
        router.RegisterService<ISyncEventsService>(new SyncEventsService(null, null));
        Assert.True(router.Implementors.ContainsKey(typeof(ISyncEventsService).FullName));
    }

    private class ListService : IListService
    {
        public List<int> Numbers() => new List<int>();
    }

    [Fact]
    public async Task CacheDictionaryEntriesExpireAfterTheirLifetime()
    {
        using var cache = new CacheDictionary<string, int>(TimeSpan.FromSeconds(1));
        cache.Add("a", 1);
        Assert.True(cache.TryGetValue("a", out var value));
        Assert.Equal(1, value);

        await Task.Delay(3000);
        // MemoryCache removes expired entries on access.
        Assert.False(cache.TryGetValue("a", out _));
        Assert.False(cache.ContainsKey("a"));
        Assert.Throws<KeyNotFoundException>(() => cache.Refresh("missing"));
    }

    [Fact]
    public void CacheDictionaryRemoveOfAnAbsentKeyReturnsFalse()
    {
        using var cache = new CacheDictionary<string, int>(TimeSpan.FromMinutes(1));
        cache.Add("a", 1);
        Assert.True(cache.Remove("a"));
        Assert.False(cache.Remove("a"));
    }
}
