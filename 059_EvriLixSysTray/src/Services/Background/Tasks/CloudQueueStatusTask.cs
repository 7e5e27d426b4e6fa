using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using EvriLix.Core.Functional;
using EvriLix.Core.Contracts.Cloud;
using EvriLix.SysTray.Services.Background.Contracts;
using EvriLix.SysTray.Services.Communication;

namespace EvriLix.SysTray.Services.Background.Tasks
{
    /// <summary>
    /// Tells the running main app, at each interval, whether the cloud queue is syncing.
    /// </summary>
    public class CloudQueueStatusTask : IPeriodicalTask
    {
        private const double INTERVAL_MILLISECONDS = 5000;

        private readonly ICloudQueueRunner _cloudQueueRunner;
        private readonly CommunicationService _communicationService;
        private readonly Timer _timer = new Timer(INTERVAL_MILLISECONDS);

        public CloudQueueStatusTask(ICloudQueueRunner cloudQueueRunner, CommunicationService communicationService)
        {
            _cloudQueueRunner = cloudQueueRunner;
            _communicationService = communicationService;
        }

        public void Initialize()
        {
            _timer.Elapsed += (s, e) => TaskRunner.Run(Run);
            _timer.Start();
        }

        public async Task Run()
        {
            if (_communicationService.CheckAppRunning())
            {
                await _communicationService.UpdateAggregatedSyncStatus(_cloudQueueRunner.IsQueueRunning);
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
