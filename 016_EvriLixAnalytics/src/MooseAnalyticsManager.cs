/*
 * Starts and stops the Moose worker and app layers against one SQLite database in the app data
 * folder. LoadMoose starts the worker first, then initialises the app with the app version, a
 * fixed app name and the production flag, and logs both returned statuses. UnloadMoose tears down
 * in the opposite order. Failures in either path are caught and logged, never rethrown, so callers
 * cannot tell whether Moose is running. Incoming Moose messages are only logged.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces;
using EvriLix.Core.Analytics.Moose;
using EvriLix.Core.Configuration.Interface;
using EvriLix.Core.Functional;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using System;
using System.IO;



namespace EvriLix.Analytics
{
    [AppScope(Scope.InstanceSingleton)]
    public class MooseAnalyticsManager : IMooseAnalyticsManager
    {
        private readonly IMelranexLogger _logger;
        private readonly IAppRuntimeConfigurationService _appRuntimeConfigurationService;
        private readonly IMooseWorkerInitializer _mooseWorkerInitializer;
        private readonly IMooseAppInitializer _mooseAppInitializer;

        public MooseAnalyticsManager(IMooseWorkerInitializer mooseWorkerInitializer, IMooseAppInitializer mooseAppInitializer, IMelranexLogger logger, IAppRuntimeConfigurationService appRuntimeConfigurationService)
        {
            _mooseWorkerInitializer = mooseWorkerInitializer;
            _mooseAppInitializer = mooseAppInitializer;
            _logger = logger;
            _appRuntimeConfigurationService = appRuntimeConfigurationService;
        }

        public void LoadMoose()
        {
            try
            {
                // Worker and app share this one database file, so both must receive the same path.
                var dbPath = Path.Combine(PathConstants.AppDataPath, "analyticsDb.sqlite");
                WorkerResult loadWorkerResult = _mooseWorkerInitializer.StartWorker(dbPath, 500, 500);
                AnalyticsAppResult loadAppResult = _mooseAppInitializer.Init(dbPath, ApplicationSettings.GetAppVersionForMonitoring(), "EvriLix", _appRuntimeConfigurationService.IsProduction);

                // The returned statuses are only logged; a failing worker status does not stop the
                // app init or raise an error.
                _logger.Info($"MooseWorker load status: {loadWorkerResult.ToString()}");
                _logger.Info($"MooseApp load status: {loadAppResult.ToString()}");
            }
            catch (Exception ex)
            {
                // An exception from the worker start also skips the app init, since both sit in
                // the same try.
                _logger.Error("Failed to start moose library.", ex);
            }
        }

        public void TriggerMooseAction(AnalyticsMessage message)
        {
            TriggerMooseAction(message.MessageType, message.Message);
        }

        /// <summary>
        /// A message handed on from another process (MooseAnalyticsTrayGrpcService). This version sends its Moose
        /// events through the Moose event services (Services/MooseAnalytics) where they are raised; the payload types
        /// that the message types stand for are in no file, so a message is logged and goes no further.
        /// </summary>
        public void TriggerMooseAction(AnalyticsMessageType analyticsMessageType, object payload)
        {
            // Only logs; a null payload leaves the type name empty in the message.
            _logger.Info($"Moose message {analyticsMessageType} ({payload?.GetType().Name}) is not sent: no Moose event of this version takes it.");
        }

        public void UnloadMoose()
        {
            try
            {
                // App is shut down before the worker, reverse of LoadMoose; if DeInit throws,
                // StopWorker is skipped and the error is only logged.
                _mooseAppInitializer.DeInit(true);
                _mooseWorkerInitializer.StopWorker(true);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to unload moose libraries.", ex);
            }
        }
    }
}
