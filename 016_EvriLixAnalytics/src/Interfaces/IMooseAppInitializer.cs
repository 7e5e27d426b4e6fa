/*
 * Contract to set up analytics with a database path, version, name and prod flag, and to tear it
 * down.
 */
using EvriLix.Analytics.Enums;

namespace EvriLix.Analytics.Interfaces
{
    public interface IMooseAppInitializer
    {
        AnalyticsAppResult Init(
            string databaseLocation,
            string appVersion,
            string appName,
            bool isProd
        );

        AnalyticsAppResult DeInit(bool unloadDlls);
    }
}
