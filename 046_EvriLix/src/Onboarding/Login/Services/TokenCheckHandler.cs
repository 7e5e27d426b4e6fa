/*
 * Receives token-check start and finish calls as a gRPC service and republishes each as a
 * TokenCheckChanged message on the UI thread through the event aggregator, so UI handlers need no
 * thread marshalling of their own.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Login;
using EvriLix.Data.Enums;
using EvriLix.Onboarding.Login.Messages;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Onboarding.Login.Services;

public class TokenCheckHandler : IGrpcService<ITokenCheckHandler>, ITokenCheckHandler
{
    private readonly IEventAggregator _eventAggregator;

    public TokenCheckHandler(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
    }
    
    public Task TokenCheckStarted(LoginType loginType)
    {
        return _eventAggregator.PublishOnUIThreadAsync(new TokenCheckChanged(true, loginType));
    }

    public Task TokenCheckFinished()
    {
        // The finished message carries only false; no login type is passed for it.
        return _eventAggregator.PublishOnUIThreadAsync(new TokenCheckChanged(false));
    }
}
