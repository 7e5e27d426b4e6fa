/*
 * Declares the asynchronous source of the user properties attached to analytics requests.
 */
using EvriLix.Analytics.Models.Requests;

namespace EvriLix.Analytics.Contracts;

internal interface IAnalyticsUserPropertiesProvider
{
    Task<UserProperties> GetUserProperties();
}
