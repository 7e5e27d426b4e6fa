/*
 * Ties a signed-in user's session to their encrypted keychain: it restores the session, unlocks
 * with the master password, creates or changes that password, applies a recovery key and migrates
 * legacy keys. The constructor hooks it into CommunicationService events and delegates, the token
 * handler, settings and the notification center, so most entry points run as callbacks. A private
 * status field drives each flow: methods branch on it and then overwrite it, and
 * GetAuthenticationStatus refreshes it under a semaphore. _privateKey carries a verified recovery
 * key from Recover into UpdateMasterPassword and the migration retry. AuthenticationChanged is
 * raised after a user update, sign-out and unlock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Analytics.Moose.Enums;
using EvriLix.Core.Authentication;
using EvriLix.Core.Constants;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Interfaces;
using EvriLix.Core.Keys;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.Models;
using EvriLix.Core.Settings;
using EvriLix.Core.Settings.Enums;
using EvriLix.Core.UserSession;
using EvriLix.Data.Constants;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Keychain;
using EvriLix.Data.Languages;
using EvriLix.Infrastructure.Infrastructure;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Services;
using EvriLix.SystemBase.Utils;
using EvriLix.SysTray.Services.Communication;
using EvriLix.SysTray.Utils;

namespace EvriLix.SysTray.Services {
	[AppScope(Scope.Main)]
	public partial class AuthenticationService {
		/// <summary>
		/// Single-slot semaphore, so only one GetAuthenticationStatus call at a time can read and
		/// rewrite the status field.
		/// </summary>
		private readonly SemaphoreSlim _authenticateUserSemaphore = new SemaphoreSlim(1, 1);
		private readonly IPersistedAuthenticator _persistedAuthenticator;

		private readonly CommunicationService _communicationService;

		private readonly CurrentUser _currentUser;

		private readonly ILocalConfigurationStorage _configurationStorage;

		private readonly ICloudService _cloudService;

		private readonly UserKeyService _userKeyService;

		private readonly IErrorMessageService _errorMessageService;

		private readonly TokenHandler _tokenHandler;

		private readonly IKeyMigrationService _keyMigrationService;

		private readonly IItemKeyService _itemKeyService;

		private readonly ISettingsUpdater _settingsUpdater;

		private readonly IShareRequestsService _shareRequestsService;

		private readonly Analytics.Interfaces.IAdditionalAnalyticsService _additionalAnalyticsService;

		private readonly INotificationCenterClient _notificationCenterClient;

		private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

		public bool IsMasterCreated { get; private set; } = true;

		public event EventHandler AuthenticationChanged;

		/// <summary>
		/// Recovery key stored by Recover after it decrypts successfully. UpdateMasterPassword
		/// re-encrypts the keychain with it, and CreateMasterPassword disposes it and sets it to
		/// null once the keys count as migrated.
		/// </summary>
		private SecureValue _privateKey;
		/// <summary>
		/// Current step of the sign-in and key-migration flow. It starts as Unauthenticated and
		/// goes back to that value on sign-out.
		/// </summary>
		private AuthenticationStatusEnum _authenticationStatus = AuthenticationStatusEnum.Unauthenticated;

		public AuthenticationService(IPersistedAuthenticator persistedAuthenticator, CommunicationService communicationService,
			CurrentUser currentUser, ILocalConfigurationStorage configurationStorage, ICloudService cloudService,
			UserKeyService userKeyService, IErrorMessageService errorMessageService, TokenHandler tokenHandler,
			IKeyMigrationService keyMigrationService, IItemKeyService itemKeyService, ISettingsUpdater settingsUpdater,
			IShareRequestsService shareRequestsService, Analytics.Interfaces.IAdditionalAnalyticsService additionalAnalyticsService,
			INotificationCenterClient notificationCenterClient) {
			_userKeyService = userKeyService;
			_errorMessageService = errorMessageService;

			// Static settings event. Only a CloudPath change reloads the cloud lockers.
			SettingsManager.SettingsUpdated += OnSettingsUpdated;

			_persistedAuthenticator = persistedAuthenticator;
			_communicationService = communicationService;
			_currentUser = currentUser;
			_configurationStorage = configurationStorage;
			_cloudService = cloudService;

			_keyMigrationService = keyMigrationService;
			_itemKeyService = itemKeyService;

			_settingsUpdater = settingsUpdater;

			_shareRequestsService = shareRequestsService;

			_additionalAnalyticsService = additionalAnalyticsService;

			_notificationCenterClient = notificationCenterClient;

			// When the persisted tokens change, the cloud service refreshes its credentials.
			_persistedAuthenticator.TokensUpdated += (s, e) => _cloudService.UpdateCredentials();
			_communicationService.AuthenticateUser += async (s, e) => await OnAuthenticatedUser();
			// A sign-out request from the communication side keeps the stored token, because it
			// passes false for deleteToken.
			_communicationService.UnauthenticateUser += (s, e) => OnUnauthenticatedUser(false);

			_communicationService.KeychainUnlockRequested += KeychainUnlockRequested;
			_communicationService.PasswordCreationRequested += PasswordCreationRequested;
			_communicationService.RecoveryKeyResetRequested += RecoveryKeyResetRequested;

			_communicationService.MigrationRetryRequested += OnMigrationRetryRequested;

			// These are delegate assignments, not event subscriptions, so they replace any handler
			// set on the communication service before.
			_communicationService.SaveRecoveryToKeyChain = RecoveryKeyApproved;
			_communicationService.RecoverMasterPassword = Recover;

			_communicationService.GetAuthenticationStatus = GetAuthenticationStatus;
			_communicationService.ClearKeyChain = ClearKeyChain;

			// The cloud service and the communication service call the same method, so their
			// status reads share one semaphore.
			_cloudService.GetAuthenticationStatus = GetAuthenticationStatus;

			_tokenHandler = tokenHandler;
			// A failed token renewal signs out and deletes the stored token.
			_tokenHandler.TokenRenewFailed += (s, e) => OnUnauthenticatedUser(true);

			// Starts restoring the persisted session. The returned work is not awaited, so the
			// constructor can finish while it is still running.
			OnAuthenticatedUser();
			AuthenticationChanged += OnAuthenticationChanged;

			// An identity update pushed by the notification center reloads the keychain, subject
			// to the age check in ReloadKeyChain.
			_notificationCenterClient.IdentityUpdateEventReceived += ReloadKeyChain;
		}

		private void RecoveryKeyResetRequested(object sender, SecureValue password) {
			UnlockKeyChainForNewRecoveryKey(password);
		}

		/// <summary>
		/// Event adapter that discards the Result. Failures reach the UI through the communication
		/// service callbacks that CreateMasterPassword makes.
		/// </summary>
		private async void PasswordCreationRequested(object sender, SecureValue password) {
			await CreateMasterPassword(password);
		}

		private async void KeychainUnlockRequested(object sender, (SecureValue password, bool isMainApp) e) {
			await UnlockKeyChainAsync(e.password, e.isMainApp);
		}

		private void OnSettingsUpdated(object s, SettingsUpdateType e) {
			if (e == SettingsUpdateType.CloudPath) {
				CloudLockersLoader.LoadCloudLockers(_currentUser, _configurationStorage, e);
			}
		}

		/// <summary>
		/// Reloads the keychain and acts on the status it gets back. Completed reports the keychain
		/// as unlocked. LegacyRecoveryNeedsCreation asks the UI for a recovery key.
		/// IdentityMigrationPending migrates with the stored _privateKey. Any other status, such as
		/// UnknownError or KeyChainNotCreated, goes to ClearKeyChain, which only does work for a
		/// loaded keychain.
		/// </summary>
		private async void OnMigrationRetryRequested(object sender, EventArgs e) {
			AnalyticsTriggers.FireEvent(AnalyticsCategory.Undefined, AnalyticsAction.IdentityMigrationRetryTapped);

			switch (await TryLoadKeyChain()) {
				case AuthenticationStatusEnum.IdentityMigrationCompleted:
					_communicationService.OnKeyChainUnlocked();
					break;

				case AuthenticationStatusEnum.LegacyRecoveryNeedsCreation:
					_communicationService.GenerateRecoveryKey();
					break;

				case AuthenticationStatusEnum.IdentityMigrationPending:
					await MigrateKeyChain(_privateKey);
					break;

				default:
					ClearKeyChain();
					break;
			}
		}

		/// <summary>
		/// While a password is still needed or no keychain is set, the stored status is returned
		/// unchanged. Otherwise, unless the status is already completed, the migration service
		/// recomputes it from the keychain version. AreKeysMigrated then turns any status other
		/// than the two pending ones into completed. For example, a recomputed
		/// LegacyMigrationPending ends up as IdentityMigrationCompleted.
		/// </summary>
		private async Task<AuthenticationStatusEnum> GetAuthenticationStatus() {
			await _authenticateUserSemaphore.WaitAsync();
			try {
				if (_currentUser.NeedsPassword || !_currentUser.IsKeyChainSet) {
					return _authenticationStatus;
				}
				if (_authenticationStatus != AuthenticationStatusEnum.IdentityMigrationCompleted) {
					// Update user keychain version upgrade status in case it was changed externally
					_authenticationStatus = await _keyMigrationService.GetMigrationStatus(_currentUser.KeyChain.Version);
				}

				if (AreKeysMigrated()) {
					_authenticationStatus = AuthenticationStatusEnum.IdentityMigrationCompleted;
				}
			} finally {
				_authenticateUserSemaphore.Release();
			}

			return _authenticationStatus;
		}

		private async Task UpdateUser(Data.User user) {
			try {
				_currentUser.SetUser(user);
				_currentUser.LoadUserSettings();

				// The handler goes on the Settings object that LoadUserSettings just loaded, so
				// recents changes reach the cloud lockers loader.
				_currentUser.Settings.RecentsUpdated += (s, e) => {
					CloudLockersLoader.UpdateRecentsEvents(_currentUser.Settings.Recents);
				};
				// With no keychain yet, one is loaded and its status stored. With a keychain
				// already set, LegacyMigrationPending makes the next GetAuthenticationStatus call
				// recompute the status from the keychain version.
				if (!_currentUser.IsKeyChainSet) {
					_authenticationStatus = await TryLoadKeyChain();
				} else {
					_authenticationStatus = AuthenticationStatusEnum.LegacyMigrationPending; //Force an authentication status update on the next step
				}
			} catch {
				// ignored
			} finally {
				AuthenticationChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Runs in order: persisted sign-out, clearing the user, stopping the cloud service,
		/// clearing storage values and the item key cache, then analytics. The status reset and the
		/// AuthenticationChanged event come only after every step succeeds. An exception skips them
		/// and is only logged.
		/// </summary>
		public async void OnUnauthenticatedUser(bool deleteToken = true) {
			try {
				await _persistedAuthenticator.Unauthenticate(deleteToken);
				_currentUser.Clear();
				_cloudService.Stop();

				_settingsUpdater.ClearStorageValues();
				_itemKeyService.ClearCache();

				_additionalAnalyticsService.OnUserLogout();

				_authenticationStatus = AuthenticationStatusEnum.Unauthenticated;
				AuthenticationChanged?.Invoke(this, EventArgs.Empty);
			} catch (Exception e) {
				_logger.Error("User unauthentication error", e);
			}
		}

		public async Task<Result> UnlockKeyChainAsync(SecureValue password, bool isMainApp) {
			// Tries to restore the session first and waits for it, so the IsAuthenticated check
			// right after it sees the restored state.
			if (!_currentUser.IsAuthenticated || !_currentUser.IsKeyChainSet) {
				// Status returns to Unauthenticated before the restore attempt, which may set it
				// again.
				_authenticationStatus = AuthenticationStatusEnum.Unauthenticated;

				await OnAuthenticatedUser();

				//Can't unlock if the user still does not have a loaded keychain
				if (!_currentUser.IsAuthenticated) {
					// The session could not be restored, so the user is signed out, the token is
					// deleted and a Fail with an empty message is returned.
					OnUnauthenticatedUser(true);
					return Result.Fail("");
				}
			}

			// SetPassword reports whether the password was accepted. On success the status is
			// recomputed from the keychain version, and OnKeyChainUnlockAsync picks the migration
			// branch from it.
			if (_currentUser.SetPassword(password)) {
				_authenticationStatus = await _keyMigrationService.GetMigrationStatus(_currentUser.KeyChain.Version);
				await OnKeyChainUnlockAsync(isMainApp);

				Analytics.LibMoose.MooseAppEvents.FireGenericEvent(MooseGenericEventType.SignInWithPassword, DalnerioEventStatus.Success);

				AnalyticsTriggers.FireEvent(AnalyticsCategory.Authentication, AnalyticsAction.UnlockSuccess, isMainApp);
				AnalyticsTriggers.FireEvent(AnalyticsCategory.Authentication, AnalyticsAction.PerSessionEvent, _currentUser.User.UserPlan.ToAnalyticsLabel());

				// OnKeyChainUnlockAsync leaves LegacyRecoveryNeedsCreation in place when it asks
				// for a recovery key. That case still returns Ok, but the status stays pending
				// here.
				if (AreKeysMigrated()) {
					_authenticationStatus = AuthenticationStatusEnum.IdentityMigrationCompleted;
				}

				return Result.Ok();
			}

			return OnPasswordFail(Strings.WrongPassword, isMainApp);
		}

		/// <summary>
		/// Also true for statuses such as Unauthenticated or UnknownError, not only for a completed
		/// migration.
		/// </summary>
		private bool AreKeysMigrated() {
			return _authenticationStatus != AuthenticationStatusEnum.LegacyRecoveryNeedsCreation &&
				   _authenticationStatus != AuthenticationStatusEnum.IdentityMigrationPending;
		}

		/// <summary>
		/// Acts only for the three statuses that mean a keychain was loaded. It clears cloud keys,
		/// the keychain, the password, storage values and the item key cache, then reports the
		/// keychain as locked.
		/// </summary>
		public void ClearKeyChain() {
			//We skip users that were not loaded
			if (_authenticationStatus != AuthenticationStatusEnum.IdentityMigrationCompleted
				&& _authenticationStatus != AuthenticationStatusEnum.LegacyRecoveryNeedsCreation
				&& _authenticationStatus != AuthenticationStatusEnum.IdentityMigrationPending) {
				return;
			}

			_cloudService.ClearKeys();

			_currentUser.KeyChain?.Clear();
			_currentUser.ClearPassword();

			_settingsUpdater.ClearStorageValues();
			_itemKeyService.ClearCache();

			_authenticationStatus = AuthenticationStatusEnum.LegacyMigrationPending; //On next time we try to get the keychain we'll get an update of the status
			_communicationService.OnKeyChainLocked();
		}

		private Result OnPasswordFail(string error, bool isMainApp) {
			// Records the failure in analytics, tells the UI the error message and returns the
			// same message as a Fail.
			AnalyticsTriggers.FireEvent(AnalyticsCategory.Authentication, AnalyticsAction.UnlockFail, "Invalid Password", isMainApp);
			Analytics.LibMoose.MooseAppEvents.FireGenericEvent(MooseGenericEventType.SignInWithPassword, DalnerioEventStatus.Error);
			_communicationService.OnKeyChainUnlockFail(error);
			return Result.Fail(error);
		}

		public Result UnlockKeyChainForNewRecoveryKey(SecureValue password) {
			// Clears any earlier password, then saves the new one to the password chain. On
			// success the UI is asked to generate a new recovery key.
			UnsetMasterPassword();
			if (_currentUser.SetPassword(password, shouldSaveToPasswordChain: true)) {
				_communicationService.GenerateRecoveryKey();
				return Result.Ok();
			}

			_communicationService.OnKeyChainUnlockFail(Strings.WrongPassword);
			return Result.Fail(Strings.WrongPassword);
		}

		//New password setup

		public async Task<Result> CreateMasterPassword(SecureValue password) {
			UnsetMasterPassword();

			// A rejected password is reported to the UI as FailedToCreateMP.
			if (!_currentUser.SetPassword(password, false, shouldSaveToPasswordChain: true)) {
				return OnCreatePasswordFail(Strings.FailedToCreateMP);
			}

			//Since we could have a race condition
			if (!_currentUser.IsKeyChainSet) {
				// No keychain exists yet, so generating a recovery key comes next.
				// RecoveryKeyApproved then creates the keychain through CreateKeyChain.
				_communicationService.GenerateRecoveryKey();
				return Result.Ok();
			}

			// Re-encrypts the keychain with the recovery key stored by Recover and uploads it.
			var updateResult = await UpdateMasterPassword();
			if (!updateResult.Success) {
				return updateResult;
			}

			if (!AreKeysMigrated()) {
				// Keys are still pending, so the retry flow runs without being awaited and Ok is
				// returned right away.
				OnMigrationRetryRequested(this, EventArgs.Empty);
				return Result.Ok();
			}

			// The recovery key has done its job here, so it is disposed and the reference is
			// dropped.
			_privateKey.Dispose();
			_privateKey = null;

			_authenticationStatus = AuthenticationStatusEnum.IdentityMigrationCompleted;
			_communicationService.MasterPasswordUpdated();

			AnalyticsTriggers.FireEvent(AnalyticsCategory.MasterPassword, AnalyticsAction.UpdateMasterPassword);
			Analytics.LibMoose.MooseAppEvents.FireGenericEvent(MooseGenericEventType.RecoveryOnlyPasswordCreated, DalnerioEventStatus.Success);

			return Result.Ok();
		}

		// Update (change) MP or Migrate to Recovery key
		public async Task<Result> UpdateMasterPassword() {
			// A status of LegacyRecoveryNeedsCreation selects the legacy upload path. The local
			// keychain is updated before either upload, and a failure at either step is reported
			// as FailedToChangeMP.
			var legacyRecoveryFlow = _authenticationStatus == AuthenticationStatusEnum.LegacyRecoveryNeedsCreation;

			if (!_currentUser.UpdateKeychainWithNewPassword(_privateKey, legacyRecoveryFlow)) {
				return OnCreatePasswordFail(Strings.FailedToChangeMP);
			}

			Result result;
			if (legacyRecoveryFlow) {
				result = await _userKeyService.UpdateLegacyKeys(_currentUser.KeyChain);
			} else {
				result = await _userKeyService.UpdateKeys(_currentUser.KeyChain);
			}

			if (!result.Success) {
				return OnCreatePasswordFail(Strings.FailedToChangeMP);
			}

			return Result.Ok();
		}

		private Result OnCreatePasswordFail(string error) {
			_communicationService.OnCreatePasswordFail(error);
			return Result.Fail(error);
		}

		//Recovery key flow

		public async Task<Result> RecoveryKeyApproved(SecureValue recoveryKey) {
			try {
				// Branches on state. With no keychain, it creates and uploads one, then runs
				// account checks in the background. For a legacy keychain without recovery, it
				// migrates. Otherwise it replaces the recovery key. A failed branch or an
				// exception ends with CouldNotSaveRecoveryInfo.
				if (!_currentUser.IsKeyChainSet) {
					if (await CreateKeyChain(recoveryKey)) {
						TaskRunner.Run(_communicationService.DoAccountInitializationChecks);
						return Result.Ok();
					}
				} else if (_authenticationStatus == AuthenticationStatusEnum.LegacyRecoveryNeedsCreation) {
					var migrationResult = await MigrateKeyChain(recoveryKey);
					if (migrationResult.Success) {
						return migrationResult;
					}
				} else if (await UpdateKeychainWithNewRecoveryKey(recoveryKey)) {
					TaskRunner.Run(_communicationService.KeyChainUpdatedWithNewRecovery);
					return Result.Ok();
				}
			} catch (Exception ex) {
				_logger.Error("User recovery create error", ex);
			}

			return Result.Fail(Strings.CouldNotSaveRecoveryInfo);
		}

		private async Task<Result> MigrateKeyChain(SecureValue recoveryKey) {
			// The migration screen is shown first. On failure the UI is told and the failing
			// result is returned without changing the status.
			TaskRunner.Run(_communicationService.ToggleMigrationScreenVisibility, true);

			var result = await _keyMigrationService.MigrateLegacyKeys(recoveryKey);

			if (!result.Success) {
				TaskRunner.Run(_communicationService.FailedToUpdateKeychain);
				return result;
			}

			AnalyticsTriggers.FireEvent(AnalyticsCategory.Undefined, AnalyticsAction.LegacyRecoveryKeyGenerated);

			// Post-migration work and the UI notice run in the background, and the status is set
			// to completed without waiting for them.
			TaskRunner.Run(AfterMigrationToIdentity);
			TaskRunner.Run(_communicationService.KeyChainUpdatedWithNewRecovery);
			_authenticationStatus = AuthenticationStatusEnum.IdentityMigrationCompleted;
			return Result.Ok();
		}

		public Result Recover(SecureValue recoveryKey) {
			// The key must be exactly 25 characters, and the same number fills the length message.
			if (recoveryKey.Length != 25) {
				return Result.Fail(string.Format(Strings.RecoveryKeyLengthMessage, 25));
			}

			if (!_currentUser.DecryptRecovery(recoveryKey)) {
				return Result.Fail(Strings.InvalidRecoveryKey);
			}

			AnalyticsTriggers.FireEvent(AnalyticsCategory.MasterPassword, AnalyticsAction.RecoveryKeySuccess);
			// Keeps the caller's SecureValue reference itself, which CreateMasterPassword later
			// disposes.
			_privateKey = recoveryKey;
			return Result.Ok();
		}

		private async Task<bool> CreateKeyChain(SecureValue recoveryKey) {
			// Creates the keychain locally, then uploads it. Analytics fire only after both steps
			// succeed, so the final return is always true.
			if (!await _currentUser.CreateKeyChain(recoveryKey)) {
				return false;
			}

			var result = await _userKeyService.Create(_currentUser.KeyChain);
			if (!result.Success) {
				return false;
			}

			AnalyticsTriggers.FireEvent(AnalyticsCategory.Registration, AnalyticsAction.AccountCreateComplete);
			AnalyticsTriggers.FireIterableEvent(AnalyticsAction.AccountCreateComplete, _currentUser.User.Email);

			Analytics.LibMoose.MooseAppEvents.FireGenericEvent(MooseGenericEventType.RecoveryExported, DalnerioEventStatus.Success);

			return result.Success;
		}

		private async Task<bool> UpdateKeychainWithNewRecoveryKey(SecureValue recoveryKey) {
			// Replaces the recovery key locally, then uploads the keys. A failure at either step
			// returns false.
			if (!_currentUser.UpdateKeychainWithNewRecoveryKey(recoveryKey)) {
				return false;
			}

			var result = await _userKeyService.UpdateKeys(_currentUser.KeyChain);
			if (!result.Success) {
				return false;
			}

			AnalyticsTriggers.FireEvent(AnalyticsCategory.MasterPassword, AnalyticsAction.RecoveryKeyCreated);
			return result.Success;
		}

		//Additional methods

		private async Task<AuthenticationStatusEnum> TryLoadKeyChain() {
			// An unverified user gets Unauthenticated without any keychain load.
			if (!_currentUser.User.IsVerified) {
				return AuthenticationStatusEnum.Unauthenticated;
			}

			// A failed load shows an error and yields UnknownError. A successful load with no
			// value means no keychain exists, which yields KeyChainNotCreated. Otherwise the
			// keychain is set on the user and the status comes from its version.
			var keychainResult = await _userKeyService.Load(_currentUser.Settings.ActiveKeyChainId);
			if (!keychainResult.Success) {
				_errorMessageService.ShowErrorMessage(Strings.CanNotRetrieveKeys);
				return AuthenticationStatusEnum.UnknownError;
			}

			if (keychainResult.Value == null) {
				return AuthenticationStatusEnum.KeyChainNotCreated;
			}

			_currentUser.SetKeyChain(keychainResult.Value);

			return await _keyMigrationService.GetMigrationStatus(keychainResult.Value.Version);
		}

		private async void ReloadKeyChain(object sender, Guid identityId) {
			// Skips the reload when the keychain changed within Constants.TimeoutTime. With no
			// keychain, the lifted subtraction gives null, the comparison is false, and the reload
			// goes ahead.
			if ((DateTime.UtcNow - _currentUser.KeyChain?.UpdatedAt) < Constants.TimeoutTime) {
				return;
			}
			// ClearKeyChain may return early depending on the status, so the user's keychain is
			// also cleared directly before the remote fetch.
			ClearKeyChain();
			_currentUser.ClearKeyChain();

			var keychainResult = await _userKeyService.GetRemoteKeyChain();
			if (!keychainResult.Success) {
				_errorMessageService.ShowErrorMessage(Strings.CanNotRetrieveKeys);
				// A failed fetch leaves no keychain and sets UnknownError. A successful fetch sets
				// the keychain but leaves the status as it was.
				_authenticationStatus = AuthenticationStatusEnum.UnknownError;
				return;
			}
			_currentUser.SetKeyChain(keychainResult.Value);
		}

		private async Task OnKeyChainUnlockAsync(bool isMainApp) {
			Analytics.LibMoose.MooseAppEvents.FireGenericEvent(MooseGenericEventType.SignInWithPassword, DalnerioEventStatus.Success);

			AnalyticsTriggers.FireEvent(AnalyticsCategory.Authentication, AnalyticsAction.UnlockSuccess, isMainApp);
			AnalyticsTriggers.FireEvent(AnalyticsCategory.Authentication, AnalyticsAction.PerSessionEvent,
				_currentUser.User.UserPlan.IsFreemium()
					? AnalyticsLabel.Freemium
					: AnalyticsLabel.Premium);

			// LegacyRecoveryNeedsCreation asks for a recovery key and returns without reporting an
			// unlock. IdentityMigrationPending shows the migration screen and migrates without a
			// recovery key. If that migration fails, the method returns with the status still
			// pending.
			if (_authenticationStatus == AuthenticationStatusEnum.LegacyRecoveryNeedsCreation) {
				_communicationService.GenerateRecoveryKey();
				return;
			} else if (_authenticationStatus == AuthenticationStatusEnum.IdentityMigrationPending) {
				TaskRunner.Run(_communicationService.ToggleMigrationScreenVisibility, true);

				var result = await _keyMigrationService.MigrateLegacyKeys();
				if (!result.Success) {
					TaskRunner.Run(_communicationService.FailedToUpdateKeychain);
					return;
				}

				TaskRunner.Run(AfterMigrationToIdentity);
				TaskRunner.Run(_communicationService.ToggleMigrationScreenVisibility, false);
			}

			// Reached with no pending migration or after a successful one. It marks the keys
			// migrated, reports the keychain as unlocked and raises AuthenticationChanged.
			_authenticationStatus = AuthenticationStatusEnum.IdentityMigrationCompleted;
			_communicationService.OnKeyChainUnlocked();
			AuthenticationChanged?.Invoke(this, EventArgs.Empty);
		}

		private void UnsetMasterPassword() {
			_currentUser.ClearPassword();
		}

		private async Task AfterMigrationToIdentity() {
			// The cloud service runs first, then share requests, one after the other.
			await _cloudService.OnMasterPasswordEntered();
			await _shareRequestsService.OnAfterMigrationToIdentity();
		}

		private void SendCloudLockersVersions() {
			// Sends locker information in the background, and only once the migration is
			// completed.
			if (_authenticationStatus == AuthenticationStatusEnum.IdentityMigrationCompleted) {
				TaskRunner.Run(_additionalAnalyticsService.SendAccessibleLockersInformation);
			}
		}
	}
}
