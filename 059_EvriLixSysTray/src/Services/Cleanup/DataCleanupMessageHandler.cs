using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts.Cloud;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Data.Tray.Contracts.Cleanup;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.Data.Tray.Events;

namespace EvriLix.SysTray.Services.Cleanup
{
    /// <summary>
    /// Handles each SyncQueueCompleted event, deciding from the main app's state whether to wipe
    /// the key chain, unmount lockers, or do nothing.
    /// </summary>
    public class DataCleanupMessageHandler : INotificationHandler<SyncQueueCompleted>
    {
        private readonly IKeyChainManager _keyChainManager;
        private readonly IMainAppInfoService _mainAppInfoService;
        private readonly ICloudQueueRunner _cloudQueueRunner;
        private readonly IMounterHelper _mounterHelper;
        private readonly IDataCleanupService _dataCleanupService;

        public DataCleanupMessageHandler(
            IKeyChainManager keyChainManager,
            IMainAppInfoService mainAppInfoService,
            ICloudQueueRunner cloudQueueRunner,
            IMounterHelper mounterHelper,
            IDataCleanupService dataCleanupService)
        {
            _mainAppInfoService = mainAppInfoService;
            _cloudQueueRunner = cloudQueueRunner;
            _mounterHelper = mounterHelper;
            _dataCleanupService = dataCleanupService;
            _mainAppInfoService = mainAppInfoService;
            _cloudQueueRunner = cloudQueueRunner;
            _mounterHelper = mounterHelper;
            _keyChainManager = keyChainManager;
        }

        public async Task Handle(SyncQueueCompleted notification, CancellationToken cancellationToken)
        {
            // Both conditions return before any unmount, so lockers stay mounted while a sync is
            // in progress.
            if (_cloudQueueRunner.IsQueueRunning || !_keyChainManager.IsKeyChainSet())
            {
                // Queue runner is running - next sync queue event will be received so messages will be handled later.
                // Keychain set is false which means that the app is uninstalled.
                return;
            }

            if (!_mainAppInfoService.IsAppRunning())
            {
                // If the app is closed then we
                // should unmount all lockers,
                // clear key chain and exit.
                await _dataCleanupService.ClearKeyChain();
                _mounterHelper.ForceUnmountAll();
                return;
            }

            if (await _mainAppInfoService.IsAppLocked())
            {
                // If the app is locked then we should
                // only unmount all lockers and do not
                // clear the key chain since the app
                // is not restarted automatically.
                _mounterHelper.ForceUnmountAll();
            }
        }
    }
}
