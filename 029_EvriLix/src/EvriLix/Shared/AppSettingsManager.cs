using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using R3;
using EvriLix.Shared.Contracts.AppSettings;
using IAppSettingsLoader = EvriLix.Shared.Contracts.IAppSettingsLoader;

namespace EvriLix.Shared;

/// <summary>
/// Holds the single in-memory settings object; every read and update goes through it after
/// InitializeSettings has assigned it.
/// </summary>
internal class AppSettingsManager : IAppSettingsManager, IAppSettingsLoader
{
    private readonly IAppSettingsStore _appSettingsStore;
    private readonly IAutoStartupManager _autoStartupManager;
    private readonly ILogger<AppSettingsManager> _logger;
    private readonly IExceptionHandler<AppSettingsManager> _exceptionManager;
    private readonly Subject<Unit> _appSettingsLoaded = new();
    private readonly Subject<Unit> _appSettingsChanged = new();

    private ApplicationSettings _appSettings;

    // True while this manager is saving its own change. The save triggers the settings
    // file's Changed event as well; this flag lets that event be recognized and ignored.
    private volatile bool _selfWritePending;

    public AppSettingsManager(IAppSettingsStore appSettingsStore, IAutoStartupManager autoStartupManager,
        ILogger<AppSettingsManager> logger, IExceptionHandler<AppSettingsManager> exceptionManager)
    {
        _appSettingsStore = appSettingsStore;
        _autoStartupManager = autoStartupManager;
        _logger = logger;
        _exceptionManager = exceptionManager;

        // The store starts watching the settings file lazily, so constructing the
        // manager here does not touch the settings file before InitializeSettings runs.
        _appSettingsStore.SettingsFileChanged += OnSettingsFileChanged;
    }

    public Observable<Unit> AppSettingsLoaded => _appSettingsLoaded.AsObservable();

    public Observable<Unit> AppSettingsChanged => _appSettingsChanged.AsObservable();

    public async Task InitializeSettings()
    {
        try
        {
            _appSettings = await _appSettingsStore.GetSettings();

            // Only a missing file yields plain defaults; a file that exists but cannot be parsed
            // does not turn auto-run back on.
            if (_appSettings is DefaultApplicationSettings and not UnreadableApplicationSettings)
            {
                _autoStartupManager.EnableAutoRun();
            }

            // Saving right after loading writes a settings file even when none existed or it could
            // not be read, replacing unreadable content with the loaded values.
            await _appSettingsStore.SaveAppSettings(_appSettings);

            NotifySettingsLoaded();
        }
        catch (Exception ex)
        {
            // On failure the settings fall back to fresh defaults and the loaded event is still
            // raised, so subscribers to AppSettingsLoaded can proceed.
            _exceptionManager.HandleAsWarning(ex);

            // Assign default values in case of exception.
            _appSettings = new();

            NotifySettingsLoaded();
        }
    }

    private void NotifySettingsLoaded()
    {
        try
        {
            _appSettingsLoaded.OnNext(Unit.Default);
            // Completing the subject makes loading a one-time signal; a second call to
            // InitializeSettings cannot raise it again.
            _appSettingsLoaded.OnCompleted();
        }
        catch (Exception ex)
        {
            _exceptionManager.HandleAsWarning(ex);
        }
    }

    /// <summary>
    /// Throws until InitializeSettings has run; the selector sees the live object, not a copy.
    /// </summary>
    public T GetSetting<T>(Func<ApplicationSettings, T> selector)
    {
        if (_appSettings is null)
        {
            throw new InvalidOperationException("App settings have not been initialized.");
        }

        return selector(_appSettings);
    }

    public async Task UpdateSetting(Action<ApplicationSettings> updateAction)
    {
        if (_appSettings is null)
        {
            throw new InvalidOperationException("App settings have not been initialized.");
        }

        // The change is applied in memory before the save, so it stays visible even if saving
        // fails.
        updateAction(_appSettings);

        // Mark the write as ours before it starts, so the Changed event it raises can
        // be told apart from an outside edit.
        _selfWritePending = true;
        await _appSettingsStore.SaveAppSettings(_appSettings);

        _logger.LogInformation("The app changed a setting. Notifying consumers.");
        _appSettingsChanged.OnNext(Unit.Default);
    }

    /// <summary>
    /// Runs on the watcher's debounce path, not on the caller's thread.
    /// </summary>
    private void OnSettingsFileChanged(ApplicationSettings settings)
    {
        if (_selfWritePending)
        {
            // This is the event for the file we just wrote ourselves. Consuming it and
            // clearing the flag means a write that outlives the debounce window cannot
            // push its old content onto a setting changed afterwards.
            _selfWritePending = false;

            _logger.LogInformation("The settings file changed, but it was our own save. Ignoring it.");
            return;
        }

        // The whole settings object is replaced, so references taken from the old one are stale.
        _appSettings = settings;

        _logger.LogInformation("The settings file was edited outside the app. Notifying consumers.");
        _appSettingsChanged.OnNext(Unit.Default);
    }
}
