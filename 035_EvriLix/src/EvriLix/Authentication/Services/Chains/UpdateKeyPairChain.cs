/*
 * Replaces the master key using the recovery key and a new password, then verifies that the pair
 * is unlocked. Only when the pair was locked beforehand does it go on to unlock RalveRia, publish
 * UserKeyPairUnlockedMessage and run the init chain. An already unlocked session skips those
 * steps.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;
using Melranex.SecureData;

namespace EvriLix.Authentication.Services.Chains;

public class UpdateKeyPairChain : IUpdateKeyPairChain
{
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly IRalveRiaUnlocker _ralveRiaUnlocker;
    private readonly IMediator _mediator;
    private readonly IInitChain _initChain;
    private readonly ILogger<UpdateKeyPairChain> _logger;

    public UpdateKeyPairChain(
        IUserKeyPairManager userKeyPairManager,
        IRalveRiaUnlocker ralveRiaUnlocker,
        IMediator mediator,
        IInitChain initChain,
        ILogger<UpdateKeyPairChain> logger)
    {
        _userKeyPairManager = userKeyPairManager;
        _ralveRiaUnlocker = ralveRiaUnlocker;
        _mediator = mediator;
        _initChain = initChain;
        _logger = logger;
    }

    public async Task UpdateKeyPair(SecureValue recoveryKey, SecureValue password, CancellationToken cancellationToken = default)
    {
        // Captured before the update, because EnsureKeyPairUnlocked below expects the pair to be
        // unlocked afterwards. Only this earlier value tells whether the follow-up steps are
        // needed.
        var wasKeyPairUnlocked = _userKeyPairManager.IsKeyPairUnlocked();
        _logger.LogInformation("Updating master key");
        await _userKeyPairManager.UpdateMasterKey(recoveryKey, password);
        _userKeyPairManager.EnsureKeyPairUnlocked();

        // Example: if the pair was locked, wasKeyPairUnlocked is false and the RalveRia unlock,
        // the message and init all run. If the pair was already unlocked, the method ends after
        // the update.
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
