/*
 * Result codes returned by analytics calls; the last three sit at int.MaxValue and the two values
 * just below it.
 */
namespace EvriLix.Analytics.Enums
{
    public enum AnalyticsAppResult
    {
        Success                 = 0,
        NotInitiated            = 2,
        AlreadyInitiated        = 3,
        ContextRetrievalError   = 4,
        SQLiteConnectionError   = 5,
        SendError               = 8,
        ShareStatsDisabled      = 2147483645,
        WrapperCaughtException  = 2147483646,
        Unknown                 = 2147483647
    }
}
