/*
 * Keeps the native user-preference context in step with the user's settings by reacting to three
 * MediatR notifications. A settings load or update reads the current options from
 * IUserSettingsManager and RegistryService, maps the enum ones to native enums, and pushes each
 * through the inherited SetContext; a sign-out notification clears the same entries. The MFA flag
 * is the one value fetched asynchronously, and it is cached in _isMfaEnabled so that a plain load
 * reuses it while an update always refreshes it. Each setter and unsetter is a one-line wrapper
 * that pairs a native function with LogSettingContextFailure.
 */
using MediatR;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseContext.Application.UserPreferences;
using EvriLix.Core.Contracts;
using EvriLix.Core.Registry;
using UserSettingsLoaded = EvriLix.Core.Settings.Notifications.UserSettingsLoaded;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Events.UserSettings;
using EvriLix.Data.Tray.Events;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Analytics.Services.MooseContext.Application.UserPreferences
{
    /// <summary>
    /// Registered as a handler for three notification types; MediatR sends each one to the matching
    /// Handle overload below.
    /// </summary>
    public class MooseAppUserPreferencesContextSetter : MooseContextSetterService, IMooseAppUserPreferencesContextSetter, INotificationHandler<UserSettingsLoaded>, INotificationHandler<UserSettingsUpdated>, INotificationHandler<UserUnauthenticatedMessage>
    {
        /// <summary>
        /// Supplies the copy-or-move choice, auto-lock timeout, locker destination,
        /// instant-download option and MFA state that SetUserPreferences reads.
        /// </summary>
        private readonly IUserSettingsManager _userSettingsManager;

        /// <summary>
        /// Cached MFA state: null until first fetched, then reused by loads and refreshed only by
        /// updates. UnSetUserPreferences clears the native entry but leaves this field, so a load
        /// after sign-out reuses the last fetched value.
        /// </summary>
        private bool? _isMfaEnabled;

        /// <summary>
        /// The manager is only stored here; nothing is read from it until the first notification
        /// arrives.
        /// </summary>
        public MooseAppUserPreferencesContextSetter(IUserSettingsManager userSettingsManager)
        {
            _userSettingsManager = userSettingsManager;
        }

        /// <summary>
        /// On a settings load the MFA value is fetched only if nothing is cached yet, which avoids
        /// a second asynchronous call when it is already known.
        /// </summary>
        public async Task Handle(UserSettingsLoaded notification, CancellationToken cancellationToken)
        {
            await SetUserPreferences(false);
        }

        /// <summary>
        /// An update may have changed MFA, so the cached value is always replaced by a fresh fetch.
        /// </summary>
        public async Task Handle(UserSettingsUpdated notification, CancellationToken cancellationToken)
        {
            await SetUserPreferences(true);
        }

        /// <summary>
        /// Clearing is synchronous, so the completed task is returned directly instead of marking
        /// the method async.
        /// </summary>
        public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
        {
            UnSetUserPreferences();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Pushes eight preference entries in a fixed order and does not check the returned
        /// AnalyticsAppResult values, so a failed result is seen only by LogSettingContextFailure
        /// and does not stop the later entries. The seven synchronous entries are set before the
        /// first await, so they are in place while the MFA lookup is still pending.
        /// </summary>
        private async Task SetUserPreferences(bool updateMfa)
        {
            // The copy-or-move selection is read fresh on every load and update; unlike the MFA
            // value, it is not cached.
            SetAddingFilesPreferenceValue(_userSettingsManager.GetCopyMoveSelection());
            // Auto-lock counts as enabled only for a positive timeout: 0 gives false, 5 gives
            // true, and a negative value also gives false.
            SetAutolockEnabledValue(_userSettingsManager.GetAutoLockTimeoutMinutes() > 0);
            SetLaunchOnStartupValue(RegistryService.EvriLixAutoStartEnabled());
            // The UI language is reported as English whatever the user's settings contain.
            SetUiLanguageValue(DalnerioUiLanguage.DalnerioUiLanguageEnglish);
            SetConvertedLockerLocationValue(_userSettingsManager.GetLockerDestinationOption());
            SetDoubleClickDownloadEnabledValue(_userSettingsManager.GetDownloadOffloadedInstantly());
            // Launch-minimized comes from the tray auto-start registry check, while
            // launch-on-startup above uses the main application check.
            SetLaunchMinimizedEnabledValue(RegistryService.SystrayAutoStartEnabled());
            // Fetch when the caller asks for a refresh (updates) or when no value has been cached
            // yet (the first load).
            if (updateMfa || !_isMfaEnabled.HasValue)
            {
                // If this awaited call throws, the MFA entry is not set and the cache keeps its
                // earlier state, while the seven entries above stay set.
                _isMfaEnabled = await _userSettingsManager.IsMultiFactorAuthenticationEnabled();
            }
            // The branch above runs whenever the cache is empty, so by this point the field holds
            // either the earlier value or the one just fetched.
            SetMfaEnabledValue(_isMfaEnabled.Value);
        }

        /// <summary>
        /// Clears exactly the eight entries that SetUserPreferences sets; the in-app and push
        /// notification entries and all meta entries are left as they are.
        /// </summary>
        private void UnSetUserPreferences()
        {
            UnSetAddingFilesPreferenceValue();
            UnSetAutolockEnabledValue();
            UnSetLaunchOnStartupValue();
            UnSetUiLanguageValue();
            UnSetConvertedLockerLocationValue();
            UnSetDoubleClickDownloadEnabledValue();
            UnSetLaunchMinimizedEnabledValue();
            UnSetMfaEnabledValue();
        }

        /// <summary>
        /// Public, unlike the other setters; GetDocumentPreference translates the settings enum
        /// before the native call.
        /// </summary>
        public AnalyticsAppResult SetAddingFilesPreferenceValue(CopyOrMoveEnum action)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_addingDocumentsPreference_value, GetDocumentPreference(action), LogSettingContextFailure);

        /// <summary>
        /// SetContext receives bool, enum, int and string values across these wrappers, and every
        /// call passes the same LogSettingContextFailure callback.
        /// </summary>
        private AnalyticsAppResult SetAutolockEnabledValue(bool value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_autoLockEnabled_value, value, LogSettingContextFailure);

        private AnalyticsAppResult SetInAppNotificationsEnabledValue(bool value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_inAppNotificationsEnabled_value, value, LogSettingContextFailure);

        private AnalyticsAppResult SetLaunchOnStartupValue(bool value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_launchOnStartupEnabled_value, value, LogSettingContextFailure);

        private AnalyticsAppResult SetPushNotificationsEnabledValue(bool value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_pushNotificationsEnabled_value, value, LogSettingContextFailure);

        private AnalyticsAppResult SetUiLanguageValue(DalnerioUiLanguage uiLanguage)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_uiLanguage_value, uiLanguage, LogSettingContextFailure);

        /// <summary>
        /// The locker destination goes through GetConvertedLockerLocation, so unknown destinations
        /// reach the native side as ask-every-time.
        /// </summary>
        private AnalyticsAppResult SetConvertedLockerLocationValue(LockerDestinationEnum lockerLocation)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_convertedLockerLocation_value, GetConvertedLockerLocation(lockerLocation), LogSettingContextFailure);

        private AnalyticsAppResult SetDoubleClickDownloadEnabledValue(bool value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_doubleClickDownloadEnabled_value, value, LogSettingContextFailure);

        private AnalyticsAppResult SetLaunchMinimizedEnabledValue(bool value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_launchMinimizedEnabled_value, value, LogSettingContextFailure);

        private AnalyticsAppResult SetMfaEnabledValue(bool value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_mfaEnabled_value, value, LogSettingContextFailure);

        /// <summary>
        /// Meta setters target the companion _meta entry of each preference; all of them take a
        /// string except the auto-lock one, which takes an int.
        /// </summary>
        private AnalyticsAppResult SetAddingFilesPreferenceMeta(string meta)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_addingDocumentsPreference_meta, meta, LogSettingContextFailure);

        private AnalyticsAppResult SetAutolockEnabledMeta(int meta)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_autoLockEnabled_meta, meta, LogSettingContextFailure);

        private AnalyticsAppResult SetInAppNotificationsEnabledMeta(string meta)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_inAppNotificationsEnabled_meta, meta, LogSettingContextFailure);

        private AnalyticsAppResult SetLaunchOnStartupMeta(string meta)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_launchOnStartupEnabled_meta, meta, LogSettingContextFailure);

        private AnalyticsAppResult SetPushNotificationsEnabledMeta(string meta)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_pushNotificationsEnabled_meta, meta, LogSettingContextFailure);

        private AnalyticsAppResult SetUiLanguageMeta(string meta)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_uiLanguage_meta, meta, LogSettingContextFailure);

        private AnalyticsAppResult SetConvertedLockerLocationMeta(string meta)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_convertedLockerLocation_meta, meta, LogSettingContextFailure);

        private AnalyticsAppResult SetDoubleClickDownloadEnabledMeta(string meta)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_doubleClickDownloadEnabled_meta, meta, LogSettingContextFailure);

        private AnalyticsAppResult SetLaunchMinimizedEnabledMeta(string meta)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_launchMinimizedEnabled_meta, meta, LogSettingContextFailure);

        private AnalyticsAppResult SetMfaEnabledMeta(string meta)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_config_userPreferences_mfaEnabled_meta, meta, LogSettingContextFailure);

        /// <summary>
        /// Unset wrappers use the SetContext overload without a value, so they clear the native
        /// entry for the preference instead of writing a default.
        /// </summary>
        private AnalyticsAppResult UnSetAddingFilesPreferenceValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_addingDocumentsPreference_value, LogSettingContextFailure);

        private AnalyticsAppResult UnSetAutolockEnabledValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_autoLockEnabled_value, LogSettingContextFailure);

        private AnalyticsAppResult UnSetInAppNotificationsEnabledValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_inAppNotificationsEnabled_value, LogSettingContextFailure);

        private AnalyticsAppResult UnSetLaunchOnStartupValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_launchOnStartupEnabled_value, LogSettingContextFailure);

        private AnalyticsAppResult UnSetPushNotificationsEnabledValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_pushNotificationsEnabled_value, LogSettingContextFailure);

        private AnalyticsAppResult UnSetUiLanguageValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_uiLanguage_value, LogSettingContextFailure);

        private AnalyticsAppResult UnSetConvertedLockerLocationValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_convertedLockerLocation_value, LogSettingContextFailure);

        private AnalyticsAppResult UnSetDoubleClickDownloadEnabledValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_doubleClickDownloadEnabled_value, LogSettingContextFailure);

        private AnalyticsAppResult UnSetLaunchMinimizedEnabledValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_launchMinimizedEnabled_value, LogSettingContextFailure);

        private AnalyticsAppResult UnSetMfaEnabledValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_mfaEnabled_value, LogSettingContextFailure);

        /// <summary>
        /// Meta unset wrappers clear the _meta entries; UnSetUserPreferences does not call any of
        /// them.
        /// </summary>
        private AnalyticsAppResult UnSetAddingFilesPreferenceMeta()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_addingDocumentsPreference_meta, LogSettingContextFailure);

        private AnalyticsAppResult UnSetAutolockEnabledMeta()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_autoLockEnabled_meta, LogSettingContextFailure);

        private AnalyticsAppResult UnSetInAppNotificationsEnabledMeta()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_inAppNotificationsEnabled_meta, LogSettingContextFailure);

        private AnalyticsAppResult UnSetLaunchOnStartupMeta()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_launchOnStartupEnabled_meta, LogSettingContextFailure);

        private AnalyticsAppResult UnSetPushNotificationsEnabledMeta()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_pushNotificationsEnabled_meta, LogSettingContextFailure);

        private AnalyticsAppResult UnSetUiLanguageMeta()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_uiLanguage_meta, LogSettingContextFailure);

        private AnalyticsAppResult UnSetConvertedLockerLocationMeta()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_convertedLockerLocation_meta, LogSettingContextFailure);

        private AnalyticsAppResult UnSetDoubleClickDownloadEnabledMeta()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_doubleClickDownloadEnabled_meta, LogSettingContextFailure);

        private AnalyticsAppResult UnSetLaunchMinimizedEnabledMeta()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_launchMinimizedEnabled_meta, LogSettingContextFailure);

        private AnalyticsAppResult UnSetMfaEnabledMeta()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_config_userPreferences_mfaEnabled_meta, LogSettingContextFailure);

        /// <summary>
        /// Maps MOVE to move and ASK_ALWAYS to ask-every-time; every other CopyOrMoveEnum value,
        /// including any member added later, falls through to copy.
        /// </summary>
        private DalnerioAddingDocumentsPreference GetDocumentPreference(CopyOrMoveEnum action)
        {
            switch (action)
            {
                case CopyOrMoveEnum.MOVE:
                    return DalnerioAddingDocumentsPreference.DalnerioAddingDocumentsPreferenceMove;

                case CopyOrMoveEnum.ASK_ALWAYS:
                    return DalnerioAddingDocumentsPreference.DalnerioAddingDocumentsPreferenceAskMeEverytime;

                // Copy is the fallback, so for example an unrecognised number cast to
                // CopyOrMoveEnum is reported as copy instead of throwing.
                default:
                    return DalnerioAddingDocumentsPreference.DalnerioAddingDocumentsPreferenceCopy;
            }
        }

        /// <summary>
        /// Maps the cloud and the PC to their own values, and anything else to ask-every-time, so a
        /// new LockerDestinationEnum member is reported as ask until it is added here.
        /// </summary>
        private DalnerioConvertedLockerLocation GetConvertedLockerLocation(LockerDestinationEnum destination)
        {
            switch (destination)
            {
                case LockerDestinationEnum.Cloud:
                    return DalnerioConvertedLockerLocation.DalnerioConvertedLockerLocationCloud;

                case LockerDestinationEnum.Local:
                    return DalnerioConvertedLockerLocation.DalnerioConvertedLockerLocationPc;

                default:
                    return DalnerioConvertedLockerLocation.DalnerioConvertedLockerLocationAskMeEverytime;
            }
        }
    }
}
