/*
 * Backs a modal dialog offering to download the given cloud files, showing the first file's name
 * and a choice to download instantly next time. The constructor stores its services and copies the
 * first file's Name into FileNameDisplay. DownloadFiles closes the dialog with Yes and then asks
 * the cloud file events service to convert sync settings. Every call to Close, including the one
 * made when an ApplicationIsClosingMessage arrives, first passes SetDownloadSettings to the task
 * manager. That step saves the choice as a user setting, reports double-click download as enabled
 * when the choice is on, and resets the choice to false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Application;
using System.Windows.Forms;
using EvriLix.Core.Topics.AccountSettings;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Core.Settings;
using EvriLix.Core.Topics;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.Cloud.ViewModels
{
    public class DownloadFilesViewModel : ModalDialogScreen, IHandle<ApplicationIsClosingMessage>
    {
        private readonly ITrayCloudGrpcService _trayCloudGrpcService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ITaskManager _taskManager;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly ICloudFileEventsService _cloudFileEventsService;
        private readonly IAccountSettingsEventsService _accountSettingsEventsService;
        /// <summary>
        /// Files the dialog was opened for. This may be null or empty, in which case
        /// FileNameDisplay is left unset.
        /// </summary>
        private readonly SimplifiedNLCloudFile[] _files;
        private readonly Guid _lockerId;

        private string _fileNameDisplay;

        public string FileNameDisplay
        {
            get => _fileNameDisplay;
            set => Set(ref _fileNameDisplay, value);
        }

        private bool _downloadInstantlyNextTime;

        public bool DownloadInstantlyNextTime
        {
            get => _downloadInstantlyNextTime;
            set => Set(ref _downloadInstantlyNextTime, value);
        }

        public DownloadFilesViewModel(
            IDialogService dialogService,
            IUserSettingsManager userSettingsManager,
            ICloudFileEventsService cloudFileEventsService,
            IAccountSettingsEventsService accountSettingsEventsService,
            ITrayCloudGrpcService trayCloudGrpcService,
            IEventAggregator eventAggregator,
            ITaskManager taskManager,
            Guid lockerId,
            SimplifiedNLCloudFile[] filesToDownload)
            : base(dialogService)
        {
            _userSettingsManager = userSettingsManager;
            _cloudFileEventsService = cloudFileEventsService;
            _accountSettingsEventsService = accountSettingsEventsService;
            _trayCloudGrpcService = trayCloudGrpcService;
            _eventAggregator = eventAggregator;
            _taskManager = taskManager;
            _lockerId = lockerId;
            _files = filesToDownload;
            InitializeProperties();
        }

        public override DialogType DialogType => DialogType.DownloadFiles;

        /// <summary>
        /// Closes with DialogResult.Yes, which through the Close override also stores the checkbox
        /// choice. The sync settings conversion starts only after that close has completed.
        /// </summary>
        public async Task DownloadFiles()
        {
            // Have to hide the modal first because of the analytics event
            await Close(DialogResult.Yes);
            _cloudFileEventsService.ConvertSyncSettingsToCloudAndLocally();
        }

        /// <summary>
        /// Every close, whatever the result and including the one from HandleAsync, passes
        /// SetDownloadSettings to the task manager before awaiting the base close. The next-time
        /// choice is therefore written even when the dialog is dismissed without downloading.
        /// </summary>
        public override async Task Close(DialogResult dialogResult = DialogResult.None)
        {
            _taskManager.RunInBackground(SetDownloadSettings);
            await base.Close(dialogResult);
        }

        private void SetDownloadSettings()
        {
            _userSettingsManager.SetDownloadOffloadedInstantly(DownloadInstantlyNextTime);

            if (DownloadInstantlyNextTime)
            {
                _accountSettingsEventsService.DownloadOnDoubleClickEnabled();
            }
            // Clears the flag after it has been written. Set raises the change notification, so
            // the bound control shows it as off.
            DownloadInstantlyNextTime = false;
        }

        /// <summary>
        /// Stops this instance receiving aggregator messages such as ApplicationIsClosingMessage
        /// once it is deactivated, before the base deactivation runs.
        /// </summary>
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            _eventAggregator.Unsubscribe(this);
            return base.OnDeactivateAsync(close, cancellationToken);
        }
        
        private void InitializeProperties()
        {
            if (_files != null && _files.Length != 0)
            {
                FileNameDisplay = _files[0].Name;
            }
        }

        public Task HandleAsync(ApplicationIsClosingMessage message, CancellationToken cancellationToken)
        {
            // DialogResult.None, so a close for application shutdown still saves the setting
            // through Close but never reaches the conversion in DownloadFiles.
            return Close(DialogResult.None);
        }
    }

}
