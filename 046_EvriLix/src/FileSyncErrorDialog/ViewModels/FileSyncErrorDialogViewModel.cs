/*
 * Shows a locker's files that failed to sync and lets the user pick how to go on. The constructor
 * loads the locker's error files into FileSyncErrorList, one row per entry that has a path, and
 * puts the row count in the subheader. Every action closes the dialog and queues work on the tray
 * cloud gRPC service: either a read-only locker revert that sends the stored error files, or a
 * fresh locker sync. ExportAndSync first opens the locker and decrypts the listed files, and
 * returns with the dialog still open if either step reports failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Core.Analytics;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.Sync;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileSystem.Shared.Icons;
using EvriLix.FileSystem.Shared.Icons.Enums;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Services;
using EvriLix.SystemBase;
using EvriLix.Application;
using File = EvriLix.FileSystem.Shared.Structure.File;

namespace EvriLix.FileSyncErrorDialog.ViewModels
{
    /// <summary>
    /// Lists the files of talleto that failed to sync, and offers to export them and sync, sync
    /// without saving, retry or cancel.
    /// </summary>
    public class FileSyncErrorDialogViewModel : ModalDialogScreen
    {
        private readonly IFileImporterService _fileImporterService;

        private readonly ILockerAllowedActionService _lockerAllowedActionService;

        private readonly ILockerInitializer _lockerInitializer;

        /// <summary>
        /// Set once by the constructor. A null locker only leaves the list empty, but the action
        /// methods read its LockerId, so they need a real locker.
        /// </summary>
        private readonly Locker _lockerToSync;

        private readonly ISyncEventsService _syncEventsService;

        private readonly ITrayCloudGrpcService _trayCloudGrpcService;

        /// <summary>
        /// Sent to both revert calls. It holds every error entry, including those with a blank path
        /// that get no row. It starts empty, so a revert before any files are set sends none.
        /// </summary>
        private SimplifiedNLCloudFile[] _errorFiles =
            Array.Empty<SimplifiedNLCloudFile>();

        /// <summary>
        /// Shows a count of 0 until SetErrorFiles replaces it with the real row count.
        /// </summary>
        private string _subheaderText =
            string.Format(Strings.ProblemsSyncingFiles, 0);

        public BindableCollection<SyncErrorItemViewModel> FileSyncErrorList { get; private set; } =
            new BindableCollection<SyncErrorItemViewModel>();

        public FileSyncErrorDialogViewModel(
            IDialogService dialogService,
            IFileImporterService fileImporterService,
            ILockerAllowedActionService lockerAllowedActionService,
            ILockerInitializer lockerInitializer,
            ISyncEventsService syncEventsService,
            ITrayCloudGrpcService trayCloudGrpcService,
            Locker locker
        ) : base(dialogService)
        {
            _fileImporterService = fileImporterService;
            _lockerAllowedActionService = lockerAllowedActionService;
            _lockerInitializer = lockerInitializer;
            _syncEventsService = syncEventsService;
            _trayCloudGrpcService = trayCloudGrpcService;

            _lockerToSync = locker;

            // A null locker or null SyncErrorFiles gives null here, which SetErrorFiles ignores,
            // so the list stays empty and the subheader keeps its 0 count.
            SetErrorFiles(_lockerToSync?.SyncErrorFiles?.ToArray());
        }

        public string SubheaderText
        {
            get => _subheaderText;
            set => Set(ref _subheaderText, value);
        }

        /// <summary>
        /// Worked out again on every read from the allowed-action service; nothing raises a change
        /// notice for it.
        /// </summary>
        public bool IsReadonly => !_lockerAllowedActionService.CanEditAddDeleteFiles(_lockerToSync);

        public override DialogType DialogType => DialogType.FileSyncError;

        public async Task SyncFailCancel()
        {
            // The cancel event is reported before the dialog closes.
            _syncEventsService.SyncFailCancel();
            await Close(System.Windows.Forms.DialogResult.None);
        }

        public async Task ButtonDone() => await Close(System.Windows.Forms.DialogResult.None);

        private void SetErrorFiles(SimplifiedNLCloudFile[] errorFiles)
        {
            if (errorFiles == null)
            {
                return;
            }

            // The whole array is kept before the blank-path filter below, so the revert calls get
            // more entries than the list shows when some paths are blank.
            _errorFiles = errorFiles.Copy();

            // Clearing first means a later call replaces the rows instead of adding to them.
            FileSyncErrorList.Clear();

            foreach (var error in errorFiles)
            {
                // Entries with a null, empty or whitespace path get no row and are not counted;
                // for example, three errors with one blank path give two rows and a subheader
                // count of 2.
                if (string.IsNullOrWhiteSpace(error.Path))
                {
                    continue;
                }

                var name = SystemBase.IO.GetFileName(error.Path);

                // A missing Error gives an empty message instead of null, and the icon is looked
                // up from the path at small size.
                FileSyncErrorList.Add(new SyncErrorItemViewModel(
                    error.Path,
                    name,
                    error.Error?.Message ?? string.Empty,
                    IconManager.GetFileTypeIcon(error.Path, IconSize.Small, false)));
            }

            // Counts rows, not the error array, so skipped blank paths are left out of the number.
            SubheaderText = string.Format(Strings.ProblemsSyncingFiles, FileSyncErrorList.Count);
        }

        public async Task ExportAndSync()
        {
            _syncEventsService.SyncFailExportAndSync();
            // The locker must open before decrypting; on false the method returns and the dialog
            // stays open for another choice.
            var recentChangeResult = await _lockerInitializer.OpenLockerWithResult(_lockerToSync);

            if (!recentChangeResult)
            {
                return;
            }

            // Builds File items only from the listed row paths, so blank-path entries are never
            // decrypted.
            var result = await _fileImporterService.Decrypt(
                FileSyncErrorList.Select(f => new File(f.Path, null)).ToList<FileStructureItem>(),
                false,
                AnalyticsCustomDim.LockerReadOnlyDialogResolve);

            if (!(recentChangeResult && result))
            {
                return;
            }

            // The dialog closes before the revert is queued, and only after both the open and the
            // decrypt succeeded.
            await Close(System.Windows.Forms.DialogResult.None);
            await _trayCloudGrpcService.QueueReadOnlyLockerRevert(_lockerToSync.LockerId, _errorFiles);
        }

        public async Task ForceSync()
        {
            _syncEventsService.SyncFailSyncWithoutSaving();
            await Close(System.Windows.Forms.DialogResult.None);
            // Unlike ExportAndSync, this neither opens the locker nor decrypts files before the
            // revert.
            await _trayCloudGrpcService.QueueReadOnlyLockerRevert(_lockerToSync.LockerId, _errorFiles);
        }

        public async Task TrySyncAgain()
        {
            // The sync is queued before the dialog closes, the reverse of the other actions, and
            // no sync event is reported.
            await _trayCloudGrpcService.QueueLockerSync(_lockerToSync.LockerId);
            await Close(System.Windows.Forms.DialogResult.None);
        }
    }

    /// <summary>
    /// Read-only data for one row of the error list, filled in by SetErrorFiles.
    /// </summary>
    public class SyncErrorItemViewModel
    {
        public SyncErrorItemViewModel(
            string path,
            string name,
            string error,
            ImageSource icon
        )
        {
            this.Path = path;
            this.Name = name;
            this.Error = error;
            this.Icon = icon;
        }

        public string Path { get; }

        public string Name { get; }

        public string Error { get; }

        public ImageSource Icon { get; }
    }
}
