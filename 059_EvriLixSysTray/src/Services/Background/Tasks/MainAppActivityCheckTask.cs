using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.Contracts.Cleanup;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.SysTray.Services.Background.Contracts;

namespace EvriLix.SysTray.Services.Background.Tasks
{
    /// <summary>
    /// Watches the main app's process: once it has closed without cleaning up (the app itself asks
    /// for CleanUpIfSynced when it closes), the tray does the same cleanup.
    /// </summary>
    public class MainAppActivityCheckTask : IPeriodicalTask
    {
        private const double INTERVAL_MILLISECONDS = 30000;

        private readonly IMainAppInfoService _mainAppInfoService;
        private readonly IDataCleanupService _dataCleanupService;
        private readonly Timer _timer = new Timer(INTERVAL_MILLISECONDS);
        private bool _wasAppRunning;

        public MainAppActivityCheckTask(IMainAppInfoService mainAppInfoService, IDataCleanupService dataCleanupService)
        {
            _mainAppInfoService = mainAppInfoService;
            _dataCleanupService = dataCleanupService;
        }

        public void Initialize()
        {
            _timer.Elapsed += (s, e) => TaskRunner.Run(Run);
            _timer.Start();
        }

        public async Task Run()
        {
            var isAppRunning = _mainAppInfoService.IsAppRunning();
            var hasAppClosed = _wasAppRunning && !isAppRunning;
            _wasAppRunning = isAppRunning;

            if (hasAppClosed)
            {
                await _dataCleanupService.CleanUpIfSynced();
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
