/*
 * Menu entry that switches a locker to cloud-only storage. A click first requires a reachable
 * internet connection and shows a warning and stops when offline. Only after that check does it
 * save the setting to offload new files, announce the change on the UI thread, ask the tray cloud
 * service to offload the locker and notify the cloud locker events service. The checked state
 * follows only the locker's offloaded status.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.FileSystem.Cloud;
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

namespace EvriLix.CloudUI.ViewModels.MenuItems
{
    public class CloudOnlyMenuItemViewModel : LockerListMenuItemViewModel, ISyncSettingsMenuItemViewModel
    {
        private readonly IConnectivityClient _connectivityClient;
        private readonly IMessageDialogService _messageDialogService;
        private readonly ITrayCloudGrpcService _trayCloudGrpcService;
        private readonly ICloudLockerEventsService _cloudLockerEventsService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IMelranexLogger _logger;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// OrderNo 20 sorts this child after the cloud-and-local item (10) under sync settings.
        /// </summary>
        public override int OrderNo => 20;
        public override string Header => Strings.SaveCloudOnly;

        public CloudOnlyMenuItemViewModel(IMainAppLockerManager lockerManager,
            ITrayCloudGrpcService trayCloudGrpcService,
            ICloudLockerEventsService cloudLockerEventsService,
            IMessageDialogService messageDialogService,
            IConnectivityClient connectivityClient,
            IUserSettingsManager userSettingsManager,
            IEventAggregator eventAggregator,
            IMelranexLogger logger) : base(lockerManager)
        {
            _eventAggregator = eventAggregator;
            _userSettingsManager = userSettingsManager;
            _trayCloudGrpcService = trayCloudGrpcService;
            _cloudLockerEventsService = cloudLockerEventsService;
            _messageDialogService = messageDialogService;
            _connectivityClient = connectivityClient;
            IsVisible = true;
            Icon = SharedResources.Properties.Resources.OffloadedFile_2x.ToImageSource();
            _logger = logger;
        }

        public override async Task OnClickCommand()
        {
            // Unlike the cloud-and-local item, this click checks connectivity before writing
            // settings, so an offline click leaves the saved setting unchanged.
            if (!await _connectivityClient.IsInternetConnectionAvailable(true))
            {
                _messageDialogService.ShowWarningMessage(Strings.CannotVerifyLockerSyncStatus, string.Empty);
                return;
            }
            
            _userSettingsManager.SetLockerSettings(Owner.Value.LockerId, new LockerSettings {
                OffloadNewFiles = true
            }, saveSettings: true);
            _logger.Info($"Initiating offload for the whole locker `{Owner.Value.LockerId}`");
            await _eventAggregator.PublishOnUIThreadAsync(new LockerSyncChangeStartedMessage
            {
                LockerId = Owner.Value.LockerId
            });
            // An empty file array is passed, and the preceding log line describes this call as
            // offloading the whole locker.
            await _trayCloudGrpcService.Offload(Owner.Value.LockerId, new SimplifiedNLCloudFile[0]);
            await _cloudLockerEventsService.ChangeSyncSettingsToCloudOnly();
        }

        protected override void OnLockerUpdate()
        {
            // Not checkable when the folder is locked and disabled during syncing. Unlike the
            // cloud-and-local item, IsChecked ignores the saved OffloadNewFiles flag.
            IsCheckable = Owner.Value.SyncStatus != EvriLix.Data.Enums.LockerStatus.FolderLocked;
            IsEnabled = !Owner.Value.SyncStatus.IsSyncing();
            IsChecked = Owner.Value.SyncStatus.IsOffloaded();
        }
    }
}
