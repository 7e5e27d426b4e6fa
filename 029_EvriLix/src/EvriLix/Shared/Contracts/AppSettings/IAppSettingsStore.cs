
namespace EvriLix.Shared.Contracts.AppSettings;
/// <summary>
/// Persists the whole settings object at once.
/// </summary>
internal interface IAppSettingsStore
{
    Task<ApplicationSettings> GetSettings();
    
    Task SaveAppSettings(ApplicationSettings applicationSettings);

    /// <summary>The settings file was changed from outside; handed the settings read from it.</summary>
    event Action<ApplicationSettings> SettingsFileChanged;
}
