/*
 * Maps the user's app preferences onto the analytics library's user-preference fields: handling of
 * added documents, auto-lock, in-app and push notifications, launch on startup and UI language.
 * Each preference has a value setter, a meta setter, and a separate unsetter for each. Every call
 * converts the library's return code with ResultHelper.ParseAnalyticsAppResult. The one conversion
 * done in this class is from the app's CopyOrMoveEnum to the library's adding-documents
 * preference.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces;
using EvriLix.Analytics.LibMoose;
using EvriLix.Data.Enums;

namespace EvriLix.Analytics.LibMoose
{
    public class MooseAppUserPreferencesContext : IMooseAppUserPreferencesContext
    {
        #region Setters

        /// <summary>
        /// Takes the library's enum directly. The overload below accepts the app's CopyOrMoveEnum
        /// and converts it first.
        /// </summary>
        public AnalyticsAppResult SetAddingFilesPreferenceValue(DalnerioAddingDocumentsPreference val)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_addingDocumentsPreference_value(val));
        }

        public AnalyticsAppResult SetAddingFilesPreferenceValue(CopyOrMoveEnum action)
        {
            // Copy is the starting value, so a CopyOrMoveEnum value that matches no case, such as
            // an integer cast to the enum, is sent as Copy. For example, Ask maps to Ask, Move to
            // Move, and anything else to Copy.
            var evrilixAction = DalnerioAddingDocumentsPreference.Copy;
            
            switch (action)
            {
                // This case repeats the starting value, so each of the three known members has its
                // own explicit mapping.
                case CopyOrMoveEnum.Copy:
                    evrilixAction = DalnerioAddingDocumentsPreference.Copy;
                    break;
                case CopyOrMoveEnum.Move:
                    evrilixAction = DalnerioAddingDocumentsPreference.Move;
                    break;
                case CopyOrMoveEnum.Ask:
                    evrilixAction = DalnerioAddingDocumentsPreference.Ask;
                    break;
            }

            // Both overloads end in the same library setter, so they write the same field.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_addingDocumentsPreference_value(evrilixAction));
        }

        /// <summary>
        /// Boolean preferences are passed unchanged.
        /// </summary>
        public AnalyticsAppResult SetAutolockEnabledValue(bool val)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_autoLockEnabled_value(val));
        }

        public AnalyticsAppResult SetInAppNotificationsEnabledValue(bool val)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_inAppNotificationsEnabled_value(val));
        }

        public AnalyticsAppResult SetLaunchOnStartupValue(bool val)
        {
            // Writes the launchOnStartupEnabled field; the wrapper name drops the Enabled suffix.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_launchOnStartupEnabled_value(val));
        }

        public AnalyticsAppResult SetPushNotificationsEnabledValue(bool val)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_pushNotificationsEnabled_value(val));
        }

        public AnalyticsAppResult SetUiLanguageValue(string val)
        {
            // The UI language string has no blank check, unlike the locker id and storage location
            // setters in the current-state wrapper. Null or empty strings go to the library as
            // given.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_uiLanguage_value(val));
        }

        #endregion

        #region Setters Metas

        public AnalyticsAppResult SetAddingFilesPreferenceMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_addingDocumentsPreference_meta(meta));
        }

        /// <summary>
        /// This meta setter takes an int, while every other meta setter in this class takes a
        /// string.
        /// </summary>
        public AnalyticsAppResult SetAutolockEnabledMeta(int meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_autoLockEnabled_meta(meta));
        }

        public AnalyticsAppResult SetInAppNotificationsEnabledMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_inAppNotificationsEnabled_meta(meta));
        }

        public AnalyticsAppResult SetLaunchOnStartupMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_launchOnStartupEnabled_meta(meta));
        }

        public AnalyticsAppResult SetPushNotificationsEnabledMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_pushNotificationsEnabled_meta(meta));
        }

        public AnalyticsAppResult SetUiLanguageMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_userPreferences_uiLanguage_meta(meta));
        }

        #endregion

        #region UnSetters Metas

        /// <summary>
        /// Despite the region name, this region holds both meta and value unsetters: six pairs, one
        /// per preference, with the meta unsetter first. Each clears only its own part, so fully
        /// clearing a preference takes both calls.
        /// </summary>
        public AnalyticsAppResult UnSetAddingFilesPreferenceMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_addingDocumentsPreference_meta());
        }

        public AnalyticsAppResult UnSetAddingFilesPreferenceValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_addingDocumentsPreference_value());
        }

        public AnalyticsAppResult UnSetAutolockEnabledMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_autoLockEnabled_meta());
        }

        public AnalyticsAppResult UnSetAutolockEnabledValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_autoLockEnabled_value());
        }

        public AnalyticsAppResult UnSetInAppNotificationsEnabledMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_inAppNotificationsEnabled_meta());
        }

        public AnalyticsAppResult UnSetInAppNotificationsEnabledValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_inAppNotificationsEnabled_value());
        }

        public AnalyticsAppResult UnSetLaunchOnStartupMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_launchOnStartupEnabled_meta());
        }

        public AnalyticsAppResult UnSetLaunchOnStartupValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_launchOnStartupEnabled_value());
        }

        public AnalyticsAppResult UnSetPushNotificationsEnabledMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_pushNotificationsEnabled_meta());
        }

        public AnalyticsAppResult UnSetPushNotificationsEnabledValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_pushNotificationsEnabled_value());
        }

        public AnalyticsAppResult UnSetUiLanguageMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_uiLanguage_meta());
        }

        /// <summary>
        /// Clears only the language value; its meta has its own unsetter above.
        /// </summary>
        public AnalyticsAppResult UnSetUiLanguageValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_userPreferences_uiLanguage_value());
        }

        #endregion
    }
}
