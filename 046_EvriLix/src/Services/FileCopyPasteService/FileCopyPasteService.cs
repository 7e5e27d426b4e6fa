/*
 * Pastes clipboard files into a folder, and copies or moves given items, reporting failures
 * through dialogs and the logger. PasteFromClipboard first tries to mount the clipboard's source
 * container. It then asks the clipboard service for separate move and copy lists, runs the moves,
 * then the copies. Every path ends in CopyMoveClipboardFiles. That method refuses to place a
 * container inside itself, broadcasts a start message naming the affected locker ids, and hands
 * the work to the file operation service. Its finally block posts a matching complete message
 * carrying the same id list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.FileOperation;
using EvriLix.Services.GlobalMessengerService;
using EvriLix.Services.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.FileCopyPasteService {
    [AppScope(Scope.Shared, true)]
    public class FileCopyPasteService : IFileCopyPasteService {
        private readonly IFileClipboardService _fileClipboardService;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IGlobalMessengerService _globalMessengerService;
        private readonly IFileOperationService _fileOperationService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IMounterService _mounterService;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly IMelranexLogger _logger;

        public FileCopyPasteService(
            IFileClipboardService fileClipboardService,
            IMessageDialogService messageDialogService,
            IGlobalMessengerService globalMessengerService,
            IFileOperationService fileOperationService,
            IUserSettingsManager userSettingsManager,
            IMounterService mounterService,
            IFileSystemManager fileSystemManager,
            IMelranexLogger logger
        ) {
            _logger = logger;
            _fileSystemManager = fileSystemManager;
            _fileClipboardService = fileClipboardService;
            _messageDialogService = messageDialogService;
            _globalMessengerService = globalMessengerService;
            _fileOperationService = fileOperationService;
            _userSettingsManager = userSettingsManager;
            _mounterService = mounterService;
        }

        public bool CanPaste() => _fileClipboardService.HasItems();

        /// <summary>
        /// Returns without doing anything when the clipboard is empty or has no source container. A
        /// mount exception is only logged, so pasting continues with isNewlyMounted left false.
        /// </summary>
        public async Task PasteFromClipboard(Folder destination) {
            ILockerContainer? source = _fileClipboardService.ClipboardActionSource;
            if (!CanPaste() || source == null)
                return;

            bool isNewlyMounted = false;
            try {
                MountResult sourceMountResult = await _mounterService.Mount(source.Path, false);
                // Only a Loaded result counts as newly mounted; other results such as an already
                // mounted container leave the flag false before it is passed to GetAllFiles.
                isNewlyMounted = sourceMountResult.Result == LockerLoadResult.Loaded;
            }
            catch (Exception ex) {
                _logger.Error("Failed to mount locker container from source", ex, MelranexLoggerScope.File);
            }

            IList<FileStructureItem> movingFiles = _fileClipboardService.GetAllFiles(FileCopyMoveAction.Move, isNewlyMounted);
            IList<FileStructureItem> copyFiles = _fileClipboardService.GetAllFiles(FileCopyMoveAction.Copy, isNewlyMounted);

            if (movingFiles.Count > 0) {
                // Moved items leave the clipboard before the move runs, so a later paste will not
                // move them again; this happens whether or not the move succeeds. Copy items stay
                // on the clipboard.
                _fileClipboardService.Remove(movingFiles);
                await CopyMoveClipboardFiles(movingFiles, FileCopyMoveAction.Move, destination);
            }

            // The move's Result is not inspected, so the copy batch still runs after a failed
            // move.
            if (copyFiles.Count > 0) {
                await CopyMoveClipboardFiles(copyFiles, FileCopyMoveAction.Copy, destination);
            }
        }

        /// <summary>
        /// Unlike CopyItemsWithProgress, the Result from the shared method is discarded here.
        /// </summary>
        public async Task MoveItemsWithProgress(IEnumerable<FileStructureItem> items, Folder destination) {
            await CopyMoveClipboardFiles(items.ToList(), FileCopyMoveAction.Move, destination);
        }

        public async Task<Result> CopyItemsWithProgress(IEnumerable<FileStructureItem> items, Folder destination) => await CopyMoveClipboardFiles(items.ToList(), FileCopyMoveAction.Copy, destination);

        /// <summary>
        /// Returns Fail when a container would land inside itself or when any exception is caught,
        /// otherwise Ok. An unsuccessful operation that carries no ExceptionMessage also reaches
        /// Ok, without setting the file-added flag.
        /// </summary>
        protected async Task<Result> CopyMoveClipboardFiles(IList<FileStructureItem> files, FileCopyMoveAction action, Folder destination) {
            // Starts empty so the finally block can always post it; after the early nested-folder
            // return, the complete message carries an empty list.
            var lockers = new List<string>();
            try {
                // Only container items are tested, because a plain file cannot hold the
                // destination.
                if (files.Any(i => i.IsContainer && _fileSystemManager.IsDestinationInsideFolderToMove(i, destination))) {
                    _messageDialogService.ShowErrorMessage(Strings.TheDestinationIsSubfolderOfSource);
                    return Result.Fail(Strings.TheDestinationIsSubfolderOfSource);
                }

                // Source locker ids have null or empty values removed and duplicates collapsed,
                // keeping one id per distinct locker.
                lockers = files.Select(f => LockerIdService.GetFromPath(f.Path))
                    .Where(l => !string.IsNullOrEmpty(l))
                    .Distinct()
                    .ToList();
                // The destination id is appended without filtering, so sources in locker A pasted
                // into A yield [A, A].
                lockers.Add(LockerIdService.GetFromPath(destination.Path));

                _globalMessengerService.PostGlobalMessage(new FileMoveCopyStartedMessage(lockers));

                // Any action other than Copy or Move throws, and the catch below reports it like
                // any other failure.
                FileOperationResult fileOperationResult = action switch {
                    FileCopyMoveAction.Copy => await _fileOperationService.CopyFiles(files, destination),
                    FileCopyMoveAction.Move => await _fileOperationService.MoveFiles(files, destination),
                    _ => throw new ArgumentOutOfRangeException(nameof(action))
                };

                // Turns a reported failure message into an exception so it goes through the same
                // dialog and log path.
                if (!fileOperationResult.Success && fileOperationResult.ExceptionMessage != null) {
                    throw new Exception(fileOperationResult.ExceptionMessage);
                }

                if (fileOperationResult.Success && _userSettingsManager.AreSettingsLoaded()) {
                    _userSettingsManager.SetIsFileAdded(true);
                }

                return Result.Ok();
            }
            catch (Exception ex) {
                _messageDialogService.ShowErrorMessage(
                    string.Format(
                        Strings.CouldntCopyMoveFiles,
                        action == FileCopyMoveAction.Copy ? Strings.Copy : Strings.Move,
                        ex.Message
                    )
                );
                _logger.Error($"Couldn't {(action == FileCopyMoveAction.Copy ? "copy" : "move")} files: ", ex, MelranexLoggerScope.File);
                // The message is empty because the user has already seen the dialog.
                return Result.Fail("");
            }
            finally {
                // Runs on every exit, including the early return and the catch, so each started
                // message is paired with a complete one.
                _globalMessengerService.PostGlobalMessage(new FileMoveCopyCompleteMessage(lockers));
            }
        }
    }
}
