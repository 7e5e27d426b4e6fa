using System.Threading.Tasks;

namespace EvriLix.Analytics;

/// <summary>
/// Abstraction over the user properties attached to each analytics request.
/// </summary>
internal interface IAnalyticsUserPropertiesProvider
{
    /// <summary>
    /// See <see cref="AnalyticsUserPropertiesProvider.GetUserProperties"/>.
    /// </summary>
    Task<UserProperties> GetUserProperties();
}
