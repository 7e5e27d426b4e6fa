
/*
 * Exposes application settings through a selector-based read and an asynchronous update action,
 * with R3 observables that signal when settings load and when they change.
 */
using R3;

namespace EvriLix.Shared.Contracts.AppSettings;
internal interface IAppSettingsManager
{
    Observable<Unit> AppSettingsLoaded
    {
        get;
    }

    Observable<Unit> AppSettingsChanged
    {
        get;
    }

    T GetSetting<T>(Func<ApplicationSettings, T> selector);

    Task UpdateSetting(Action<ApplicationSettings> updateAction);
}
