/*
 * Tells the tray whether the main app is present, in three ways. It can ask the app over gRPC
 * whether it is locked, check for the app's named mutex, or look for a running process whose image
 * path equals ApplicationSettings.MainAppPath. A failure in the gRPC call, or in reading a
 * process's module, counts as false.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.MainApp {
    [AppScope(lifetimeScope: true, appUsing: AppUsing.SysTray)]
    public class MainAppInfoService : IMainAppInfoService {
        private readonly IMainAppStatusGrpcService _mainAppStatusGrpcService;

        public MainAppInfoService(IMainAppStatusGrpcService mainAppStatusGrpcService) {
            _mainAppStatusGrpcService = mainAppStatusGrpcService;
        }

        public async Task<bool> IsAppLocked() {
            try {
                return await _mainAppStatusGrpcService.IsAppLocked();
            }
            catch {
                // Service isn't available only when main app is closed
                return false;
            }
        }

        public bool IsAppMutexLocked() {
            return Mutex.TryOpenExisting("{981996C5-E50D-4A9B-817B-E368932B3C4A}", out _);
        }

        public bool IsAppRunning() {
            var path = ApplicationSettings.MainAppPath;
            // Processes are first narrowed by file name without extension, so another program with
            // the same name can match here; the full path check below tells them apart.
            var runningMainAppProcesses = Process.GetProcessesByName(IO.GetFileNameWithoutExtension(path));

            if (runningMainAppProcesses.Length < 1) {
                return false;
            }

            foreach (var process in runningMainAppProcesses) {
                if (IsProcessImagePathEqualTo(process, path)) {
                    return true;
                }
            }

            return false;
        }

        private bool IsProcessImagePathEqualTo(Process process, string path) {
            try {
                // The path comparison is ordinal and case-sensitive. Reading MainModule can throw
                // for processes this one may not inspect, and those count as a mismatch.
                return path.Equals(process.MainModule?.FileName);
            } catch {
                return false;
            }
        }
    }
}
