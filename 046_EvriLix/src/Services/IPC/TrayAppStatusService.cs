/*
 * Controls the system tray app from the main app. It first asks the tray process over its gRPC
 * service to restart or exit. It falls back to acting on the process directly when the tray app is
 * not detected or the request throws.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Core.Helpers;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

// ReSharper disable once CheckNamespace
namespace EvriLix.Services.IPC
{
    [AppScope(Scope.MainAppOnly, RegisterAsInterface = true)]
    public class TrayAppStatusService : ITrayAppStatusService
    {
        private readonly ITrayAppStatusGrpcService _trayAppStatusGrpcService;
        private readonly IMelranexLogger _logger;

        public TrayAppStatusService(
            ITrayAppStatusGrpcService trayAppStatusGrpcService,
            IMelranexLogger logger)
        {
            _trayAppStatusGrpcService = trayAppStatusGrpcService;
            _logger = logger;
        }

        /// <summary>
        /// Probes whether another app answers on the tray app's routing IPC endpoint; this check
        /// gates both gRPC requests below.
        /// </summary>
        public bool CheckSysTrayRunning()
        {
            return CommunicationHelper.IsOtherAppActive("evrilix-systray/routing-ipc");
        }

        public async Task RequestRestart()
        {
            // An exception from the probe or the gRPC call is logged and then falls through to the
            // kill-and-start path below, so a failed request still ends in a restart.
            try
            {
                if (CheckSysTrayRunning())
                {
                    await _trayAppStatusGrpcService.RequestRestart();
                    return;
                }
            }
            catch (Exception e)
            {
                _logger?.Error("Error while trying to request tray app restart.", e);
            }

            // Reached when the tray app was not detected or the request failed. Processes named
            // EvriLix.SysTray are killed and a new one is started from the configured path.
            ProcessStartHelper.KillProcessByName("EvriLix.SysTray");
            ProcessStartHelper.StartProcess(ApplicationSettings.SysTrayAppPath);
        }

        public async Task ExitApp()
        {
            try
            {
                if (CheckSysTrayRunning())
                {
                    await _trayAppStatusGrpcService.ExitApp();
                    return;
                }
            }
            catch (Exception e)
            {
                _logger?.Error("Error while trying to request tray app exit.", e);
            }

            // The exit fallback only kills the process; nothing is started again.
            ProcessStartHelper.KillProcessByName("EvriLix.SysTray");
        }
    }
}
