/*
 * Tells whether the main application is running and, if so, asks it over the status gRPC service
 * whether it is locked. A process counts as the main app only when its name matches the configured
 * path's file name and its main module path equals that path exactly, so an unrelated process with
 * the same name is ignored.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Settings;
using EvriLix.Data.Tray.Contracts.Communication;
using static EvriLix.SystemBase.IO;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.Communication
{
    [AppScope(Scope.Request, true, AppUsing.Isolated)]
    public class MainAppInfoService : IMainAppInfoService
    {
        private readonly IMainAppStatusGrpcService _mainAppStatusGrpcService;

        public MainAppInfoService(IMainAppStatusGrpcService mainAppStatusGrpcService)
        {
            _mainAppStatusGrpcService = mainAppStatusGrpcService;
        }

        public async Task<bool> IsAppLockedOrClosed()
        {
            // When no matching process exists, the result is false and the gRPC service is not
            // called; any exception from that call also yields false.
            if (!IsAppRunning())
            {
                return false;
            }

            try
            {
                return await _mainAppStatusGrpcService.IsAppLocked();
            }
            catch
            {
                return false;
            }
        }

        public bool IsAppRunning()
        {
            var appPath = ApplicationSettings.MainAppPath;
            var processesWithSameName = Process.GetProcessesByName(appPath.GetFileName());

            if (processesWithSameName.Length < 1)
            {
                return false;
            }

            foreach (var process in processesWithSameName)
            {
                if (IsProcessImagePathEqualTo(process, appPath))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsProcessImagePathEqualTo(Process process, string path)
        {
            try
            {
                // Reading another process's main module can throw, for example when access is
                // denied; such a process is treated as not matching.
                return path.Equals(process.MainModule?.FileName);
            }
            catch
            {
                return false;
            }
        }
    }
}
