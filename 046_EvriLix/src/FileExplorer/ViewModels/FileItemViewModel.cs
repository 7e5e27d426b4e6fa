/*
 * Handles the user's actions on items shown in a locker's file explorer: renaming, entering or
 * opening an item, and creating a new folder. Renaming is a three-step flow. Rename puts an item
 * into edit mode with a pre-filled name, SubmitRename validates it through IsNewNameValid and
 * applies it, and CancelRename restores the old name. Submit and cancel both end by clearing the
 * Renaming flag. Enter chooses between navigating into a folder, starting an external process for
 * a local file, or requesting the download of an offloaded cloud file. Failures are reported to
 * the user through the message dialog service and written to the logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Application.Abstract;
using EvriLix.Application.Interfaces;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Analytics.Moose;
using EvriLix.Core.Analytics.Moose.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Core.Exception;
using EvriLix.Core.Extensions;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Core.Registry;
using EvriLix.Core.Settings;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services;
using EvriLix.Services.Index;
using EvriLix.Services.Messages;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using static EvriLix.SystemBase.IO;
using StringExtensions = EvriLix.Core.Extensions.StringExtensions;

namespace EvriLix.FileExplorer.ViewModels {
    /// <summary>
    /// One shared instance serves every item, so the class keeps no per-item state; each method
    /// receives the ExplorerItemViewModel it works on.
    /// </summary>
    [AppScope(Scope.SingleInstance)]
    public class FileItemViewModel {
        private readonly IMessageDialogService _messageDialogService;
        private readonly INavigator _navigator;
        private readonly IApplicationWindowManager _applicationWindowManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IProcessStartService _processStartService;
        private readonly ICurrentContainer _currentContainer;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IConnectivityClient _connectivityClient;
        private readonly ICloudApp _cloudApp;
        private readonly FilesIndex _filesIndex;
        /// <summary>
        /// The logger comes from a static initializer rather than from the constructor like the
        /// other services.
        /// </summary>
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IAnalyticsService _analyticsService;

        public FileItemViewModel(
            IMessageDialogService messageDialogService,
            INavigator navigator,
            IApplicationWindowManager applicationWindowManager,
            IEventAggregator eventAggregator,
            IProcessStartService processStartService,
            ICurrentContainer currentContainer,
            ILockerDialogService lockerDialogService,
            IConnectivityClient connectivityClient,
            FilesIndex filesIndex,
            ICloudApp cloudApp,
            IUserSettingsManager userSettingsManager,
            IAnalyticsService analyticsService) {
            _messageDialogService = messageDialogService;
            _navigator = navigator;
            _applicationWindowManager = applicationWindowManager;
            _eventAggregator = eventAggregator;
            _processStartService = processStartService;
            _currentContainer = currentContainer;
            _lockerDialogService = lockerDialogService;
            _connectivityClient = connectivityClient;
            _filesIndex = filesIndex;
            _cloudApp = cloudApp;
            _userSettingsManager = userSettingsManager;
            _analyticsService = analyticsService;
        }

        public void Rename(ExplorerItemViewModel oldItem) {
            // Folders, or any item when extensions are shown, start with the full name. Otherwise
            // the edit box holds only the bare name, and SubmitRename appends the extension again.
            oldItem.NewName = RegistryService.ExtensionsOn || oldItem.Item.IsContainer
                ? oldItem.NameWithExtension
                : oldItem.NameWithoutExtension;
            oldItem.Renaming = true;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. A blank or unchanged name
        /// returns false silently, while each later failure shows its own warning or error first.
        /// </summary>
        public bool IsNewNameValid(ExplorerItemViewModel explorerItem) {
            if (string.IsNullOrWhiteSpace(explorerItem.NewName)) {
                return false;
            }

            var name = explorerItem.NewName.Trim();

            // The comparison ignores case, so a new name that differs from Name only in letter
            // case counts as unchanged and is rejected without a message.
            if (name.EqualsIgnoringCase(explorerItem.Name)) {
                return false;
            }

            // newPath is built here but only used by the duplicate lookup at the end.
            var newPath = PathCombine(explorerItem.FolderPath, name);

            if (!explorerItem.NewName.IsValidFileNameSymbols()) {
                _messageDialogService.ShowWarningMessage(Strings.FileNameContainsInvalidCharacters, Strings.EvriLixTitle);
                return false;
            }

            if (!name.IsFileNameNotReserved()) {
                _messageDialogService.ShowWarningMessage(explorerItem.Item.IsContainer ? Strings.TheFolderNameYouSpecifiedCouldNotBeUsed : Strings.TheFileNameYouSpecifiedCouldNotBeUsed, Strings.EvriLixTitle);
                return false;
            }

            // Folders and files have separate length limits, and the warning text differs to
            // match.
            if (explorerItem.Item.IsContainer && !name.IsFolderNameLengthWithinLimits()) {
                _messageDialogService.ShowWarningMessage(Strings.CannotRenameFolderPathTooLong, Strings.EvriLixTitle);
                return false;
            }

            if (!explorerItem.Item.IsContainer && !name.IsFileNameLengthWithinLimits()) {
                _messageDialogService.ShowWarningMessage(Strings.CannotRenameFilePathTooLong, Strings.EvriLixTitle);
                return false;
            }

            // Looks for the target path among the index keys, ignoring case, by scanning every
            // entry.
            if (_filesIndex.Files.Any(f => f.Key.EqualsIgnoringCase(newPath))) {
                _messageDialogService.ShowErrorMessage(string.Format(Strings.FailedToRenameFileAlreadyExists, newPath));
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or see its exceptions. Everything is
        /// caught here, and the finally block clears Renaming on every exit, including the early
        /// return after failed validation.
        /// </summary>
        public async void SubmitRename(ExplorerItemViewModel explorerItem) {
            try {
                if (!IsNewNameValid(explorerItem)) {
                    return;
                }

                var newName = explorerItem.NewName.Trim();

                // With extensions hidden, the user typed only the bare name, so the file's
                // Extension is appended. For example, typing "summary" yields "summary" followed
                // by Extension. The append is skipped when NameWithoutExtension equals Extension.
                if (!RegistryService.ExtensionsOn && !explorerItem.Item.IsContainer && explorerItem.NameWithoutExtension != explorerItem.Item.Extension) {
                    newName += explorerItem.Item.Extension;
                }

                // An offloaded file is not renamed through Item.Rename. Instead the index records
                // its old and new path for the current locker, and the method returns early.
                if (explorerItem.SyncStatus == FileStatus.DownloadedOffloaded) {
                    await _filesIndex.UpdateOffloaded(_currentContainer.GetLocker(),
                        new List<SimplifiedNLCloudFile> {
                            new SimplifiedNLCloudFile {
                                Id = explorerItem.CloudId,
                                Path = PathCombine(explorerItem.FolderPath, explorerItem.NameWithExtension),
                                NewPath = PathCombine(explorerItem.FolderPath, newName)
                            }
                        }
                    );
                    return;
                }
                
                // Rename reports failure through its result rather than throwing. AlreadyExist is
                // logged and its Error text shown. FailedToRename is only logged. Any other
                // failure type passes without a message.
                var result = await explorerItem.Item.Rename(newName);
                if (!result.Success) {
                    if (result.Type == FileStructureFailureType.AlreadyExist) {
                        _logger.Error("Failed to rename, file already exists: " + explorerItem.Item.Path, null, MelranexLoggerScope.App);
                        _messageDialogService.ShowErrorMessage(result.Error);
                    } else if (result.Type == FileStructureFailureType.FailedToRename) {
                        _logger.Error("Rename failed, volume removed: " + explorerItem.Item.Path, null, MelranexLoggerScope.App);
                    }
                }
            }
            catch (IOException ioException) when ((ioException.HResult & 0xFFFF) == 32) {
                // The filter matches IOExceptions whose HResult has 32 in its low 16 bits, the
                // Windows sharing-violation code. These get the extra "file is in use" text, and
                // other exceptions fall through to the general handler.
                _logger.Error("Failed to rename. File is in Use.", ioException, MelranexLoggerScope.App);
                _messageDialogService.ShowErrorMessage(Strings.CouldNotRenameSelectedItem + " " + Strings.FileIsInUse);
            }
            catch (Exception e) {
                _logger.Error("Failed to rename.", e, MelranexLoggerScope.App);
                _messageDialogService.ShowErrorMessage(Strings.CouldNotRenameSelectedItem);
            }
            finally {
                explorerItem.Renaming = false;
            }
        }

        public void CancelRename(ExplorerItemViewModel explorerItem) {
            // Resetting NewName to Name discards the edit so a later Rename starts clean.
            explorerItem.NewName = explorerItem.Name;
            explorerItem.Renaming = false;
        }

        /// <summary>
        /// Returns a status rather than throwing for the expected cases. Order matters: a null
        /// item, an unreachable volume and offloaded items are handled before the item's existence
        /// on disk is checked.
        /// </summary>
        public async Task<FileActionStatus> Enter(ExplorerItemViewModel explorerItem, bool isOpenWith = false) {
            if (explorerItem?.Item == null) {
                return FileActionStatus.ItemDoesNotExist;
            }

            // The volume check only runs when a container is open. On failure it publishes the
            // message on the UI thread and returns VolumeDoesNotExist.
            if (_currentContainer.HasValue && !explorerItem.Item.AccessedPathIsValidForItsVolume(_currentContainer.Value.DecryptedPath)) {
                _eventAggregator.PublishOnUIThread(new OperationVolumeDoesNotExistMessage(Strings.Sorry, Strings.IssuesAccessingMountPoint));
                return FileActionStatus.VolumeDoesNotExist;
            }

            // The analytics category depends on whether the current locker is a cloud or local
            // one, and the same category is reused for folder and file events below.
            var analyticsCategory = _currentContainer.IsCloudLocker
                ? AnalyticsCategory.FileManagerCloudLocker
                : AnalyticsCategory.FileManagerLocalLocker;

            if (explorerItem.SyncStatus == FileStatus.DownloadedOffloaded) {
                if (explorerItem.Item.IsContainer) {
                    NavigateTo((Folder) explorerItem.Item);
                    _analyticsService.FireEvent(analyticsCategory, AnalyticsAction.NavigationClick, AnalyticsLabel.RigtClickClickedOnFolderFromLocker);
                } else {
                    // Without a connection a warning is shown, but the method still returns
                    // Success.
                    var internetAvailable = await _connectivityClient.IsInternetConnectionAvailable(false);

                    if (!internetAvailable) {
                        _messageDialogService.ShowWarningMessage(Strings.CannotDownloadOffloadedFile, string.Empty);
                        return FileActionStatus.Success;
                    }

                    // The open-after-download message goes out before the download is requested.
                    // It carries the item path with its root replaced by the index's LockerPath,
                    // plus the isOpenWith flag.
                    _eventAggregator.PublishOnBackgroundThread(new OpenFileAfterDownloadMessage(explorerItem.Item.Path.ReplaceRootPath(explorerItem.FilesIndex.LockerPath), isOpenWith));
                    var locker = _currentContainer.GetLocker();

                    var simplifiedNlCloudFile = new List<SimplifiedNLCloudFile> {
                        new SimplifiedNLCloudFile {
                            Id = explorerItem.CloudId,
                            Path = explorerItem.Item.Path,
                            Name = PathCombine(explorerItem.ParentPath, explorerItem.NameWithExtension)
                        }
                    };

                    // A user setting decides whether the download starts at once through
                    // MakeLocal, with a download analytics event, or first asks the user through a
                    // dialog.
                    if (_userSettingsManager.GetDownloadOffloadedInstantly()) {
                        _cloudApp.MakeLocal(locker, simplifiedNlCloudFile);
                        _analyticsService.FireEvent(AnalyticsCategory.FileManagerCloudLocker, AnalyticsAction.FileDownloadStart, AnalyticsLabel.None, AnalyticsCustomDim.DownloadType);
                    } else {
                        _lockerDialogService.ShowDownloadFilesDialog(locker, simplifiedNlCloudFile);
                    }
                }

                return FileActionStatus.Success;
            }

            if (!explorerItem.Item.Exists()) {
                return FileActionStatus.ItemDoesNotExist;
            }

            // An item that is being renamed or deleted is reported as in use and not opened.
            if (explorerItem.Renaming || explorerItem.IsDeleteInProgress) {
                return FileActionStatus.ItemIsInUse;
            }

            if (explorerItem.Item.IsContainer) {
                NavigateTo((Folder) explorerItem.Item);
                _analyticsService.FireEvent(analyticsCategory, AnalyticsAction.NavigationClick, AnalyticsLabel.RigtClickClickedOnFolderFromLocker);
            } else {
                // Local files are opened by an external process. Analytics then records the file
                // extension and sends a file-opened event to the cloud app.
                Open(explorerItem.Item.Path);
                _analyticsService.FireEventWithFileExtension(analyticsCategory, AnalyticsAction.NavigationClick, explorerItem.Item.Extension);
                _cloudApp.SendAnalytics(new AnalyticsMessage(AnalyticsMessageType.File, new FileEventPayload(MooseFileEventType.Opened)));
            }

            return FileActionStatus.Success;
        }

        /// <summary>
        /// Starts the process with the open container's decrypted path as the second argument. Any
        /// exception becomes an error dialog and a log entry instead of reaching Enter.
        /// </summary>
        private void Open(string path) {
            try {
                _processStartService.StartProcess(path, _currentContainer.Value.DecryptedPath);
            }
            catch (Exception e) {
                _messageDialogService.ShowErrorMessage("Could not open selected item: " + e.Message);
                _logger.Error("Failed to open file", e, MelranexLoggerScope.App);
            }
        }

        /// <summary>
        /// Enter does not await this async void call. Locker folders are opened through a
        /// LockerInitializationAction run by the window manager, while ordinary folders are
        /// navigated to and search mode is switched off. Only LockerCoreException is caught here.
        /// </summary>
        private async void NavigateTo(Folder folder) {
            try {
                if (folder.IsLocker) {
                    var action = new LockerInitializationAction(LockerAction.Open, folder.Path);
                    await _applicationWindowManager.ExecuteCommand(action);
                }
                else {
                    _navigator.Navigate(folder);
                    _eventAggregator.PublishOnUIThread(new SearchModeChangedMessage(false));
                }
            }
            catch (LockerCoreException lockerCoreException) {
                _logger.Error("Failed to navigate to file explorer folder", lockerCoreException, MelranexLoggerScope.App);
                _messageDialogService.ShowErrorMessage("Could not navigate to folder: " + lockerCoreException.Message);
            }
        }

        /// <summary>
        /// Makes a uniquely named folder in the navigator's current folder and asks the view to
        /// start renaming it. Any exception is shown in a dialog and logged.
        /// </summary>
        public void CreateNewFolder() {
            try {
                // This uses the same volume check as Enter, but applied to the current folder
                // instead of a selected item.
                if (_currentContainer.HasValue && !_navigator.CurrentFolder.AccessedPathIsValidForItsVolume(_currentContainer.Value.DecryptedPath)) {
                    _eventAggregator.PublishOnUIThread(new OperationVolumeDoesNotExistMessage(Strings.Sorry, Strings.IssuesAccessingMountPoint));
                    return;
                }

                var newFolderPath = PathCombine(_navigator.CurrentFolder.Path, "New folder");

                // If "New folder" is already among the index keys, ResolveFolderUniquePath returns
                // a different path that the index does not contain yet.
                newFolderPath = FileSystemManager.ResolveFolderUniquePath(newFolderPath, _filesIndex.Files.Keys, false);

                // The rename request is published before the directory exists and carries the
                // final unique path. If CreateDirectory then throws, this message has already been
                // sent.
                _eventAggregator.PublishOnUIThread(new FireRenameAfterRefreshMessage(newFolderPath));

                CreateDirectory(newFolderPath);
                _analyticsService.FireEvent(_currentContainer.IsCloudLocker
                        ? AnalyticsCategory.FileManagerCloudLocker
                        : AnalyticsCategory.FileManagerLocalLocker,
                    AnalyticsAction.NewFolder);
            }
            catch (Exception e) {
                _messageDialogService.ShowErrorMessage("Could not create folder: " + e.Message);
                _logger.Error("Could not create folder", e, MelranexLoggerScope.App);
            }
        }
    }
}
