/*
 * Menu entry that switches a locker to keeping files both in the cloud and on disk. A click saves
 * a locker setting that stops offloading new files. If the internet is reachable, it then
 * announces the change on the UI thread, asks the tray cloud service to onload the locker and
 * notifies the cloud locker events service. OnLockerUpdate derives the checkable, enabled and
 * checked state from the owning locker's sync status and saved settings.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Interfaces;
using EvriLix.SharedResources.Properties;
using EvriLix.SystemBase.Extensions;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using EvriLix.Core.Topics.FileSystem.Cloud;

namespace EvriLix.CloudUI.ViewModels.MenuItems
{
    public class CloudAndLocallyMenuItemViewModel : LockerListMenuItemViewModel, ISyncSettingsMenuItemViewModel
    {
        private readonly IConnectivityClient _connectivityClient;
        private readonly IMessageDialogService _messageDialogService;
        private readonly ITrayCloudGrpcService _trayCloudGrpcService;
        private readonly ICloudLockerEventsService _cloudLockerEventsService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IMelranexLogger _logger;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// OrderNo 10 puts this child ahead of the cloud-only item (20) when the sync settings
        /// parent sorts its children.
        /// </summary>
        public override int OrderNo => 10;
        public override string Header => Strings.SaveLocalAndCloud;

        public CloudAndLocallyMenuItemViewModel(IMainAppLockerManager lockerManager,
            IConnectivityClient connectivityClient,
            IMessageDialogService messageDialogService,
            ITrayCloudGrpcService trayCloudGrpcService,
            ICloudLockerEventsService cloudLockerEventsService,
            IUserSettingsManager userSettingsManager,
            IEventAggregator eventAggregator,
            IMelranexLogger logger) : base(lockerManager)
        {
            _eventAggregator = eventAggregator;
            _userSettingsManager = userSettingsManager;
            _connectivityClient = connectivityClient;
            _messageDialogService = messageDialogService;
            _trayCloudGrpcService = trayCloudGrpcService;
            _cloudLockerEventsService = cloudLockerEventsService;
            IsVisible = true;
            Icon = SharedResources.Properties.Resources.synced_2x.ToImageSource();
            _logger = logger;
        }

        public override async Task OnClickCommand()
        {
            // The setting is saved before the connectivity check, so it persists even when the
            // click then stops at the offline warning.
            _userSettingsManager.SetLockerSettings(Owner.Value.LockerId, new LockerSettings
            {
                OffloadNewFiles = false
            }, saveSettings: true);

            if (!await _connectivityClient.IsInternetConnectionAvailable(true))
            {
                _messageDialogService.ShowWarningMessage(Strings.CannotDownloadLocker, string.Empty);
                return;
            }
            _logger.Info($"Initiating onload for the whole locker `{Owner.Value.LockerId}`");
            // Published before the onload request, so listeners learn that a sync change for this
            // locker began before the request is sent.
            await _eventAggregator.PublishOnUIThreadAsync(new LockerSyncChangeStartedMessage
            {
                LockerId = Owner.Value.LockerId
            });
            // An empty file array is passed; the log line above describes this call as covering
            // the whole locker.
            await _trayCloudGrpcService.Onload(Owner.Value.LockerId, new SimplifiedNLCloudFile[0]);
            await _cloudLockerEventsService.ChangeSyncSettingsToCloudAndLocally();
        }

        protected override void OnLockerUpdate()
        {
            // A folder-locked locker cannot be checked, and the item is disabled while a sync
            // runs. It is checked only when the locker is locally synced and its saved settings do
            // not offload new files; for example, a synced locker last set to cloud only stays
            // unchecked.
            IsCheckable = Owner.Value.SyncStatus != EvriLix.Data.Enums.LockerStatus.FolderLocked;
            IsEnabled = !Owner.Value.SyncStatus.IsSyncing();
            IsChecked = Owner.Value.SyncStatus.IsLocalSynced() && !_userSettingsManager.GetLockerSettings(Owner.Value.LockerId).OffloadNewFiles;
        }
    }
}
