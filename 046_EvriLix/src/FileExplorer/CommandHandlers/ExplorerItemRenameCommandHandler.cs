/*
 * Drives inline renaming of file-explorer items. StartRename and CancelRename toggle the item's
 * renaming state, and SubmitRename validates and applies the new name. SubmitRename sends an
 * attempt event to analytics, then an outcome event: user failure when validation rejects the
 * name, success when the rename service succeeds, and app failure for a failed result or a caught
 * exception. In every case the finally block takes the item out of renaming mode. Validation and
 * formatting both depend on RegistryService.ExtensionsOn, which decides whether the user edits the
 * name with or without its extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Extensions;
using EvriLix.Core.Registry;
using EvriLix.Core.Wrappers;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.CommandHandlers.Abstract;
using EvriLix.FileExplorer.Extensions;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Services.FileRenameService;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileExplorer.CommandHandlers
{
    [AppScope(typeof(IExplorerItemRenameCommandHandler))]
    public class ExplorerItemRenameCommandHandler : IExplorerItemRenameCommandHandler
    {
        /// <summary>
        /// Matched against IOException.HResult in the catch filter, so that case shows a
        /// file-in-use message instead of the generic one.
        /// </summary>
        private const int FILE_IN_USE_ERROR_CODE = 32;
        
        private readonly IMessageDialogService _messageDialogService;
        private readonly ICurrentContainer _currentContainer;
        private readonly IFileEventsWrapper _fileEventsWrapper;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly IFileRenameService _fileRenameService;
        private readonly IMelranexLogger _logger;

        public ExplorerItemRenameCommandHandler(
            IMessageDialogService messageDialogService,
            ICurrentContainer currentContainer,
            IFileEventsWrapper fileEventsWrapper,
            IFileSystemManager fileSystemManager,
            IFileRenameService fileRenameService,
            IMelranexLogger logger)
        {
            _logger = logger;
            _fileRenameService = fileRenameService;
            _fileSystemManager = fileSystemManager;
            _messageDialogService = messageDialogService;
            _currentContainer = currentContainer;
            _fileEventsWrapper = fileEventsWrapper;
        }

        public void StartRename(FileExplorerItem explorerItem)
        {
            explorerItem.SetRenaming(true);
        }

        public void CancelRename(FileExplorerItem explorerItem)
        {
            explorerItem.SetRenaming(false);
        }

        public async Task SubmitRename(FileExplorerItem explorerItem, ICollection<FileExplorerItem> existingItems)
        {
            Guard.ArgumentNotNull(explorerItem, nameof(explorerItem));

            // Gathered before the try so the catch blocks can report their failures against the
            // same locker and item structure.
            Locker currentLocker = _currentContainer.GetLocker();
            AnalyticsFileStructureItem analyticsFileStructure = _fileSystemManager.GetAnalyticsFileStructure(explorerItem.Item);

            _fileEventsWrapper.SendRenameFileAttemptToAnalytics(currentLocker, analyticsFileStructure);

            try
            {
                // Validation shows its own warnings, so only the analytics event is sent here. A
                // blank or unchanged name also ends up here and counts as a user failure, with no
                // message.
                if (!ValidateNewItemName(explorerItem, existingItems))
                {
                    _fileEventsWrapper.SendRenameFileUserFailureToAnalytics(currentLocker, analyticsFileStructure);
                    return;
                }

                _logger.Info("Initiating rename for the explorer item");
                
                string newName = FormatNewName(explorerItem);

                FileStructureResult result = await _fileRenameService.Rename(explorerItem.Item, newName);
                if (result.Success)
                {
                    _fileEventsWrapper.SendRenameFileSuccessToAnalytics(currentLocker, analyticsFileStructure);
                    return;
                }
                    
                // A failed result is reported as an app failure after any type-specific handling.
                HandleRenameError(explorerItem, result);
                
                _fileEventsWrapper.SendRenameFileAppFailureToAnalytics(currentLocker, analyticsFileStructure);
            }
            catch (System.IO.IOException ex) when (ex.HResult == FILE_IN_USE_ERROR_CODE)
            {
                _logger.Error("Failed to rename. File is in Use.", ex);
                _messageDialogService.ShowErrorMessage($"{Strings.CouldNotRenameSelectedItem} {Strings.FileIsInUse}");
                _fileEventsWrapper.SendRenameFileAppFailureToAnalytics(currentLocker, analyticsFileStructure);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to rename.", e);
                _messageDialogService.ShowErrorMessage(Strings.CouldNotRenameSelectedItem);
                _fileEventsWrapper.SendRenameFileAppFailureToAnalytics(currentLocker, analyticsFileStructure);
            }
            finally
            {
                // Runs on every path inside the try, including validation failure, so the item
                // leaves edit mode even when its name was rejected.
                explorerItem.Renaming = false;
            }
        }

        private static string FormatNewName(FileExplorerItem explorerItem)
        {
            // With extensions hidden, the user edited the bare name, so the original extension is
            // added back. For example, 'report.txt' is shown as 'report'; editing it to 'summary'
            // yields 'summary.txt'. Containers get nothing appended. Nothing is appended either
            // when NameWithoutExtension equals the extension itself.
            string newName = explorerItem.NewName.Trim();
            if (!RegistryService.ExtensionsOn &&
                !explorerItem.Item.IsContainer &&
                explorerItem.NameWithoutExtension != explorerItem.Item.Extension)
            {
                newName += explorerItem.Item.Extension;
            }

            return newName;
        }

        private void HandleRenameError(FileExplorerItem explorerItem, FileStructureResult result)
        {
            // Failure types other than these two are neither logged nor shown here.
            switch (result.Type)
            {
                case FileStructureFailureType.AlreadyExists:
                    _logger.Error($"Failed to rename, file already exists: {explorerItem.Item.Path}");
                    _messageDialogService.ShowErrorMessage(result.Error);
                    break;

                case FileStructureFailureType.VolumeRemoved:
                    _logger.Error($"Rename failed, volume removed: {explorerItem.Item.Path}");
                    break;
            }
        }

        private bool ValidateNewItemName(
            FileExplorerItem explorerItem,
            ICollection<FileExplorerItem> existingItems)
        {
            // Blank or whitespace-only names are rejected silently, with no warning dialog.
            if (string.IsNullOrWhiteSpace(explorerItem.NewName))
            {
                return false;
            }

            string newName = explorerItem.NewName.Trim();
            // The trimmed input is compared with the name as it appeared in the edit box: with its
            // extension when ExtensionsOn, without it otherwise. The comparison is ordinal and
            // case-sensitive, so 'Report' renamed to 'report' passes this check, while an
            // identical name is rejected silently.
            string itemStartName = RegistryService.ExtensionsOn ? explorerItem.NameWithExtension : explorerItem.NameWithoutExtension;

            if (newName.Equals(itemStartName))
            {
                return false;
            }

            if (!newName.IsValidFileNameSymbols())
            {
                _messageDialogService.ShowWarningMessage(Strings.FileNameContainsInvalidCharacters, Strings.EvriLixTitle);
                return false;
            }

            if (!newName.IsFileNameNotReserved())
            {
                _messageDialogService.ShowWarningMessage(
                    explorerItem.Item.IsContainer
                        ? Strings.TheFolderNameYouSpecifiedCouldNotBeUsed
                        : Strings.TheFileNameYouSpecifiedCouldNotBeUsed,
                    Strings.EvriLixTitle);
                return false;
            }

            // Folders and files are held to separate length limits, chosen by IsContainer.
            if (explorerItem.Item.IsContainer && !newName.IsFolderNameLengthWithinLimits())
            {
                _messageDialogService.ShowWarningMessage(Strings.CannotRenameFolderPathTooLong, Strings.EvriLixTitle);
                return false;
            }

            if (!explorerItem.Item.IsContainer && !newName.IsFileNameLengthWithinLimits())
            {
                _messageDialogService.ShowWarningMessage(Strings.CannotRenameFilePathTooLong, Strings.EvriLixTitle);
                return false;
            }
            
            // With extensions hidden, the item's extension is added to form the path to compare.
            // For example, folder C:\Docs, input 'a' and a '.txt' file give C:\Docs\a.txt.
            string newPath = RegistryService.ExtensionsOn
                ? IO.PathCombine(explorerItem.FolderPath, newName)
                : IO.PathCombine(explorerItem.FolderPath, newName + explorerItem.Item.Extension);
            
            // Entries whose Item is null are skipped. The path comparison is ordinal and
            // case-sensitive, so a path differing only in letter case is not treated as a
            // duplicate here.
            if (existingItems.Any(f => f.Item?.Path.Equals(newPath) ?? false))
            {
                _messageDialogService.ShowErrorMessage(string.Format(Strings.FailedToRenameFileAlreadyExists, newPath));
                return false;
            }

            return true;
        }
    }
}
