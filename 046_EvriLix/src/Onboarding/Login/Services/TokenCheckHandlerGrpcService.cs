/*
 * Forwards token-check start and finish notifications received over gRPC to the UI as
 * TokenCheckChanged messages published on the UI thread.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Login;
using EvriLix.Data.Enums;
using EvriLix.Onboarding.Login.Messages;

namespace EvriLix.Onboarding.Login.Services;

[GrpcExport(ExportedType = typeof(ITokenCheckHandler), Owner = OwnerProcess.UI)]
public class TokenCheckHandlerGrpcService : ITokenCheckHandler
{
    private readonly IEventAggregator _eventAggregator;

    public TokenCheckHandlerGrpcService(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
    }

    /// <summary>
    /// Start sends true together with the login type; finish sends false and no login type.
    /// </summary>
    public Task TokenCheckStarted(LoginType loginType) => _eventAggregator.PublishOnUIThreadAsync(new TokenCheckChanged(true, loginType));

    public Task TokenCheckFinished() => _eventAggregator.PublishOnUIThreadAsync(new TokenCheckChanged(false));
}
