using EvriLix.Shared.Models.AppSettings;

namespace EvriLix.Shared.Contracts.AppSettings;
/// <summary>
/// Persists the whole settings object at once.
/// </summary>
internal interface IAppSettingsStore
{
    Task<ApplicationSettings> GetSettings();
    
    Task SaveAppSettings(ApplicationSettings applicationSettings);
}
