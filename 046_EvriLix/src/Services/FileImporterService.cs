/*
 * Moves files between the disk and the open container through the file operation service, and
 * turns each outcome into a status value, a toast, a dialog or a log entry. ImportFiles first
 * checks that the destination fits the open container's volume. It then maps the operation to the
 * service's move flag and reports failures as toasts. On success it records in the user settings
 * that a file was added. Decrypt asks for an output folder, refuses lockers as targets and exports
 * the selection with the same flag mapping. HandleFileOperationException picks a toast text by
 * exception type, and GetSelectionSize sums item sizes.
 */
using Caliburn.Micro;
using EvriLix.Core.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Helpers;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Enums;
using EvriLix.Services.FileOperation;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Abstract;
using EvriLix.SystemBase.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Services
{
    [AppScope(Scope.Singleton, true, AppUsing.MelranexApp)]
    public class FileImporterService : IFileImporterService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Data.Client.Contracts.Windows.IMessageDialogService _messageDialogService;
        private readonly Logging.Interfaces.IMelranexLogger _logger;
        private readonly Data.Client.Contracts.IFileDialogService _fileDialogService;
        private readonly Data.Client.Contracts.ICurrentContainer _currentContainer;
        private readonly IFileOperationService _fileOperationService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly SystemBase.Abstract.IFileSystem _fileSystem;

        /// <summary>
        /// Stores the injected services without null checks, so a missing dependency only fails
        /// when a member that uses it runs.
        /// </summary>
        public FileImporterService(
            IEventAggregator eventAggregator,
            Data.Client.Contracts.Windows.IMessageDialogService messageDialogService,
            Data.Client.Contracts.IFileDialogService fileDialogService,
            Data.Client.Contracts.ICurrentContainer currentContainer,
            IFileOperationService fileOperationService,
            IUserSettingsManager userSettingsManager,
            SystemBase.Abstract.IFileSystem fileSystem,
            Logging.Interfaces.IMelranexLogger logger)
        {
            _eventAggregator = eventAggregator;
            _messageDialogService = messageDialogService;
            _fileDialogService = fileDialogService;
            _currentContainer = currentContainer;
            _fileOperationService = fileOperationService;
            _userSettingsManager = userSettingsManager;
            _fileSystem = fileSystem;
            _logger = logger;
        }

        /// <summary>
        /// Copies (Copy) or moves (Move) sources into a folder of the open container. Returns
        /// Cancelled only when the destination's volume check fails, and Failed for an unknown
        /// operation or any unsuccessful result.
        /// </summary>
        public async Task<FileActionStatus> ImportFiles(Folder destination, IEnumerable<FileStructureItem> sources, FileCopyMoveAction operation, FileActionType actionType)
        {
            // The volume check runs only while a container is open; with none open, the import
            // goes ahead unchecked against the destination's volume.
            if (_currentContainer.HasValue && !_fileSystem.IsFilePathValidForItsVolume(destination.Path, _currentContainer.Value.DecryptedPath))
            {
                await _eventAggregator.PublishOnUIThreadAsync(new OperationVolumeDoesNotExistMessage());
                return FileActionStatus.Cancelled;
            }

            FileOperationResult result;
            // Both branches call the same service method, passing true for Move and false for Copy
            // as the third argument.
            switch (operation)
            {
                case FileCopyMoveAction.Copy:
                    result = await _fileOperationService.ImportFiles(sources, destination, false, actionType);
                    break;
                case FileCopyMoveAction.Move:
                    result = await _fileOperationService.ImportFiles(sources, destination, true, actionType);
                    break;
                default:
                    return FileActionStatus.Failed;
            }

            // The service calls above sit outside this try, so exceptions they throw reach the
            // caller rather than these catch blocks.
            try
            {
                // A failure that carries a message gets a toast and a log entry; a failure without
                // one skips both and falls to the final return as Failed.
                if (!result.Success && result.ExceptionMessage != null)
                {
                    await _eventAggregator.PublishOnUIThreadAsync(GetToastNotificationErrorMessage(result.ExceptionMessage));
                    _logger.Error("Failed to import files");
                    return FileActionStatus.Failed;
                }

                // The added-file flag is only written once settings are loaded; otherwise a
                // successful import still returns Success without recording it.
                if (result.Success && _userSettingsManager.AreSettingsLoaded())
                {
                    _userSettingsManager.SetIsFileAdded(true);
                }

                return result.Success ? FileActionStatus.Success : FileActionStatus.Failed;
            }
            catch (ObjectDisposedException)
            {
                // A disposed object ends the import as Failed with no toast or log entry.
                return FileActionStatus.Failed;
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to import files: ", ex);
                // Any other exception is logged and then shown as a toast chosen by its type, with
                // the operation supplying the action wording.
                HandleFileOperationException(ex, operation);
                return FileActionStatus.Failed;
            }

        }

        public async Task<bool> Decrypt(List<FileStructureItem> selectedItems, bool original, AnalyticsCustomDim customDimension)
        {
            // An empty selection returns false before any folder dialog is shown.
            if (selectedItems.Count == 0)
            {
                return false;
            }

            Core.Functional.Option<string> selectedFolderPath = _fileDialogService.GetFolder(Strings.SelectOutPutDir, string.Empty, true);

            // Without a chosen folder, nothing is exported and the method returns false.
            if (!selectedFolderPath.HasValue)
            {
                return false;
            }

            // Both a locker folder itself and any folder inside one are rejected with a warning.
            if (selectedFolderPath.Value.IsLocker() || selectedFolderPath.Value.IsInLocker())
            {
                _messageDialogService.ShowWarningMessage("You can't export to a Locker", Strings.EvriLixTitle);
                return false;
            }

            // Passing original as true exports with the move flag set; false exports copies.
            FileCopyMoveAction operation = original ? FileCopyMoveAction.Move : FileCopyMoveAction.Copy;
            Folder destination = new Folder(selectedFolderPath.Value);

            try
            {

                FileOperationResult result;

                switch (operation)
                {
                    case FileCopyMoveAction.Copy:
                        result = await _fileOperationService.ExportFiles(selectedItems, destination, false, customDimension);
                        break;
                    case FileCopyMoveAction.Move:
                        result = await _fileOperationService.ExportFiles(selectedItems, destination, true, customDimension);
                        break;
                    default:
                        return false;
                }

                // A failed result with a message is rethrown so that the catch below shows it in
                // the dialog and logs it. A failed result without a message falls through and
                // returns false.
                if (!result.Success && result.ExceptionMessage != null)
                {
                    throw new Exception(result.ExceptionMessage);
                }

                return result.Success;

            }
            catch (Exception ex)
            {
                // The dialog shows the exception's message, which for a failed result is the
                // result's own ExceptionMessage, rethrown above.
                _messageDialogService.ShowErrorMessage(string.Format(Strings.FailedToExportDecryptedFiles, ex.Message));
                _logger.Error("Failed to export decrypted files", ex);
            }

            return false;
        }

        /// <summary>
        /// Adds GetItemSize of each item; an empty array gives 0, and items of 100 and 250 give
        /// 350.
        /// </summary>
        public long GetSelectionSize(FileStructureItem[] items)
        {
            long size = 0;
            foreach (FileStructureItem item in items)
            {
                size += item.GetItemSize();
            }

            return size;
        }

        /// <summary>
        /// UnauthorizedAccessException gets a message naming the action, and IOException or any
        /// subclass gets a space or generic message. Every other exception type gets the generic
        /// message.
        /// </summary>
        public void HandleFileOperationException(Exception ex, FileCopyMoveAction action)
        {
            if (ex is UnauthorizedAccessException)
            {
                _eventAggregator.PublishOnUIThreadAsync(
                    GetToastNotificationErrorMessage(string.Format(Strings.UnauthorisedAccessError, action.ToDescription(true))));
            }
            else if (ex is System.IO.IOException)
            {
                // For a not-enough-space error, the message names the first three characters of
                // the app data path, such as C:\ for a path under C:\Users.
                string errorMessage = ExceptionHelper.IsNotEnoughSpaceException(ex) ?
                    string.Format(Strings.NotEnoughSpaceError, PathConstants.AppDataPath.Substring(0, 3)) : Strings.FileOperationGenericError;
                _eventAggregator.PublishOnUIThreadAsync(
                    GetToastNotificationErrorMessage(errorMessage));
            }
            else
            {
                _eventAggregator.PublishOnUIThreadAsync(
                    GetToastNotificationErrorMessage(Strings.FileOperationGenericError));
            }
        }

        /// <summary>
        /// Builds a toast that carries a Failure result; both ImportFiles and
        /// HandleFileOperationException publish their errors through it.
        /// </summary>
        private Data.Client.Messages.BasicToastNotificationMessage GetToastNotificationErrorMessage(string message)
        {
            return new Data.Client.Messages.BasicToastNotificationMessage(message, ToastNotificationResult.Failure);
        }

    }
}
