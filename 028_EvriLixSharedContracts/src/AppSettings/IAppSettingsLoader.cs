using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts.AppSettings;

/// <summary>
/// Service that loads application settings
/// </summary>
public interface IAppSettingsLoader
{
    /// <summary>
    /// Initializes the app settings by loading the cached settings and requesting updated settings from the backend
    /// </summary>
    Task InitializeSettings();
}
