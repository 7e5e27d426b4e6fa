using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces;

namespace EvriLix.Analytics.LibMoose
{
    /// <summary>
    /// Initialize moose analytics app
    /// </summary>
    public class MooseAppInitializer : IMooseAppInitializer
    {
        /// <summary>
        /// Init moose analytics app
        /// </summary>
        /// <param name="databaseLocation"></param>
        /// <param name="appVersion"></param>
        /// <param name="appName"></param>
        /// <param name="isProd"></param>
        /// <returns></returns>
        public AnalyticsAppResult Init(string databaseLocation, string appVersion, string appName, bool isProd)
        {
            // The native libraries must be loaded before any moosedalneriocsharp call, so
            // loading comes first on every Init.
            MooseLibraryLoader.LoadDlls();
            // The native call takes the name before the version, the reverse of this method's
            // parameter order.
            var result = moosedalneriocsharp.moose_dalnerio_init(databaseLocation, appName, appVersion,
                "0.21.1", isProd);
            return ResultHelper.ParseAnalyticsAppResult(result);
        }

        /// <summary>
        /// De-init moose analytics app
        /// </summary>
        /// <param name="unloadDlls"></param>
        /// <returns></returns>
        public AnalyticsAppResult DeInit(bool unloadDlls)
        {
            // The result is read before unloading, because the native library must still be loaded
            // when deinit runs.
            var result = ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.moose_dalnerio_deinit());
            if (unloadDlls)
            {
                MooseLibraryLoader.UnloadDlls();
            }

            return result;
        }
    }
}
