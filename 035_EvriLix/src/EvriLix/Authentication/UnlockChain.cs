/*
 * Unlocks the user's key pair with a password, then brings dependent services up in a fixed order.
 * RalveRia is unlocked with that key pair, the shell COM objects are created when the sync root is
 * connected, and then the analytics event, the unlocked message and the init chain follow. There
 * is no catch, so a failure in any step stops the later ones and propagates to the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using OneOf;

namespace EvriLix.Authentication;

public class UnlockChain(
    IUserKeyPairManager userKeyPairManager,
    IRalveRiaUnlocker ralveRiaUnlocker,
    IMediator mediator,
    IAnalyticsService analyticsService,
    IInitChain initChain,
    ISyncRootRegistrar syncRootRegistrar,
    IComRegistrar comRegistrar,
    ILogger<UnlockChain> logger) : IUnlockChain
{
    private readonly ISyncRootRegistrar _syncRootRegistrar = syncRootRegistrar;
    private readonly IComRegistrar _comRegistrar = comRegistrar;
    private readonly IUserKeyPairManager _userKeyPairManager = userKeyPairManager;
    private readonly IRalveRiaUnlocker _ralveRiaUnlocker = ralveRiaUnlocker;
    private readonly IMediator _mediator = mediator;
    private readonly IAnalyticsService _analyticsService = analyticsService;
    private readonly IInitChain _initChain = initChain;
    private readonly ILogger<UnlockChain> _logger = logger;

    public async Task Unlock(SecureValue password, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Unlocking user key pair");
        _userKeyPairManager.UnlockKeyPair(password);
        _userKeyPairManager.EnsureKeyPairUnlocked();

        _logger.LogInformation("Unlocking RalveRia");
        await _ralveRiaUnlocker.Unlock(_userKeyPairManager.KeyPair, cancellationToken);

        // The COM objects are created only when the sync root registrar reports a connection;
        // otherwise this step is skipped.
        if (_syncRootRegistrar.IsConnected)
        {
            _logger.LogInformation("Registering the shell COM objects now that the key pair is unlocked");
            _comRegistrar.CreateObjects();
        }

        _analyticsService.SendEvent(AnalyticsEvent.UnlockSuccessful);
        await _mediator.Publish(new UserKeyPairUnlockedMessage(), cancellationToken);

        _logger.LogInformation("Starting init chain");
        await _initChain.Init(cancellationToken);
    }
}
