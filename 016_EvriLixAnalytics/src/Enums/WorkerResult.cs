/*
 * Result codes for starting and stopping the worker; several values match AnalyticsAppResult, such
 * as 0, 5, 2147483646 and 2147483647.
 */
namespace EvriLix.Analytics.Enums
{
    public enum WorkerResult
    {
        Success                 = 0,
        UnableToObtainLock      = 1,
        NotInitialized          = 2,
        SQLiteConnectionError   = 5,
        WorkerAlreadyStarted    = 9,
        WorkerNotStarted        = 10,
        WrapperCaughtException  = 2147483646,
        Unknown                 = 2147483647
    }
}
