using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using EvriLix.Updater;
using Google.Protobuf;
using MediatR;
using Melranex.Communication.Ipc.Chaining.Encryption.Interceptors;
using Melranex.Communication.Ipc.Chaining.Encryption.Interfaces;
using Melranex.Communication.Ipc.Chaining.Transport;
using Melranex.Communication.Ipc.Core;
using Melranex.Communication.Ipc.Core.Data;
using Melranex.Communication.UpdateService.Data.Enums;
using Melranex.Communication.UpdateService.Data.Json;
using Melranex.Communication.UpdateService.Product;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Xunit;

namespace EvriLix.Tests;

public class UpdateServiceTests
{
    /// <summary>Records the calls made on an interface; Task-returning members complete at once.</summary>
    public class Recorder : DispatchProxy
    {
        public readonly List<object> Calls = new();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add(args.Length > 0 ? args[0] : targetMethod.Name);
            return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : targetMethod.ReturnType == typeof(bool) ? false : null;
        }
    }

    private sealed class FixedSession : IClientSessionManager
    {
        public RpcSession Session;
        public RpcSession GetSession() => Session;
        public void Reset() { }
    }

    private static RpcSession NewSession()
    {
        using var own = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        using var peer = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        return RpcSession.Create(own, peer.ExportSubjectPublicKeyInfo(), ByteString.CopyFrom(RandomNumberGenerator.GetBytes(16)));
    }

    private static async Task<UpdateFoundMessage> OfferUpdate(RpcSession session, string version)
    {
        var service = new AesCbcEncryptionClientInterceptor(() => new FixedSession { Session = session })
        {
            Next = new GrpcTransportClient(ProductIpcServer.ChannelName(session)),
        };
        var response = await service.ExecuteRequestAsync(new IpcRequest
        {
            Method = "OnUpdatesFound",
            Payload = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new UpdateFoundMessage { Version = version })),
        });
        Assert.Equal(0, response.ErrorCode);
        return JsonConvert.DeserializeObject<UpdateFoundMessage>(Encoding.UTF8.GetString(response.Response));
    }

    [Fact]
    public async Task TheServiceIsToldToDownloadOnlyAnUpdateNewerThanTheRunningVersion()
    {
        var session = NewSession();
        var mediator = DispatchProxy.Create<IMediator, Recorder>();
        using var host = new ProductHost(DispatchProxy.Create<IExceptionHandler<ProductHost>, Recorder>(), new RuntimeInformation(),
            NullLogger<ProductHost>.Instance, session, mediator);

        Assert.Equal(DownloadAction.Cancel, (await OfferUpdate(session, CoreSettings.Version.ToString())).DownloadAction);
        Assert.Empty(((Recorder)(object)mediator).Calls);

        Assert.Equal(DownloadAction.Download, (await OfferUpdate(session, "999.0")).DownloadAction);
        Assert.IsType<AppUpdateFoundMessage>(Assert.Single(((Recorder)(object)mediator).Calls));
    }
}
