/*
 * Decides whether to show the force-update screen and, if so, asks a gRPC client to show it. A
 * one-slot semaphore lets only one activation run at a time, and overlapping calls return at once
 * instead of waiting. The checks run in order: debug mode, then the feature toggle, then whether
 * the main app is running. Errors are logged locally, and the slot is released on every path after
 * it was acquired.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Configuration;
using EvriLix.Core.Configuration.Interface;
using EvriLix.Core.Contracts;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.Data.Update.Interfaces;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SysTray.Utils;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.Update.ForceUpdate
{
    [AppScope(Scope.Singleton, true, AppUsing.Service)]
    public class ForceUpdateActivationService : IForceUpdateActivationService
    {
        private readonly IFeatureToggleService _featureToggleService;
        private readonly IForceUpdateClientGrpcService _forceUpdateClientGrpcService;
        private readonly IMelranexLogger _logger;
        private readonly IAppRuntimeConfigurationService _appRuntimeConfigurationService;
        private readonly IMainAppInfoService _mainAppInfoService;
        /// <summary>
        /// Initial and maximum count of 1, so at most one activation is in progress for this
        /// instance.
        /// </summary>
        private readonly SemaphoreSlim _forceUpdateSemaphore;

        public ForceUpdateActivationService(IFeatureToggleService featureToggleService,
            IForceUpdateClientGrpcService forceUpdateClientGrpcService,
            IMelranexLogger logger,
            IAppRuntimeConfigurationService appRuntimeConfigurationService,
            IMainAppInfoService mainAppInfoService)
        {
            _featureToggleService = featureToggleService;
            _forceUpdateClientGrpcService = forceUpdateClientGrpcService;
            _logger = logger;
            _appRuntimeConfigurationService = appRuntimeConfigurationService;
            _mainAppInfoService = mainAppInfoService;
            _forceUpdateSemaphore = new SemaphoreSlim(1, 1);
        }

        public async Task ActivateForceUpdateIfNeeded()
        {

            // A zero timeout makes WaitAsync return false at once when another call holds the
            // slot, so this call is dropped rather than queued.
            if (!await _forceUpdateSemaphore.WaitAsync(TimeSpan.Zero))
            {
                // Returning before the try means finally does not release a slot this call never
                // acquired.
                return;
            }

            try
            {
                // Check update requirements
                if (_appRuntimeConfigurationService.IsDebug
                    || !await _featureToggleService.IsForceUpdateEnabled()
                    || !_mainAppInfoService.IsAppRunning()) return;

                // Reached only when not in debug mode, the toggle is on and the main app runs;
                // short-circuiting skips the toggle query in debug mode.
                await _forceUpdateClientGrpcService.ActivateForceUpdateScreen();
            }
            catch (Exception ex)
            {
                // Failures from the toggle check or the gRPC call are logged and not rethrown, so
                // the caller's task still completes normally.
                _logger.Error("Activating force-update failed", ex, MelranexLoggerScope.Local);
            }
            finally
            {
                _forceUpdateSemaphore.Release();
            }
        }
    }
}
