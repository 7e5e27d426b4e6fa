/*
 * Holds the application settings in memory after loading them once from IAppSettingsStore. Callers
 * read them through a selector and change them through an action that is then saved.
 * InitializeSettings must run first, because GetSetting and UpdateSetting throw
 * InvalidOperationException while the settings are still null. The AppSettingsLoaded subject emits
 * one value and then completes, whether loading succeeded or fell back to defaults.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.AutoStartup;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Models.AppSettings;
using R3;

namespace EvriLix.Shared.Services.AppSettings;

internal class AppSettingsManager : IAppSettingsManager, IAppSettingsLoader
{
    private readonly IAppSettingsStore _appSettingsStore;
    private readonly IAutoStartupManager _autoStartupManager;
    private readonly IExceptionHandler<AppSettingsManager> _exceptionManager;
    /// <summary>
    /// A Subject keeps no value, so subscribers that attach after NotifySettingsLoaded has run miss
    /// the Unit.
    /// </summary>
    private readonly Subject<Unit> _appSettingsLoaded = new();

    private ApplicationSettings _appSettings;

    public AppSettingsManager(
        IAppSettingsStore appSettingsStore,
        IAutoStartupManager autoStartupManager,
        IExceptionHandler<AppSettingsManager> exceptionManager)
    {
        _appSettingsStore = appSettingsStore;
        _autoStartupManager = autoStartupManager;
        _exceptionManager = exceptionManager;
    }

    /// <summary>
    /// This observable notifies that <see cref="AppSettingsManager"/> class
    /// has finished loading settings
    /// </summary>
    public Observable<Unit> AppSettingsLoaded => _appSettingsLoaded.AsObservable();

    public async Task InitializeSettings()
    {
        try
        {
            _appSettings = await _appSettingsStore.GetSettings();
            // Autostart is enabled only when the store hands back a DefaultApplicationSettings
            // instance. Every successful load then writes the settings back, even when nothing
            // changed.
            if (_appSettings is DefaultApplicationSettings)
            {
                _autoStartupManager.EnableAutoRun();
            }

            await _appSettingsStore.SaveAppSettings(_appSettings);

            NotifySettingsLoaded();
        }
        catch (Exception e)
        {
            // On failure the defaults are used and the load notification is still sent, so
            // subscribers can proceed.
            _exceptionManager.HandleAsWarning(e);
            // This is a plain ApplicationSettings, not a DefaultApplicationSettings, so the
            // autostart step does not run on this path and nothing is saved.
            _appSettings = new ApplicationSettings();

            NotifySettingsLoaded();
        }
    }

    private void NotifySettingsLoaded()
    {
        try
        {
            _appSettingsLoaded.OnNext(Unit.Default);
            // Completing right after OnNext makes this a one-shot signal. Errors thrown by
            // subscriber callbacks are logged as warnings, not rethrown into InitializeSettings.
            _appSettingsLoaded.OnCompleted();
        }
        catch (Exception e)
        {
            _exceptionManager.HandleAsWarning(e);
        }
    }

    public T GetSetting<T>(Func<ApplicationSettings, T> selector)
    {
        if (_appSettings == null)
        {
            throw new InvalidOperationException("App settings have not been initialized.");
        }

        return selector(_appSettings);
    }

    public async Task UpdateSetting(Action<ApplicationSettings> updateAction)
    {
        if (_appSettings == null)
        {
            throw new InvalidOperationException("App settings have not been initialized.");
        }

        // The action changes the shared instance in place, so GetSetting sees the change before
        // the save finishes. If SaveAppSettings throws, the in-memory change stays.
        updateAction(_appSettings);
        await _appSettingsStore.SaveAppSettings(_appSettings);
    }
}
