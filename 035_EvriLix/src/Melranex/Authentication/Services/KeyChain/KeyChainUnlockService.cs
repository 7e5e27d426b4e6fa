/*
 * Unlocks the key chain either from a master password or from a user secret. On success, both
 * paths run the same follow-up: a success event, a published UserKeyChainUnlocked notification,
 * and then locker loading. Only the password path records attempt and failure events and returns
 * the wrong-password message.
 */
using System.Threading.Tasks;
using MediatR;
using Melranex.SecureData;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.Auth;
using EvriLix.Data.Languages;
using EvriLix.Data.Tray.Contracts;
using EvriLix.Data.Tray.Contracts.KeyChain;
using Result = EvriLix.Core.Functional.Result;
using EvriLix.Data.Tray.Events;

namespace Melranex.Authentication.Services.KeyChain;
public class KeyChainUnlockService : IKeyChainUnlockService
{
    private readonly IAuthEventsService _authEventsService;
    private readonly IKeyChainLockService _keyChainLockService;
    private readonly IMediator _mediator;
    private readonly ILockersLoadService _lockersLoadService;

    public KeyChainUnlockService(
        IAuthEventsService authEventsService,
        IKeyChainLockService keyChainLockService,
        IMediator mediator,
        ILockersLoadService lockersLoadService)
    {
        _authEventsService = authEventsService;
        _keyChainLockService = keyChainLockService;
        _mediator = mediator;
        _lockersLoadService = lockersLoadService;
    }

    public async Task<Result> UnlockKeyChainAsync(SecureValue password, bool isMainApp)
    {
        _authEventsService.MasterPassUnlockAttempt();

        // Task.Run keeps the password extension off the caller's thread.
        var extendedPassword = await Task.Run(()  => _keyChainLockService.ExtendPassword(password));

        if (!_keyChainLockService.SetExtendedPasswordAndValidate(extendedPassword, false)) {
            _authEventsService.FailedMasterPassUnlockUser(isMainApp);
            return Result.Fail(Strings.WrongPassword);
        }

        await ProcessKeyChainUnlockAsync(isMainApp);

        return Result.Ok();
    }

    public async Task<Result> UnlockKeyChainWithSecretAsync(SecureValue userSecret)
    {
        // A rejected secret returns a failure with an empty message and raises no failure event.
        if (!_keyChainLockService.SetSecretAndUnlock(userSecret))
        {
            return Result.Fail("");
        }
        
        // Reported as not coming from the main app, because this path takes no isMainApp flag.
        await ProcessKeyChainUnlockAsync(false);
        
        return Result.Ok();
    }
    
    private async Task ProcessKeyChainUnlockAsync(bool isMainApp)
    {
        _authEventsService.SuccessfulMasterPassUnlock(isMainApp);
        
        // Subscribers react before the lockers load; the key chain update service, for example,
        // disposes any pending recovery key here.
        await _mediator.Publish(new UserKeyChainUnlocked());
        
        await _lockersLoadService.LoadLockers();
    }
}
