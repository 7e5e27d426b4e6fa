/*
 * Finds the user's active key chain and sends the main app to the matching screen. When a key
 * chain is found, it is stored on the key chain manager and the enter-master-password screen is
 * requested. When none exists, the create-master-password screen is requested instead. A one-slot
 * semaphore serializes calls, so overlapping requests, such as repeated auth chain runs, load and
 * act one after another rather than interleaving.
 */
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
    /// Each call waits its turn on the semaphore before loading, so two overlapping calls perform
    /// the load and the screen request twice, one after the other.
    /// </summary>
    public async Task RetrieveKeyChainOrStartCreation()
    {
        await _retrievalSemaphore.WaitAsync();

        try
        {
            _logger.Debug("Retrieve Key Chain ");
            // The active keychain is loaded (the server's, or the local copy when the server can't
            // be reached) and stored on the manager only when one is found.
            var keyChain = (await _userKeyService.Load(_userSettingsManager.GetActiveKeyChainId())).Value;
            // Value is read straight from the load result, and a null value counts as no key chain
            // for this user.
            if (keyChain == null)
            {
                // No keychain exists here: the user goes to keychain creation.
                await _screenActivatorGrpcService.ActivateCreateMasterPasswordScreen();
                return;
            }

            // Stored before the enter-password screen is requested, so the key chain is already on
            // the manager when the user's password comes back.
            _keyChainManager.SetKeyChain(keyChain);
            await _screenActivatorGrpcService.ActivateEnterMasterPasswordScreen();
        }
        finally
        {
            // Released in finally so an exception from the key load or a screen request cannot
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
    /// <summary>
    /// Created with one initial slot and a maximum of one, so it works as an async lock around
    /// retrieval.
    /// </summary>
    private readonly SemaphoreSlim _retrievalSemaphore;
    #endregion
}
