/*
 * Keeps one native engine session for the signed-in user and moves it through three stages. First,
 * an authenticated instance is built from the stored login token. Next, the keychain identity is
 * added to produce the unlocked instance. For organization users, the unlocked instance is then
 * rebuilt with the root folder keys, which are decrypted with the keychain secret. The two
 * instance fields are shared state; they are changed under the semaphore, and outside it they are
 * only read by the quick early-exit checks. InitializeAuthenticated should run before
 * InitializeUnlocked, because the identity is added on top of the authenticated instance.
 * UpgradeUnlockedWithB2BData needs an unlocked instance. User-change events tear the session down
 * and rebuild the authenticated stage, while token renewals pass the new token to the factory.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Melranex.SecureData;
using EvriLix.Api;
using EvriLix.Api.HttpHandlers;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Internal.Abstract;
using EvriLix.Core.Exception;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Functional.Synchronization;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Organization;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Models;
using EvriLix.Logging.Interfaces;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Services;

/// <summary>
/// Holds the native engine session for the current user in two stages: authenticated (login token
/// only) and unlocked (keychain identity added, plus company folder keys for business accounts).
/// All state changes happen under _ralveRiaInstanceSemaphore.
/// </summary>
public class RalveRiaInitializer : INLCoreInitializer, IDisposable
{
    private readonly INLCoreInstanceFactory _ralveRiaInstanceFactory;
    private readonly INLCoreLoggerInitializer _ralveRiaLoggerInitializer;
    private readonly IAuthenticationTokenStorage _authenticationTokenStorage;
    private readonly IKeyChainLockService _keyChainLockService;
    private readonly ICurrentUser _currentUser;
    private readonly IItemKeyService _itemKeyService;
    private readonly ITokenHandler _tokenHandler;
    private readonly IMelranexLogger _logger;
    private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

    /// <summary>
    /// Guards only the check-and-set of _deInitPending in DeInitialize, separately from the
    /// instance semaphore.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Count 1 makes this an async mutex over the instance fields; most callers take it through
    /// LockAsync in a using block, but the token handler uses WaitAsync and Release.
    /// </summary>
    private readonly SemaphoreSlim _ralveRiaInstanceSemaphore = new(1, 1);

    private IAuthenticatedRalveRiaInstance _authenticatedRalveRiaInstance;
    private IUnlockedRalveRiaInstance _unlockedRalveRiaInstance;
    /// <summary>
    /// Holds the id of the user who was current at the last authenticated initialization; while it
    /// is 0, OnUserChanged always takes the graceful teardown path.
    /// </summary>
    private int _lastUserId;

    private bool _deInitPending;
    /// <summary>
    /// Set from the unlocked instance during DeInitialize so the teardown can wait on it; the init
    /// methods call CancelWait on it when a new unlock or upgrade starts.
    /// </summary>
    private Interlock _instanceInterlock;

    /// <summary>
    /// All three backend environments are fixed to Production.
    /// </summary>
    private BackendEnvironmentType _cloudStorageEnvType => BackendEnvironmentType.Production;
    private BackendEnvironmentType _evrilixAPIEnvType => BackendEnvironmentType.Production;
    private BackendEnvironmentType _webEnvType => BackendEnvironmentType.Production;

    /// <summary>
    /// The unlocked instance is returned first because it also serves as an authenticated one; once
    /// unlocking completes, callers get it even if the older authenticated instance is still
    /// stored.
    /// </summary>
    public IAuthenticatedRalveRiaInstance AuthenticatedInstance => (IAuthenticatedRalveRiaInstance)_unlockedRalveRiaInstance ?? _authenticatedRalveRiaInstance;
    public IUnlockedRalveRiaInstance UnlockedInstance => _unlockedRalveRiaInstance;

    public RalveRiaInitializer(
        INLCoreInstanceFactory ralveRiaInstanceFactory,
        INLCoreLoggerInitializer ralveRiaLoggerInitializer,
        IAuthenticationTokenStorage authenticationTokenStorage,
        IKeyChainLockService keyChainLockService,
        ICurrentUser currentUser,
        IItemKeyService itemKeyService,
        ITokenHandler tokenHandler,
        IMelranexLogger logger,
        INLCoreErrorReporter ralveRiaErrorReporter)
    {
        _ralveRiaInstanceFactory = ralveRiaInstanceFactory;
        _ralveRiaLoggerInitializer = ralveRiaLoggerInitializer;
        _authenticationTokenStorage = authenticationTokenStorage;
        _keyChainLockService = keyChainLockService;
        _currentUser = currentUser;
        _itemKeyService = itemKeyService;
        _tokenHandler = tokenHandler;
        _logger = logger;
        _ralveRiaErrorReporter = ralveRiaErrorReporter;

        // The handlers stay attached for the lifetime of this object, so every user switch and
        // token renewal reaches the session.
        _currentUser.UserChanged += OnUserChanged;
        _tokenHandler.AuthenticationTokenRenewed += OnAuthenticationTokenRenewed;

        // The native logger is set up here, before any handler can call GetLogger on it.
        ralveRiaLoggerInitializer.Initialize();
    }

    public async Task InitializeAuthenticated()
    {
        // We'll still check this in the methods.
        // This check is a quick filter before continuing anything else.
        if (_unlockedRalveRiaInstance != null || _authenticatedRalveRiaInstance != null || _currentUser.User == null)
        {
            return;
        }

        using (await _ralveRiaInstanceSemaphore.LockAsync())
        {
            // We already have a user,
            // which means the info is obtained from some other source.
            // We can stop here.
            if (_unlockedRalveRiaInstance != null || _authenticatedRalveRiaInstance != null || _currentUser.User == null)
            {
                return;
            }

            // Recorded before the factory call so that OnUserChanged can tell a switch to a
            // different account from a sign-out or a re-login.
            _lastUserId = _currentUser.User.Id;

            var tokenPair = _authenticationTokenStorage.GetAuthenticationTokens();

            // Only the authentication token from the stored pair goes into the account session.
            _authenticatedRalveRiaInstance = await _ralveRiaInstanceFactory.CreateWithAccountSession(tokenPair.AuthenticationToken, _cloudStorageEnvType, _evrilixAPIEnvType, _webEnvType);
        }
    }

    /// <summary>
    /// Throws if nothing is unlocked, but returns quietly for a user with no organization or when
    /// no root folder is found.
    /// </summary>
    public async Task UpgradeUnlockedWithB2BData()
    {
        if (_unlockedRalveRiaInstance == null)
        {
            throw new RalveRiaNotInitializedException();
        }

        using (await _ralveRiaInstanceSemaphore.LockAsync())
        {
            if (_unlockedRalveRiaInstance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            if (_currentUser.User.OrganizationUser == null)
            {
                return;
            }

            UnlockedKeyChain unlockedKeychain = _keyChainLockService.GetUnlockedKeyChain();

            if (unlockedKeychain == null)
            {
                throw new KeychainNotSetException();
            }

            // Cancels any teardown that is still waiting on the old instance, so it does not wipe
            // the user data that this upgrade is about to use.
            _instanceInterlock?.CancelWait();

            VaultSharableItem rootFolder = await _itemKeyService.GetRootFolder();

            if (rootFolder is null)
            {
                return;
            }

            // The organization key is read from the current user at this point; the unlocked
            // instance is then replaced by the upgraded one.
            await UpgradeInstanceWithB2BData(unlockedKeychain, _currentUser.User.OrganizationKey, rootFolder);
        }
    }

    /// <summary>
    /// Unlike InitializeAuthenticated, this does not return early when only an authenticated
    /// instance exists, because that instance is what gets extended.
    /// </summary>
    public async Task InitializeUnlocked()
    {
        // We'll still check this in the methods.
        // This check is a quick filter before continuing anything else.
        if (_unlockedRalveRiaInstance != null || _currentUser.User == null)
        {
            return;
        }

        using (await _ralveRiaInstanceSemaphore.LockAsync())
        {
            // We already have an authenticated instance,
            // which means we already have a user and their info.
            // We can stop here.
            if (_unlockedRalveRiaInstance != null || _currentUser.User == null)
            {
                return;
            }

            UnlockedKeyChain unlockedKeychain = _keyChainLockService.GetUnlockedKeyChain();

            if (unlockedKeychain == null)
            {
                // Keychain events start this method, so a missing unlocked keychain at this point
                // is treated as an error rather than skipped.
                throw new KeychainNotSetException();
            }

            _instanceInterlock?.CancelWait();

            // This uses _authenticatedRalveRiaInstance as the base. It may still be null here if
            // InitializeAuthenticated has not run.
            await UnlockInstanceWithIdentity(unlockedKeychain);

            // A non-organization user stops after the identity step, and so does an organization
            // user whose root folder comes back null.
            if (_currentUser.User.OrganizationUser != null)
            {
                VaultSharableItem rootFolder = await _itemKeyService.GetRootFolder();

                if (rootFolder != null)
                {
                    await UpgradeInstanceWithB2BData(unlockedKeychain, _currentUser.User.OrganizationKey, rootFolder);
                }
            }
        }
    }

    /// <summary>
    /// The keychain secret is exposed as a SecureByteArray only for the length of the AddIdentity
    /// call, and is disposed when the using block ends.
    /// </summary>
    private async Task UnlockInstanceWithIdentity(UnlockedKeyChain unlockedKeychain)
    {
        using (SecureByteArray keychainSecret = unlockedKeychain.GetSecretBytes())
        {
            _unlockedRalveRiaInstance = await _ralveRiaInstanceFactory.AddIdentity(_authenticatedRalveRiaInstance, _currentUser.User.Uuid, unlockedKeychain.Guid, unlockedKeychain.PublicKey, keychainSecret.Buffer);
        }
    }

    /// <summary>
    /// Builds B2BUserData from the organization key and the root folder's public parts, then adds
    /// the two folder private keys decrypted with the keychain secret.
    /// </summary>
    private async Task UpgradeInstanceWithB2BData(UnlockedKeyChain unlockedKeychain, UserOrganizationKey organizationKey, VaultSharableItem rootFolder)
    {
        using (B2BUserData b2bUserData = new())
        {
            b2bUserData.OrganizationKeyId = organizationKey.Uuid;
            b2bUserData.OrganizationPublicKey = organizationKey.ItemPublicKey;
            b2bUserData.OrganizationSecretPublicKey = organizationKey.SecretPublicKey;
            b2bUserData.RootFolderId = rootFolder.Id;
            b2bUserData.RootFolderPublicKey = rootFolder.PublicKey;
            b2bUserData.RootFolderSecretPublicKey = rootFolder.SecretPublicKey;

            byte[] folderPrivateKey = null;
            byte[] folderSecretPrivateKey = null;

            using (SecureByteArray keychainSecret = unlockedKeychain.GetSecretBytes())
            {
                try
                {
                    // Both folder keys are encrypted to the keychain, so its secret and public key
                    // together open each of them.
                    folderPrivateKey = DecryptPrivateKey(rootFolder.ActiveItemKey.EncryptedItemPrivateKey, keychainSecret.Buffer, unlockedKeychain.PublicKey);
                    b2bUserData.RootFolderPrivateKey = folderPrivateKey;
                    folderSecretPrivateKey = DecryptPrivateKey(rootFolder.ActiveItemKey.EncryptedSecretPrivateKey, keychainSecret.Buffer, unlockedKeychain.PublicKey);
                    b2bUserData.RootFolderSecretPrivateKey = folderSecretPrivateKey;
                }
                finally
                {
                    // Runs whether decryption succeeded or threw; if the first decryption fails,
                    // the second array is still null.
                    SecureByteArray.Zero(folderPrivateKey);
                    SecureByteArray.Zero(folderSecretPrivateKey);
                }
            }

            // The factory builds the new instance on top of the current unlocked one, and the
            // result replaces it; b2bUserData is disposed once the call returns.
            _unlockedRalveRiaInstance = await _ralveRiaInstanceFactory.AddB2BIdentity(_unlockedRalveRiaInstance, b2bUserData);
        }
    }

    public Task DeInitialize()
    {
        // Passes null when nothing is unlocked or the instance is not a RalveRiaInstanceBase; the
        // reset still runs in that case, just without waiting.
        return DeInitialize(_unlockedRalveRiaInstance as RalveRiaInstanceBase);
    }

    private async Task DeInitialize(RalveRiaInstanceBase ralveRiaInstanceBase)
    {
        lock (_lock)
        {
            // A second call made while a teardown is in progress returns at once, without waiting
            // for the first one to finish.
            if (_deInitPending)
            {
                return;
            }

            _deInitPending = true;
        }

        try
        {
            if (ralveRiaInstanceBase != null)
            {
                _instanceInterlock = ralveRiaInstanceBase.Interlock;
            }

            if (_instanceInterlock != null)
            {
                // Waits until the instance reports zero users before wiping native user data; a
                // CancelWait from an init method ends the wait early, and OnUserChanged logs that
                // as a cancelled de-initialization.
                await _instanceInterlock.WaitForZeroInstances();
            }

            await _ralveRiaInstanceFactory.ResetUserData();
        }
        finally
        {
            // Cleared even on failure or cancellation, so the next teardown starts fresh.
            _instanceInterlock = null;
            _deInitPending = false;
        }
    }

    /// <summary>
    /// Resets the native user data straight away, skipping the wait on the interlock.
    /// </summary>
    private Task ForceDeInitialize()
    {
        return _ralveRiaInstanceFactory.ResetUserData();
    }

    private async Task ResetInterfacesToDefault()
    {
        using (await _ralveRiaInstanceSemaphore.LockAsync())
        {
            _authenticatedRalveRiaInstance = null;
            _unlockedRalveRiaInstance = null;
        }
    }

    /// <summary>
    /// Moves the unlocked instance down into the authenticated slot and hands it back so the
    /// teardown can wait on its interlock; if nothing was unlocked, both fields end up null.
    /// </summary>
    private async Task<RalveRiaInstanceBase> ResetInterfacesToAuthenticatedState()
    {
        RalveRiaInstanceBase ralveRiaInstanceBase;
        using (await _ralveRiaInstanceSemaphore.LockAsync())
        {
            _authenticatedRalveRiaInstance = _unlockedRalveRiaInstance;
            ralveRiaInstanceBase = _unlockedRalveRiaInstance as RalveRiaInstanceBase;
            _unlockedRalveRiaInstance = null;
        }

        return ralveRiaInstanceBase;
    }

    /// <summary>
    /// Example: if the last id was 5 and the new user is 7, the fields are cleared and the data is
    /// reset at once. If the new user is null, or the last id was 0, the graceful path waits for
    /// the instance first. Either way, initialization runs again afterwards and does nothing while
    /// no user is set.
    /// </summary>
    private async void OnUserChanged(object sender, EventArgs e)
    {
        try
        {
            // User account has been changed, either to a different one or none at all.
            // We need to reset all our stored user data and shut down all instances.

            if (_lastUserId != 0 && _currentUser.User != null && _lastUserId != _currentUser.User.Id)
            {
                await ResetInterfacesToDefault();

                await ForceDeInitialize();
            }
            else
            {
                RalveRiaInstanceBase ralveRiaInstanceBase = await ResetInterfacesToAuthenticatedState();

                await DeInitialize(ralveRiaInstanceBase);

                await ResetInterfacesToDefault();
            }

            // And now, re-initialize with new user account info, if we have it.

            await InitializeAuthenticated();
        }
        catch (OperationCanceledException)
        {
            _logger.Warning("De-initialization operation has been cancelled.");
            _ralveRiaLoggerInitializer.GetLogger().Warning("De-initialization operation has been cancelled.");
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to initialize the account.", ex);
            _ralveRiaLoggerInitializer.GetLogger().Error("Failed to initialize the account.", ex);
            // The handler is async void, so failures are logged to both loggers and reported here
            // instead of reaching the event's raiser.
            _ralveRiaErrorReporter.ReportError(ex);
        }
    }

    private async void OnAuthenticationTokenRenewed(object sender, AuthenticationTokenRenewedEventArgs e)
    {
        // With no instance yet, the new token is read from storage later by
        // InitializeAuthenticated.
        if (_authenticatedRalveRiaInstance == null && _unlockedRalveRiaInstance == null)
        {
            // We're not authed, so nothing to do.

            return;
        }

        // Holding the semaphore keeps the token update from interleaving with instance creation or
        // replacement.
        await _ralveRiaInstanceSemaphore.WaitAsync();
        {
            try
            {
                // Only the token from the new pair is passed; a failure is logged and reported,
                // and the session keeps going.
                await _ralveRiaInstanceFactory.UpdateApiToken(e.TokenPair.Token);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to update API token.", ex);
                _ralveRiaLoggerInitializer.GetLogger().Error("Failed to update API token.", ex);
                _ralveRiaErrorReporter.ReportError(ex);
            }
            finally
            {
                _ralveRiaInstanceSemaphore.Release();
            }
        }
    }

    /// <summary>
    /// Turns a failed decryption result into a CryptographicException, which ends the calling B2B
    /// upgrade.
    /// </summary>
    private static byte[] DecryptPrivateKey(byte[] encryptedKey, byte[] receiverSecretKey, byte[] receiverPublicKey)
    {
        Result<byte[]> resultDecryptPrivateKey = MySodium.SealCurvedDecrypt(
            encryptedKey,
            receiverSecretKey,
            receiverPublicKey
        );

        if (!resultDecryptPrivateKey.Success)
        {
            throw new CryptographicException(Errors.UnableToDecryptPrivateKeyErrorMessage);
        }

        return resultDecryptPrivateKey.Value;
    }

    /// <summary>
    /// The semaphore is disposed first, and then the native engine is shut down.
    /// </summary>
    public void Dispose()
    {
        _ralveRiaInstanceSemaphore?.Dispose();

        _ralveRiaInstanceFactory.ShutdownRalveRia();
    }
}
