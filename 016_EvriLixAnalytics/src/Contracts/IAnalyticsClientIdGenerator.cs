/*
 * Declares a producer of the Guid that identifies this client to analytics.
 */
namespace EvriLix.Analytics.Contracts;

internal interface IAnalyticsClientIdGenerator
{
    Guid Generate();
}
