/*
 * Manages the signed-in user's session and encrypted key chain for the tray app. Progress is
 * tracked in one _authenticationStatus field that most methods read and overwrite. The sign-in
 * paths (automatic, after login, after registration) load the persisted user, load user settings
 * and try to load the key chain, then record analytics. Unlocking by master password or secret
 * reloads the user if needed, validates, and checks whether legacy keys need recovery or
 * migration, loading lockers once they are migrated. The communication and cloud services call
 * back in through delegates and events wired in the constructor, and the master-password reset and
 * migration-retry paths rely on Recover having stored the recovery key first.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Melranex.SecureData;
using EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState;
using EvriLix.Analytics.Interfaces.MooseContext.User;
using EvriLix.Api;
using EvriLix.Core;
using EvriLix.Core.Analytics;
using EvriLix.Core.Authentication;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.Settings;
using EvriLix.Core.Topics.Auth;
using EvriLix.Core.Topics.KeyChainIdentityMigration;
using EvriLix.Core.Topics.AccountManagement;
using EvriLix.Core.Topics.Subscription;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Organization;
using EvriLix.Data.Tray.Contracts;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Data.Tray.Models;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Interfaces;
using EvriLix.SysTray.Services.Communication;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.Authentication
{
    [AppScope(Scope.Singleton, true, AppUsing.MainApp)]
    public class AuthenticationService : IAuthenticationService, INotificationHandler<IdentityUpdateEventReceived>
    {
        /// <summary>
        /// Recover rejects any key whose length differs from this before asking the lock service to
        /// validate it, and the same number fills the length error message.
        /// </summary>
        private const int RecoveryKeyLength = 25;

        /// <summary>
        /// Allows one holder at a time. Only GetAuthenticationStatus takes it, so overlapping
        /// status queries take turns, while the other methods write _authenticationStatus without
        /// it.
        /// </summary>
        private readonly SemaphoreSlim _authenticateUserSemaphore = new(1, 1);

        private readonly IPersistedAuthenticator _persistedAuthenticator;
        private readonly CommunicationService _communicationService;
        private readonly IMediator _mediator;
        private readonly CurrentUser _currentUser;
        private readonly ICloudService _cloudService;
        private readonly UserKeyService _userKeyService;
        private readonly IErrorMessageService _errorMessageService;
        private readonly IMelranexLogger _logger;
        private readonly ITokenHandler _tokenHandler;
        private readonly IKeyMigrationService _keyMigrationService;
        private readonly IItemKeyService _itemKeyService;
        private readonly ISettingsUpdater _settingsUpdater;
        private readonly ILockersLoadService _lockersLoadService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IAuthenticationClientGrpcService _authenticationService;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly IKeyChainCreateService _keyChainCreateService;
        private readonly IKeyChainIdentityMigrationEventsService _keyChainIdentityMigrationEventsService;
        private readonly IAuthEventsService _authEventsService;
        private readonly IAccountManagementEventsService _accountManagementEventsService;
        private readonly ISubscriptionEventsService _subscriptionEventsService;
        private readonly IMooseUserContextSetter _mooseUserContextSetter;
        private readonly IMooseAppCurrentStateContextSetter _mooseAppCurrentStateContextSetter;

        /// <summary>
        /// Recovery key kept by Recover once it validates. MigrationRetryRequested and
        /// UpdateMasterPassword read it with a null-forgiving operator, so they expect Recover to
        /// have run first. ResetMasterPassword disposes and clears it after a successful reset of
        /// migrated keys.
        /// </summary>
        private SecureValue? _privateKey;

        /// <summary>
        /// Current stage of sign-in and unlock. None means unknown, as after logout.
        /// AreKeysMigrated, IsKeyChainLoaded and ClearKeyChain all branch on it.
        /// </summary>
        private AuthenticationStatusEnum _authenticationStatus = AuthenticationStatusEnum.None;
        public bool IsMasterCreated { get; private set; } = true;

        public event EventHandler? AuthenticationChanged;

        /// <summary>
        /// Besides storing dependencies, hooks this instance into events and delegates on other
        /// services, so those services drive logout, recovery and key-chain clearing through
        /// methods here.
        /// </summary>
        public AuthenticationService(
            IPersistedAuthenticator persistedAuthenticator,
            CommunicationService communicationService,
            IMediator mediator,
            CurrentUser currentUser,
            ICloudService cloudService,
            UserKeyService userKeyService,
            IErrorMessageService errorMessageService,
            ITokenHandler tokenHandler,
            IKeyMigrationService keyMigrationService,
            IItemKeyService itemKeyService,
            ISettingsUpdater settingsUpdater,
            ILockersLoadService lockersLoadService,
            ITrayLockerManager trayLockerManager,
            IUserSettingsManager userSettingsManager,
            IAuthenticationClientGrpcService authenticationService,
            IKeyChainManager keyChainManager,
            IKeyChainLockService keyChainLockService,
            IKeyChainCreateService keyChainCreateService,
            IKeyChainIdentityMigrationEventsService keyChainIdentityMigrationEventsService,
            IAuthEventsService authEventsService,
            IAccountManagementEventsService accountManagementEventsService,
            ISubscriptionEventsService subscriptionEventsService,
            IMooseUserContextSetter mooseUserContextSetter,
            IMooseAppCurrentStateContextSetter mooseAppCurrentStateContextSetter,
            IMelranexLogger logger)
        {
            _userKeyService = userKeyService;
            _errorMessageService = errorMessageService;
            _persistedAuthenticator = persistedAuthenticator;
            _communicationService = communicationService;
            _mediator = mediator;
            _currentUser = currentUser;
            _cloudService = cloudService;
            _keyMigrationService = keyMigrationService;
            _itemKeyService = itemKeyService;
            _settingsUpdater = settingsUpdater;
            _userSettingsManager = userSettingsManager;
            _authenticationService = authenticationService;
            _keyChainManager = keyChainManager;
            _keyChainLockService = keyChainLockService;
            _keyChainCreateService = keyChainCreateService;
            _keyChainIdentityMigrationEventsService = keyChainIdentityMigrationEventsService;
            _authEventsService = authEventsService;

            // When the persisted authenticator reports the session lost, the client app is told
            // through its endpoint; errors there are only logged.
            _persistedAuthenticator.Unauthenticated += (s, e) => Unauthenticated();

            // The communication service gets delegates, so its retry, recovery-key save,
            // recovery-key check and clear requests land in OnMigrationRetryRequested,
            // RecoveryKeyApproved, Recover and ClearKeyChain.
            _communicationService.MigrationRetryRequested += OnMigrationRetryRequested;
            _communicationService.SaveRecoveryToKeyChain = RecoveryKeyApproved;
            _communicationService.RecoverMasterPassword = Recover;
            _communicationService.ClearKeyChain = ClearKeyChain;

            // The cloud service asks for status through this delegate, which goes through the
            // semaphore in GetAuthenticationStatus.
            _cloudService.GetAuthenticationStatus = GetAuthenticationStatus;

            _tokenHandler = tokenHandler;
            // A failed token renewal is treated as a logout and runs the full cleanup in
            // OnUnauthenticatedUser.
            _tokenHandler.TokenRenewFailed += (s, e) => OnUnauthenticatedUser();

            _lockersLoadService = lockersLoadService;
            _trayLockerManager = trayLockerManager;
            _accountManagementEventsService = accountManagementEventsService;
            _subscriptionEventsService = subscriptionEventsService;

            _mooseUserContextSetter = mooseUserContextSetter;
            _mooseAppCurrentStateContextSetter = mooseAppCurrentStateContextSetter;

            _logger = logger;
        }

        /// <summary>
        /// Forwards loss of authentication to the client app. It swallows and logs errors so the
        /// raising event is not interrupted.
        /// </summary>
        private void Unauthenticated()
        {
            try
            {
                _authenticationService.Unauthenticated();
            }
            catch (Exception ex)
            {
                _logger?.Error($"Unauthentication error. Failed to call Unauthenticated endpoint on client app:", ex);
            }
        }

        /// <summary>
        /// Being async void, an escaping exception would not reach any caller, so it is logged here
        /// instead. ResetMasterPassword also calls this directly without waiting for it.
        /// </summary>
        private async void OnMigrationRetryRequested(object? sender, EventArgs e)
        {
            try
            {
                await MigrationRetryRequested();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception thrown during migration retry request", ex);
            }
        }

        /// <summary>
        /// Re-reads the key chain and dispatches on the status. Authenticated announces the unlock,
        /// NeedsKeyChainRecovery asks for a new recovery key, and NeedsKeyChainMigration migrates
        /// with the stored _privateKey. Any other value, including KeyChainRetrievalError, ends in
        /// ClearKeyChain. The status is held in a local and not written to _authenticationStatus,
        /// so ClearKeyChain tests the field's earlier value.
        /// </summary>
        private async Task MigrationRetryRequested()
        {
            _keyChainIdentityMigrationEventsService.ReattemptMigration();

            AuthenticationStatusEnum authenticationStatus = await TryLoadKeyChain();

            switch (authenticationStatus)
            {
                case AuthenticationStatusEnum.Authenticated:
                    _communicationService.OnKeyChainUnlocked();
                    await _mediator.Publish(new UserKeyChainUnlocked());
                    break;
                case AuthenticationStatusEnum.NeedsKeyChainRecovery:
                    _communicationService.GenerateRecoveryKey();
                    break;
                case AuthenticationStatusEnum.NeedsKeyChainMigration:
                    await MigrateKeyChain(_privateKey!);
                    break;
                case AuthenticationStatusEnum.None:
                default:
                    ClearKeyChain();
                    break;
            }
        }

        /// <summary>
        /// If no key chain is set or a password is still needed, the stored status comes back
        /// unchanged. Otherwise, unless already Authenticated, the status is refreshed from the
        /// migration service and then raised to Authenticated when AreKeysMigrated holds. A pending
        /// organization invite overrides the answer for this call only: OrganizationInvitePending
        /// is returned but never stored.
        /// </summary>
        public async Task<AuthenticationStatusEnum> GetAuthenticationStatus()
        {
            await _authenticateUserSemaphore.WaitAsync();
            try
            {
                if (!_keyChainManager.IsKeyChainSet() || _keyChainLockService.NeedsPassword())
                {
                    return _authenticationStatus;
                }

                if (_authenticationStatus != AuthenticationStatusEnum.Authenticated)
                {
                    _authenticationStatus = await _keyMigrationService.GetMigrationStatus();
                }

                // Example: if the migration service answers NeedsKeyChainMigration, the status
                // stays as it is. If it answers any other value, such as NeedsPassword, the status
                // becomes Authenticated.
                if (AreKeysMigrated())
                {
                    _authenticationStatus = AuthenticationStatusEnum.Authenticated;
                }

                IUser? user = _currentUser.User;
                if (user?.OrganizationInvites?.Any() == true)
                {
                    return AuthenticationStatusEnum.OrganizationInvitePending;
                }
            }
            finally
            {
                // Released in finally, so an exception from the migration service does not leave
                // the semaphore held and block every later status query.
                _authenticateUserSemaphore.Release();
            }


            return _authenticationStatus;
        }

        /// <summary>
        /// Sign-in without user action. On success it records login analytics and an app login
        /// event; a failure records nothing.
        /// </summary>
        public async Task AutomaticUserAuthentication()
        {
            Result<UserSession.User> result = await OnAuthenticatedUser();
            if (result.Success)
            {
                HandleAnalyticsAfterLogin(result.Value!.UserPlan);
                _authEventsService.LoginSuccessApp();
            }
        }

        /// <summary>
        /// Registration path. It records the attempt, then either register and login success or a
        /// login failure. It uses the register analytics, which skip the migration context.
        /// </summary>
        public async Task AfterRegistrationAuthenticateUser()
        {
            _authEventsService.LoginAttemptApp();
            Result<UserSession.User> result = await OnAuthenticatedUser();
            if (result.Success)
            {
                HandleAnalyticsAfterRegister(result.Value!.UserPlan);
                _authEventsService.RegisterSuccess();
                _authEventsService.LoginSuccessApp();
            }
            else
            {
                _authEventsService.LoginFailureApp();
            }
        }

        /// <summary>
        /// Login typed by the user. Success and failure are recorded as user events rather than app
        /// events.
        /// </summary>
        public async Task AfterLoginAuthenticateUser()
        {
            Result<UserSession.User> result = await OnAuthenticatedUser();
            if (result.Success)
            {
                HandleAnalyticsAfterLogin(result.Value!.UserPlan);
                _authEventsService.LoginSuccessUser();
            }
            else
            {
                _authEventsService.LoginFailureUser();
            }
        }

        /// <summary>
        /// Loads the persisted user and applies it through UpdateUser. Any exception from there
        /// becomes a failed Result, after UpdateUser has logged it and set KeyChainRetrievalError.
        /// With no persisted user, the status becomes Unauthenticated.
        /// </summary>
        private async Task<Result<UserSession.User>> OnAuthenticatedUser()
        {
            var user = await _persistedAuthenticator.GetUser();
            if (user is not null)
            {
                try
                {
                    await UpdateUser(user);
                }
                catch (Exception)
                {
                    return Result.Fail<UserSession.User>();
                }
                return Result.Ok(user);
            }

            _authenticationStatus = AuthenticationStatusEnum.Unauthenticated;
            return Result.Fail<UserSession.User>();
        }

        /// <summary>
        /// Unlike the register variant, this also reports whether the key chain is migrated. The
        /// B2B flag is true only for ManagedB2B.
        /// </summary>
        private void HandleAnalyticsAfterLogin(UserPlan userPlan)
        {
            SetKeyChainMigratedContext();
            _mooseUserContextSetter.SetUserFingerprint();
            _mooseAppCurrentStateContextSetter.SetIsB2BAccountValue(userPlan == UserPlan.ManagedB2B);
            _subscriptionEventsService.SaveUserSubscriptionStatus(userPlan);
        }

        private void HandleAnalyticsAfterRegister(UserPlan userPlan)
        {
            _mooseUserContextSetter.SetUserFingerprint();
            _mooseAppCurrentStateContextSetter.SetIsB2BAccountValue(userPlan == UserPlan.ManagedB2B);
            _subscriptionEventsService.SaveUserSubscriptionStatus(userPlan);
        }

        /// <summary>
        /// Reports migration only when a key chain was loaded, because AreKeysMigrated alone would
        /// also answer true for None.
        /// </summary>
        private void SetKeyChainMigratedContext()
        {
            if (!IsKeyChainLoaded())
            {
                return;
            }

            _mooseAppCurrentStateContextSetter.SetAccountMigrationDoneValue(AreKeysMigrated());
        }

        /// <summary>
        /// False while the status is unknown, while a new password is needed because no key chain
        /// exists, or after a retrieval error.
        /// </summary>
        private bool IsKeyChainLoaded()
        {
            return _authenticationStatus != AuthenticationStatusEnum.None
                && _authenticationStatus != AuthenticationStatusEnum.NeedsNewPassword
                && _authenticationStatus != AuthenticationStatusEnum.KeyChainRetrievalError;
        }

        /// <summary>
        /// Sets the current user and cloud locker path, then loads settings. It loads the key chain
        /// only when none is set; if one is already set, the status becomes NeedsPassword. Any
        /// failure logs, sets KeyChainRetrievalError and rethrows. AuthenticationChanged fires in
        /// finally, so listeners hear about both outcomes.
        /// </summary>
        private async Task UpdateUser(UserSession.User user)
        {
            try
            {
                _currentUser.SetUser(user);
                SettingsManager.SetCloudLockerPath(user.Id);

                // Load the user settings
                await _userSettingsManager.LoadUserSettings(user.Id);

                if (!_keyChainManager.IsKeyChainSet())
                {
                    _authenticationStatus = await TryLoadKeyChain();
                }
                else
                {
                    _authenticationStatus = AuthenticationStatusEnum.NeedsPassword;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("User update error", ex);
                _authenticationStatus = AuthenticationStatusEnum.KeyChainRetrievalError;
                throw;
            }
            finally
            {
                AuthenticationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Logout, reached from the token-failure event and from callers. The steps run in order:
        /// analytics, persisted session, user content, key chain, password, cloud, storage, item
        /// keys, lockers. If one throws, the later steps and the status reset are skipped, and only
        /// a logout failure is recorded and logged.
        /// </summary>
        public async void OnUnauthenticatedUser()
        {
            try
            {
                await _authEventsService.UserLogoutAttempt();
                await _persistedAuthenticator.Unauthenticate();
                _currentUser.Clear(removeContent: true);
                _keyChainManager.ClearKeyChain();
                _keyChainLockService.ClearPassword();

                _cloudService.Stop();
                _settingsUpdater.ClearStorageValues();
                _itemKeyService.ClearCache();

                _trayLockerManager.ClearLockersList();
                _lockersLoadService.ClearStatus();

                // If we are logged out, we don't know the Authentication status any more.
                _authenticationStatus = AuthenticationStatusEnum.None;
                AuthenticationChanged?.Invoke(this, EventArgs.Empty);
                await _mediator.Publish(new UserUnauthenticatedMessage());
            }
            catch (Exception ex)
            {
                await _authEventsService.UserLogoutFailureApp();
                _logger.Error($"User unauthentication error", ex);
            }
        }

        /// <summary>
        /// Master-password unlock. The user and key-chain load and the password stretching run at
        /// once. If no user loads, it fails with an empty message and the stretched password is not
        /// used. A wrong password goes through OnPasswordFail, which tells the UI; otherwise the
        /// migration check and unlock follow.
        /// </summary>
        public async Task<Result> UnlockKeyChainAsync(SecureValue password, bool isMainApp)
        {
            _authEventsService.MasterPassUnlockAttempt();
            // Not awaited yet, so this load overlaps the password stretching below.
            Task<bool> loadUserKeychainTask = LoadUserKeychainIfNotLoaded();

            // need to do it from the task because the calculation takes aprox 1 sec and we don't want to freeze the UI
            var passwordExtendTask = Task.Run(() => _keyChainLockService.ExtendPassword(password));

            bool hasKeychain = await loadUserKeychainTask;
            if (!hasKeychain)
            {
                _authEventsService.FailedMasterPassUnlockApp();
                return Result.Fail(string.Empty);
            }

            if (!_keyChainLockService.SetExtendedPasswordAndValidate(await passwordExtendTask))
            {
                return OnPasswordFail(Strings.WrongPassword, isMainApp);
            }

            return await CheckMigrationStatusAndUnlock(isMainApp);
        }

        /// <summary>
        /// Unlock with a stored secret instead of a password. It records no unlock-attempt
        /// analytics and passes isMainApp as false.
        /// </summary>
        public async Task<Result> UnlockKeyChainWithSecretAsync(SecureValue userSecret)
        {
            if (!await LoadUserKeychainIfNotLoaded())
            {
                return Result.Fail(string.Empty);
            }

            if (!_keyChainLockService.SetSecretAndUnlock(userSecret))
            {
                return Result.Fail(string.Empty);
            }

            return await CheckMigrationStatusAndUnlock(false);
        }

        /// <summary>
        /// Reloads the user and key chain only when not already unlocked; the bool result is
        /// discarded.
        /// </summary>
        public Task TryReloadKeyChain()
        {
            return LoadUserKeychainIfNotLoaded();
        }

        /// <summary>
        /// Counts as unlocked only when there is an authenticated user and a key chain is set.
        /// </summary>
        private bool IsUnlocked()
        {
            return _currentUser.IsAuthenticated && _keyChainManager.IsKeyChainSet();
        }

        private Task<bool> LoadUserKeychainIfNotLoaded()
        {
            if (!IsUnlocked())
            {
                return LoadUserKeychain();
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Resets the status to None so it reflects only this reload. Success is judged by
        /// _currentUser.IsAuthenticated, not by the Result of OnAuthenticatedUser.
        /// </summary>
        private async Task<bool> LoadUserKeychain()
        {
            _authenticationStatus = AuthenticationStatusEnum.None;
            await OnAuthenticatedUser();
            return _currentUser.IsAuthenticated;
        }

        /// <summary>
        /// Refreshes the migration status and runs the unlock handling. When the keys count as
        /// migrated, it loads lockers and marks Authenticated. It returns Ok even when the unlock
        /// handling stopped early; with NeedsKeyChainRecovery the status stays and no lockers load.
        /// </summary>
        private async Task<Result> CheckMigrationStatusAndUnlock(bool isMainApp)
        {
            _authenticationStatus = await _keyMigrationService.GetMigrationStatus();

            await OnKeyChainUnlockAsync(isMainApp);

            if (AreKeysMigrated())
            {
                await _lockersLoadService.LoadLockers();
                _authenticationStatus = AuthenticationStatusEnum.Authenticated;
            }

            return Result.Ok();
        }

        /// <summary>
        /// True for every status except the two shown, so None and NeedsPassword also count as
        /// migrated.
        /// </summary>
        private bool AreKeysMigrated()
        {
            return _authenticationStatus != AuthenticationStatusEnum.NeedsKeyChainRecovery
                && _authenticationStatus != AuthenticationStatusEnum.NeedsKeyChainMigration;
        }

        /// <summary>
        /// Does nothing unless the key chain is unlocked or waiting for recovery or migration, so
        /// calls before loading, or a second call, have no effect. Afterwards the status is
        /// NeedsPassword and the UI is told it is locked.
        /// </summary>
        public void ClearKeyChain()
        {
            if (_authenticationStatus != AuthenticationStatusEnum.Authenticated
                && _authenticationStatus != AuthenticationStatusEnum.NeedsKeyChainRecovery
                && _authenticationStatus != AuthenticationStatusEnum.NeedsKeyChainMigration)
            {
                return;
            }

            _keyChainManager.ClearKeyChain();
            UnsetMasterPassword();
            _settingsUpdater.ClearStorageValues();
            _itemKeyService.ClearCache();

            _authenticationStatus = AuthenticationStatusEnum.NeedsPassword;
            _communicationService.OnKeyChainLocked();
        }

        /// <summary>
        /// Records a failed unlock, passes the message to the UI and returns it as the failure.
        /// </summary>
        private Result OnPasswordFail(string error, bool isMainApp)
        {
            _authEventsService.FailedMasterPassUnlockUser(isMainApp);
            _communicationService.OnKeyChainUnlockFail(error);
            return Result.Fail(error);
        }

        /// <summary>
        /// Clears any current password before validating. Success asks the UI for a new recovery
        /// key, failure reports a wrong password; the status is left unchanged either way.
        /// </summary>
        public Result UnlockKeyChainForNewRecoveryKey(SecureValue password)
        {
            UnsetMasterPassword();

            if (_keyChainLockService.SetPasswordAndValidate(password))
            {
                _communicationService.GenerateRecoveryKey();
                return Result.Ok();
            }


            _communicationService.OnKeyChainUnlockFail(Strings.WrongPassword);
            return Result.Fail(Strings.WrongPassword);
        }

        /// <summary>
        /// Sets the new password, then rewrites and uploads the key chain using _privateKey; each
        /// failure records a reset failure. If the keys are not yet migrated, the migration retry
        /// starts without being awaited and Ok comes back at once, with its outcome reported
        /// through its own notifications. Otherwise it finishes the unlock and loads lockers.
        /// </summary>
        public async Task<Result> ResetMasterPassword(SecureValue password)
        {
            _accountManagementEventsService.ResetMasterPasswordAttempt();

            Result setNewPasswordResult = SetNewPassword(password);
            if (!setNewPasswordResult.Success)
            {
                _accountManagementEventsService.ResetMasterPassowrdFailureApp();
                return setNewPasswordResult;
            }

            Result updateMPResult = await UpdateMasterPassword();
            if (!updateMPResult.Success)
            {
                _accountManagementEventsService.ResetMasterPassowrdFailureApp();
                return updateMPResult;
            }

            _accountManagementEventsService.ResetMasterPasswordSuccess();

            if (!AreKeysMigrated())
            {
                OnMigrationRetryRequested(this, EventArgs.Empty);
                return Result.Ok();
            }

            // Needs Recover to have set the key. It is disposed here because the updated keys no
            // longer need it.
            _privateKey!.Dispose();
            _privateKey = null;
            await _mediator.Publish(new UserKeyChainUnlocked());
            _authenticationStatus = AuthenticationStatusEnum.Authenticated;
            _communicationService.MasterPasswordUpdated();
            await _lockersLoadService.LoadLockers();
            return Result.Ok();
        }

        /// <summary>
        /// Sets the password and then asks the UI for a recovery key. The key chain itself is built
        /// in RecoveryKeyApproved, whose first branch creates it when none is set.
        /// </summary>
        public Result CreateMasterPassword(SecureValue password)
        {
            _accountManagementEventsService.MasterPasswordCreationAttempt();

            Result setNewPasswordResult = SetNewPassword(password);

            if (!setNewPasswordResult.Success)
            {
                _accountManagementEventsService.MasterPasswordCreationFailureApp();
                return setNewPasswordResult;
            }

            _communicationService.GenerateRecoveryKey();
            return Result.Ok();
        }

        /// <summary>
        /// Clears the old password before setting the new one; a rejection is reported to the UI as
        /// FailedToCreateMP.
        /// </summary>
        private Result SetNewPassword(SecureValue password)
        {
            UnsetMasterPassword();

            if (!_keyChainLockService.SetPassword(password))
            {
                return OnCreatePasswordFail(Strings.FailedToCreateMP);
            }

            return Result.Ok();
        }

        /// <summary>
        /// A NeedsKeyChainRecovery status marks the key chain as legacy. The chain is rewritten
        /// with the recovery key in _privateKey and uploaded through UpdateLegacyKeys, which needs
        /// the UserKeyChain cast, or through UpdateKeys. Either failure reports FailedToChangeMP.
        /// </summary>
        public async Task<Result> UpdateMasterPassword()
        {
            bool isLegacy = _authenticationStatus == AuthenticationStatusEnum.NeedsKeyChainRecovery;
            if (!_keyChainCreateService.UpdateKeychainWithNewPassword(_privateKey!, isLegacy))
            {
                return OnCreatePasswordFail(Strings.FailedToChangeMP);
            }

            Result updateResult;
            if (isLegacy)
            {
                updateResult = await _userKeyService.UpdateLegacyKeys((UserKeyChain)_keyChainLockService.GetUnlockedKeyChain());
            }
            else
            {
                updateResult = await _userKeyService.UpdateKeys(_keyChainLockService.GetUnlockedKeyChain());
            }

            if (!updateResult.Success)
            {
                return OnCreatePasswordFail(Strings.FailedToChangeMP);
            }

            return Result.Ok();
        }

        private Result OnCreatePasswordFail(string error)
        {
            _communicationService.OnCreatePasswordFail(error);
            return Result.Fail(error);
        }

        /// <summary>
        /// Three cases. With no key chain set, one is created; with NeedsKeyChainRecovery, the
        /// legacy chain is migrated; otherwise the recovery key is replaced and the UI is notified
        /// in the background. A false, a failed result or an exception all fall through to the one
        /// CouldNotSaveRecoveryInfo failure, and exceptions are logged.
        /// </summary>
        public async Task<Result> RecoveryKeyApproved(SecureValue recoveryKey)
        {
            try
            {
                if (!_keyChainManager.IsKeyChainSet())
                {
                    if (await CreateKeyChain(recoveryKey))
                    {
                        return Result.Ok();
                    }
                }
                else if (_authenticationStatus == AuthenticationStatusEnum.NeedsKeyChainRecovery)
                {
                    Result result = await MigrateKeyChain(recoveryKey);
                    if (result.Success)
                    {
                        return result;
                    }
                }
                else if (await UpdateKeychainWithNewRecoveryKey(recoveryKey))
                {
                    TaskRunner.Run(_communicationService.KeyChainUpdatedWithNewRecovery);
                    return Result.Ok();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("User recovery create error", ex);
            }

            return Result.Fail(Strings.CouldNotSaveRecoveryInfo);
        }

        /// <summary>
        /// Shows the migration screen and migrates the legacy keys with the given recovery key; on
        /// failure the UI is told and the migration's own failure is returned. On success it
        /// publishes the unlock and records analytics. It starts locker loading and the UI update
        /// in the background without waiting, then marks Authenticated.
        /// </summary>
        private async Task<Result> MigrateKeyChain(SecureValue recoveryKey)
        {
            TaskRunner.Run(_communicationService.ToggleMigrationScreenVisibility, true);

            Result result = await _keyMigrationService.MigrateLegacyKeys(recoveryKey);
            if (!result.Success)
            {
                TaskRunner.Run(_communicationService.FailedToUpdateKeychain);
                return result;
            }

            await _mediator.Publish(new UserKeyChainUnlocked());

            _mooseAppCurrentStateContextSetter.SetAccountMigrationDoneValue(true);
            _keyChainIdentityMigrationEventsService.KeyChainMigrationSuccess();
            TaskRunner.Run(AfterMigrationToIdentity);
            TaskRunner.Run(_communicationService.KeyChainUpdatedWithNewRecovery);
            _authenticationStatus = AuthenticationStatusEnum.Authenticated;
            return Result.Ok();
        }

        /// <summary>
        /// Example: a 24-character key fails with the length message built from 25, before the lock
        /// service is asked. A valid key is kept in _privateKey for a later reset or migration.
        /// </summary>
        public Result Recover(SecureValue recoveryKey)
        {
            if (recoveryKey.Length != RecoveryKeyLength)
            {
                return Result.Fail(string.Format(Strings.RecoveryKeyLengthMessage, RecoveryKeyLength));
            }

            if (!_keyChainLockService.IsRecoveryKeyValid(recoveryKey))
            {
                return Result.Fail(Strings.InvalidRecoveryKey);
            }

            _authEventsService.EnterRecoveryKeySuccess();
            _privateKey = recoveryKey;
            return Result.Ok();
        }

        /// <summary>
        /// Builds the key chain from the recovery key and current user, then uploads it; either
        /// failure records a creation failure and returns false. On success it records analytics,
        /// reports the migration as done and publishes UserKeyChainCreated. Past the checks above,
        /// the return is always true.
        /// </summary>
        private async Task<bool> CreateKeyChain(SecureValue recoveryKey)
        {
            if (!_keyChainCreateService.CreateKeyChain(recoveryKey, _currentUser.User!))
            {
                _accountManagementEventsService.MasterPasswordCreationFailureApp();
                return false;
            }

            Result result = await _userKeyService.Create(_keyChainLockService.GetUnlockedKeyChain());
            if (!result.Success)
            {
                _accountManagementEventsService.MasterPasswordCreationFailureApp();
                return false;
            }

            _accountManagementEventsService.MasterPasswordCreationSuccess();

            IterableAnalyticsTriggers.FireIterableEvent(Core.Analytics.Enums.AnalyticsAction.UserCreationStateCompleted, _currentUser.User!.Email);

            _mooseAppCurrentStateContextSetter.SetAccountMigrationDoneValue(true);
            await _mediator.Publish(new UserKeyChainCreated());
            return result.Success;
        }

        /// <summary>
        /// Replaces the recovery key locally, then uploads the unlocked chain; it returns false if
        /// either step fails.
        /// </summary>
        private async Task<bool> UpdateKeychainWithNewRecoveryKey(SecureValue recoveryKey)
        {
            if (!_keyChainCreateService.UpdateKeychainWithNewRecoveryKey(recoveryKey))
            {
                return false;
            }

            Result result = await _userKeyService.UpdateKeys(_keyChainLockService.GetUnlockedKeyChain());
            if (!result.Success)
            {
                return false;
            }

            _accountManagementEventsService.ResetRecoveryKeySuccess();
            return result.Success;
        }

        /// <summary>
        /// Loads the active key chain and returns a status for the caller to store. A failed load
        /// shows an error and gives KeyChainRetrievalError. A missing key chain gives
        /// NeedsNewPassword. Otherwise the chain is unlocked, legacy chains take the user's salt,
        /// and the migration service decides the status.
        /// </summary>
        private async Task<AuthenticationStatusEnum> TryLoadKeyChain()
        {
            Result<UserKeyChain> result = await _userKeyService.Load(_userSettingsManager.GetActiveKeyChainId());
            if (!result.Success)
            {
                _errorMessageService.ShowErrorMessage(Strings.CanNotRetrieveKeys);
                return AuthenticationStatusEnum.KeyChainRetrievalError;
            }

            if (result.Value == null)
            {
                IterableAnalyticsTriggers.FireIterableEvent(Core.Analytics.Enums.AnalyticsAction.UserCreationStateIncomplete, _currentUser.User!.Email);
                return AuthenticationStatusEnum.NeedsNewPassword;
            }

            _keyChainLockService.SetKeyChainAndUnlock(result.Value);

            if (result.Value.IsLegacy)
            {
                _keyChainManager.SetSalt(_currentUser.User!.Salt);
            }

            return await _keyMigrationService.GetMigrationStatus();
        }

        /// <summary>
        /// Skips the reload if the key chain was updated within Constants.TimeoutTime. With no key
        /// chain, UpdatedAt is null, the difference is null and the comparison is false, so the
        /// reload goes ahead. Because ClearKeyChain may return early for some statuses, the manager
        /// is also cleared directly. A successful fetch unlocks the chain without changing the
        /// status.
        /// </summary>
        private async Task ReloadKeyChain()
        {
            TimeSpan? timeOutDifference = DateTime.UtcNow - _keyChainManager.KeyChain?.UpdatedAt;
            if (timeOutDifference < Constants.TimeoutTime)
            {
                return;
            }

            ClearKeyChain();
            _keyChainManager.ClearKeyChain();

            Result<UserKeyChain> result = await _userKeyService.GetRemoteKeyChain();
            if (!result.Success)
            {
                // On failure the status becomes KeyChainRetrievalError, so IsKeyChainLoaded
                // reports false afterwards.
                _logger.Error("Could not reload the keychain: $" + result.Error, null);
                _errorMessageService.ShowErrorMessage(Strings.CanNotRetrieveKeys);
                _authenticationStatus = AuthenticationStatusEnum.KeyChainRetrievalError;
                return;
            }

            _keyChainLockService.SetKeyChainAndUnlock(result.Value!);
        }

        /// <summary>
        /// Runs after the password or secret is accepted. With NeedsKeyChainRecovery, it only asks
        /// for a recovery key and leaves the status as is. With NeedsKeyChainMigration, it migrates
        /// without a recovery key, and a failure returns with the status unchanged. Otherwise the
        /// flow ends Authenticated, notifies the UI and mediator, and raises AuthenticationChanged.
        /// </summary>
        private async Task OnKeyChainUnlockAsync(bool isMainApp)
        {
            _authEventsService.SuccessfulMasterPassUnlock(isMainApp);

            if (_authenticationStatus == AuthenticationStatusEnum.NeedsKeyChainRecovery)
            {
                _communicationService.GenerateRecoveryKey();
                return;
            }
            else if (_authenticationStatus == AuthenticationStatusEnum.NeedsKeyChainMigration)
            {
                // The screen is hidden again only after a successful migration; on failure the UI
                // gets FailedToUpdateKeychain instead.
                TaskRunner.Run(_communicationService.ToggleMigrationScreenVisibility, true);

                Result result = await _keyMigrationService.MigrateLegacyKeys();
                if (!result.Success)
                {
                    TaskRunner.Run(_communicationService.FailedToUpdateKeychain);
                    return;
                }

                TaskRunner.Run(AfterMigrationToIdentity);
                TaskRunner.Run(_communicationService.ToggleMigrationScreenVisibility, false);

                _mooseAppCurrentStateContextSetter.SetAccountMigrationDoneValue(true);
            }

            _authenticationStatus = AuthenticationStatusEnum.Authenticated;
            await _communicationService.OnKeyChainUnlocked();
            await _mediator.Publish(new UserKeyChainUnlocked());

            AuthenticationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The one place where the master password is cleared before a new password is set or
        /// validated.
        /// </summary>
        private void UnsetMasterPassword()
        {
            _keyChainLockService.ClearPassword();
        }

        /// <summary>
        /// Loads lockers after a migration; it is started through TaskRunner and not awaited by the
        /// callers.
        /// </summary>
        private async Task AfterMigrationToIdentity()
        {
            await _lockersLoadService.LoadLockers();
        }

        /// <summary>
        /// MediatR handler for identity updates. It starts ReloadKeyChain and returns a completed
        /// task right away, so the publisher does not wait for the reload to finish.
        /// </summary>
        public Task Handle(IdentityUpdateEventReceived notification, CancellationToken cancellationToken)
        {
            ReloadKeyChain();
            return Task.CompletedTask;
        }
    }
}
