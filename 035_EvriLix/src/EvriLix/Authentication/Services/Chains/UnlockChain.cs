/*
 * Unlocks the existing user key pair with the password, verifies that it is unlocked, then uses it
 * to unlock RalveRia. It then sends the local sign-in analytics event, publishes
 * UserKeyPairUnlockedMessage and runs the init chain. The steps run in strict sequence with no
 * catch, so an exception at any step stops the rest.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Analytics;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;
using Melranex.SecureData;

namespace EvriLix.Authentication.Services.Chains;

public class UnlockChain : IUnlockChain
{
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly IRalveRiaUnlocker _ralveRiaUnlocker;
    private readonly IMediator _mediator;
    private readonly IAnalyticsService _analyticsService;
    private readonly IInitChain _initChain;
    private readonly ILogger<UnlockChain> _logger;

    public UnlockChain(
        IUserKeyPairManager userKeyPairManager,
        IRalveRiaUnlocker ralveRiaUnlocker,
        IMediator mediator,
        IAnalyticsService analyticsService,
        IInitChain initChain,
        ILogger<UnlockChain> logger)
    {
        _userKeyPairManager = userKeyPairManager;
        _ralveRiaUnlocker = ralveRiaUnlocker;
        _mediator = mediator;
        _analyticsService = analyticsService;
        _initChain = initChain;
        _logger = logger;
    }

    public async Task Unlock(SecureValue password, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Unlocking user key pair");
        _userKeyPairManager.UnlockKeyPair(password);
        // Confirms the unlock before the pair is handed to RalveRia.
        _userKeyPairManager.EnsureKeyPairUnlocked();

        _logger.LogInformation("Unlocking RalveRia");
        // Unlocking RalveRia needs the key pair that the two steps above unlocked.
        await _ralveRiaUnlocker.Unlock(_userKeyPairManager.KeyPair, cancellationToken);
        _analyticsService.SendEvent(AnalyticsEvent.LocalSignIn);

        // Awaited before Init, so the unlocked message is published before initialization begins.
        await _mediator.Publish(new UserKeyPairUnlockedMessage(), cancellationToken);

        _logger.LogInformation("Starting init chain");
        await _initChain.Init(cancellationToken);
    }
}
