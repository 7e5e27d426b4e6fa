/*
 * Declares the contract for recording user preference fields for analytics: how files are added,
 * autolock, in-app and push notification switches, launch on startup, and UI language. Each field
 * has a Meta setter and a Value setter with parameterless UnSet counterparts, and every member
 * returns an AnalyticsAppResult.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Data.Enums;

namespace EvriLix.Analytics.Interfaces
{
    public interface IMooseAppUserPreferencesContext
    {
        AnalyticsAppResult SetAddingFilesPreferenceMeta(string meta);
        AnalyticsAppResult SetAddingFilesPreferenceValue(DalnerioAddingDocumentsPreference val);
        /// <summary>
        /// This overload takes a CopyOrMoveEnum instead of the preference enum. Both overloads
        /// share one Meta setter and are cleared by the single UnSetAddingFilesPreferenceValue.
        /// </summary>
        AnalyticsAppResult SetAddingFilesPreferenceValue(CopyOrMoveEnum action);        
        /// <summary>
        /// Unlike every other Meta setter in this interface, the autolock meta takes an int rather
        /// than a string.
        /// </summary>
        AnalyticsAppResult SetAutolockEnabledMeta(int meta);
        AnalyticsAppResult SetAutolockEnabledValue(bool val);
        AnalyticsAppResult SetInAppNotificationsEnabledMeta(string meta);
        AnalyticsAppResult SetInAppNotificationsEnabledValue(bool val);
        AnalyticsAppResult SetLaunchOnStartupMeta(string meta);
        AnalyticsAppResult SetLaunchOnStartupValue(bool val);
        AnalyticsAppResult SetPushNotificationsEnabledMeta(string meta);
        AnalyticsAppResult SetPushNotificationsEnabledValue(bool val);
        AnalyticsAppResult SetUiLanguageMeta(string meta);
        AnalyticsAppResult SetUiLanguageValue(string val);        
        /// <summary>
        /// The UnSet members mirror the Meta and Value setters above and take no arguments.
        /// </summary>
        AnalyticsAppResult UnSetAddingFilesPreferenceMeta();
        AnalyticsAppResult UnSetAddingFilesPreferenceValue();        
        AnalyticsAppResult UnSetAutolockEnabledMeta();
        AnalyticsAppResult UnSetAutolockEnabledValue();
        AnalyticsAppResult UnSetInAppNotificationsEnabledMeta();
        AnalyticsAppResult UnSetInAppNotificationsEnabledValue();
        AnalyticsAppResult UnSetLaunchOnStartupMeta();
        AnalyticsAppResult UnSetLaunchOnStartupValue();
        AnalyticsAppResult UnSetPushNotificationsEnabledMeta();
        AnalyticsAppResult UnSetPushNotificationsEnabledValue();
        AnalyticsAppResult UnSetUiLanguageMeta();
        AnalyticsAppResult UnSetUiLanguageValue();
    }
}
