using EvriLix.Analytics.Enums;
using EvriLix.Data.Enums;

namespace EvriLix.Analytics.Interfaces.MooseContext.Application.UserPreferences
{
    /// <summary>
    /// Sets the user-preference part of the analytics context.
    /// </summary>
    public interface IMooseAppUserPreferencesContextSetter
    {
        AnalyticsAppResult SetAddingFilesPreferenceValue(CopyOrMoveEnum action);
    }
}
