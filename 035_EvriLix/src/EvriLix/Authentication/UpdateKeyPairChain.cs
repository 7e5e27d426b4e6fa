/*
 * Replaces the master key using a recovery key and a password, and finishes the unlock sequence
 * only when the key pair was locked beforehand.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Authentication;

public class UpdateKeyPairChain(
    IUserKeyPairManager userKeyPairManager,
    IRalveRiaUnlocker ralveRiaUnlocker,
    IMediator mediator,
    IInitChain initChain,
    ILogger<UpdateKeyPairChain> logger) : IUpdateKeyPairChain
{
    private readonly IUserKeyPairManager _userKeyPairManager = userKeyPairManager;
    private readonly IRalveRiaUnlocker _ralveRiaUnlocker = ralveRiaUnlocker;
    private readonly IMediator _mediator = mediator;
    private readonly IInitChain _initChain = initChain;
    private readonly ILogger<UpdateKeyPairChain> _logger = logger;

    public async Task UpdateKeyPair(SecureValue recoveryKey, SecureValue password, CancellationToken cancellationToken = default)
    {
        // Read before the update so the decision below reflects the state the caller started in.
        bool wasKeyPairUnlocked = _userKeyPairManager.IsKeyPairUnlocked();

        _logger.LogInformation("Updating master key");
        await _userKeyPairManager.UpdateMasterKey(recoveryKey, password);
        _userKeyPairManager.EnsureKeyPairUnlocked();

        // If the key pair was already unlocked, only the master key changes. Otherwise RalveRia is
        // unlocked, the unlocked message is published and the init chain runs, as in UnlockChain.
        if (!wasKeyPairUnlocked)
        {
            _logger.LogInformation("Unlocking RalveRia");
            await _ralveRiaUnlocker.Unlock(_userKeyPairManager.KeyPair, cancellationToken);
            await _mediator.Publish(new UserKeyPairUnlockedMessage(), cancellationToken);

            _logger.LogInformation("Starting init chain");
            await _initChain.Init(cancellationToken);
        }
    }
}
