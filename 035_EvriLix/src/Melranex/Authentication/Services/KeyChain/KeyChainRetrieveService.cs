using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Melranex.SecureData;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Languages;
using EvriLix.Data.Tray.Contracts.Grpc;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Models;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace Melranex.Authentication.Services.KeyChain;

public partial class KeyChainRetrieveService : IKeyChainRetrieveService
{
    public KeyChainRetrieveService(
        IUserKeyService userKeyService,
        ICurrentUser currentUser,
        IUserSettingsManager userSettingsManager,
        IKeyChainLockService keyChainLockService,
        IKeyChainManager keyChainManager,
        IErrorMessageService errorMessageService,
        IAuthScreenActivatorGrpcService screenActivatorGrpcService,
        IGrpcRequestTrayWrapper grpcRequestTrayWrapper,
        IMelranexLogger logger,
        IMediator mediator)
    {
        _userKeyService = userKeyService;
        _currentUser = currentUser;
        _userSettingsManager = userSettingsManager;
        _keyChainLockService = keyChainLockService;
        _keyChainManager = keyChainManager;
        _errorMessageService = errorMessageService;
        _screenActivatorGrpcService = screenActivatorGrpcService;
        _grpcRequestTrayWrapper = grpcRequestTrayWrapper;
        _logger = logger;
        _mediator = mediator;
        _retrievalSemaphore = new SemaphoreSlim(1, 1);
    }

    /// <summary>
    /// Runs under a one-slot semaphore, so overlapping callers wait their turn and never fetch or
    /// create a keychain in parallel.
    /// </summary>
    public async Task RetrieveKeyChainOrStartCreation()
    {
        await _retrievalSemaphore.WaitAsync();

        try
        {
            _logger.Debug("Retrieve Key Chain ");
            // The tray is asked first whether a recovery key still has to be saved; that answer
            // picks the screen in both branches below.
            var savedRecoveryKey =
                await _grpcRequestTrayWrapper.SendMessageWithResponse(new NeedsRecoveryCodeSaveMessage());

            // A fetched keychain is stored on the manager only when the fetch succeeds; on failure
            // the manager keeps whatever it held before.
            if (!(await _keyChainLockService.GetKeyChainWithKeyChainShared()).OnSuccess(kc =>
                    _keyChainManager.KeyChain = kc).Success)
            {
                // No keychain exists here. A pending recovery key save shows its screen and
                // creates a shared, not yet initialized keychain; otherwise the user goes to
                // keychain creation.
                if (savedRecoveryKey.NeedsRecoveryCodeSave)
                {
                    await _screenActivatorGrpcService.ShowMandatoryScreen(MandatoryScreen.RecoveryKeySaveScreen);
                    await _keyChainManager.CreateSharedNotInitializedKeyChain();
                }
                else
                {
                    await _screenActivatorGrpcService.ShowMandatoryScreen(MandatoryScreen.KeychainCreationScreen);
                }
                return;
            }
            
            // A keychain exists but is unusable without a saved recovery key and a set password,
            // so either gap sends the user back to the recovery key save screen.
            if (savedRecoveryKey.NeedsRecoveryCodeSave || !_keyChainManager.IsPasswordSet)
                await _screenActivatorGrpcService.ShowMandatoryScreen(MandatoryScreen.RecoveryKeySaveScreen);
            else
                await ShowUnlockScreen(); 
        }
        finally
        {
            // Released in finally so an exception from the tray call or the lock service cannot
            // leave later callers waiting forever.
            _retrievalSemaphore.Release();
        }
    }

    #region Private fields
    private readonly IUserKeyService _userKeyService;
    private readonly ICurrentUser _currentUser;
    private readonly IUserSettingsManager _userSettingsManager;
    private readonly IKeyChainLockService _keyChainLockService;
    private readonly IKeyChainManager _keyChainManager;
    private readonly IErrorMessageService _errorMessageService;
    private readonly IAuthScreenActivatorGrpcService _screenActivatorGrpcService;
    private readonly IGrpcRequestTrayWrapper _grpcRequestTrayWrapper;
    private readonly IMelranexLogger _logger;
    private readonly IMediator _mediator;
    private readonly SemaphoreSlim _retrievalSemaphore;
    #endregion
}
