/*
 * Contract for deriving an app id, reporting through a bool whether one exists.
 */
namespace EvriLix.Analytics.Interfaces.AnalyticsUtility
{
    public interface IAnalyticsDataGenerator
    {
        bool TryGetAppId(out string appId);
    }
}
