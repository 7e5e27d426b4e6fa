/*
 * Drives the Add Folder button in the command bar. A click leaves search mode, closes popups,
 * sends analytics and opens a folder picker. It then imports the picked folders into the
 * navigator's current folder using the copy or move action the user chooses. A selection is
 * refused if any path fails IsOrIsInsideOrContainsLocker, and again if any built Folder item
 * reports IsLocker. Unlike the Add Files button, there is no onboarding step, OnClick reports no
 * result, and no batch-finished message is published. The message handlers set IsEnabled,
 * IsToolTipVisible and ToolTipText to the same values as that button's handlers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Melranex.Communication.Ipc.AutoFac;
using EvriLix.Core.Analytics;
using EvriLix.Core.Extensions;
using EvriLix.Core.Wrappers;
using EvriLix.CommandBar.Helpers;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services;
using EvriLix.Services.DragDropService;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.CommandBar.ViewModels
{
    [AppScope(Scope.Singleton, isPublic: true, appUsing: AppUsing.EvriLix)]
    public class AddFolderCommandBarButtonViewModel :
        Screen,
        ICommandBarButton,
        IHandle<MountedLockerPathMessage>,
        IHandle<EmptyStateChangedMessage>,
        IHandle<TrashBinSelectedMessage>,
        IHandle<BrokenChecksumDetectedMessage>,
        IHandle<LockerFixFinishedMessage>,
        IHandle<CurrentLockerPermissionsClearedMessage>
    {
        private readonly IMelranexLogger _logger;
        private readonly ICurrentContainer _currentContainer;
        private readonly ILockerPermissionManager _lockerPermissionManager;
        private readonly ILockerAllowedActionService _lockerAllowedActionService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFileEventsWrapper _fileEventsWrapper;
        private readonly IFileDialogService _fileDialogService;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IDragDropService _dragDropService;
        private readonly IFileImporterService _fileImporterService;
        private readonly INavigator _navigator;

        public int OrderNo => 20;

        private bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set => Set(ref _isVisible, value);
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        private bool _isToolTipVisible;
        public bool IsToolTipVisible
        {
            get => _isToolTipVisible;
            set => Set(ref _isToolTipVisible, value);
        }

        private string _toolTipText;
        public string ToolTipText
        {
            get => _toolTipText;
            set => Set(ref _toolTipText, value);
        }

        public AddFolderCommandBarButtonViewModel(
            ICurrentContainer currentContainer,
            ILockerPermissionManager lockerPermissionManager,
            ILockerAllowedActionService lockerAllowedActionService,
            IEventAggregator eventAggregator,
            IFileEventsWrapper fileEventsWrapper,
            IFileDialogService fileDialogService,
            IMessageDialogService messageDialogService,
            IDragDropService dragDropService,
            IFileImporterService fileImporterService,
            INavigator navigator,
            IMelranexLogger logger)
        {
            _currentContainer = currentContainer;
            _lockerPermissionManager = lockerPermissionManager;
            _lockerAllowedActionService = lockerAllowedActionService;
            _eventAggregator = eventAggregator;
            _fileEventsWrapper = fileEventsWrapper;
            _fileDialogService = fileDialogService;
            _messageDialogService = messageDialogService;
            _dragDropService = dragDropService;
            _fileImporterService = fileImporterService;
            _navigator = navigator;
            _logger = logger;
        }

        /// <summary>
        /// Returns without importing on an empty pick, a locker-related path, an unset copy/move
        /// choice, or a Folder item marked IsLocker. Exceptions are logged and handed to the
        /// importer's handler instead of propagating.
        /// </summary>
        public async Task OnClick()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new SearchModeChangedMessage(false));
            await _eventAggregator.PublishOnUIThreadAsync(new CloseActivePopupMessage());

            _fileEventsWrapper.SendImportFoldersButtonClickToAnalytics(_currentContainer.IsCloudLocker);
            string[] selectedFolders = _fileDialogService.GetFolders(Strings.AddFoldersToYourLocker);

            if (selectedFolders.Length == 0)
            {
                return;
            }

            // One failing path refuses the whole selection with a warning. For example, if two
            // folders are picked and one fails, neither is imported.
            if (selectedFolders.Any(x => x.IsOrIsInsideOrContainsLocker()))
            {
                _messageDialogService.ShowWarningMessage(Strings.ItemYouTryingToAddAreAlreadyEncrypted, Strings.EvriLixTitle);
                return;
            }

            // Null means no choice was made and nothing happens. Otherwise the helper maps true to
            // Copy and false to Move.
            bool? wantsToMove = await _dragDropService.CheckDroppingPreference();
            if (wantsToMove is null)
            {
                return;
            }

            FileCopyMoveAction preferredEffect = FileCopyMoveActionHelper.FileCopyMoveActionFromBool(wantsToMove.Value);
            try
            {
                // Builds Folder items parented to the current folder, inside the try so that
                // construction errors reach the same handler as import errors.
                FileStructureItem[] folders = selectedFolders
                    .SelectToArray(f => new Folder(f, _navigator.CurrentFolder!));

                // A second locker check, this time on the built items. Returning from inside the
                // try skips both the import and the catch.
                if (AnyLockersInsideSelection(folders))
                {
                    return;
                }

                await _fileImporterService.ImportFiles(_navigator.CurrentFolder!, folders, preferredEffect, FileActionType.AddingFileAddButton);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to add folders using command bar", e);
                _fileImporterService.HandleFileOperationException(e, preferredEffect);
            }
        }

        /// <summary>
        /// Shows an error and returns true if any item is a Folder whose IsLocker is true. The
        /// property pattern yields false for null items and for items that are not Folders.
        /// </summary>
        private bool AnyLockersInsideSelection(FileStructureItem[] folders)
        {
            if (folders.Any(x => x is Folder { IsLocker: true }))
            {
                _messageDialogService.ShowErrorMessage("Cannot add lockers inside a locker");
                return true;
            }

            return false;
        }

        /// <summary>
        /// With no locker open, the button is disabled with no tooltip. Otherwise the tooltip text
        /// is set before its visibility, which follows the permission manager, while enablement
        /// follows the allowed-action service.
        /// </summary>
        public Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            if (_currentContainer.GetLocker() is null)
            {
                IsToolTipVisible = false;
                IsEnabled = false;
                return Task.CompletedTask;
            }

            ToolTipText = Strings.ReadonlyTooltip;
            IsToolTipVisible = !_lockerPermissionManager.CanEditAddDeleteFiles();
            IsEnabled = _lockerAllowedActionService.CanEditAddDeleteFiles();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Enables the button whenever the current container has a value, without consulting
        /// permissions.
        /// </summary>
        public Task HandleAsync(EmptyStateChangedMessage message, CancellationToken cancellationToken)
        {
            IsEnabled = _currentContainer.HasValue;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Disabled with the trash-bin tooltip until another handler recomputes these values.
        /// </summary>
        public Task HandleAsync(TrashBinSelectedMessage message, CancellationToken cancellationToken)
        {
            IsEnabled = false;
            ToolTipText = Strings.TrashBinDisabledButtonsToolTip;
            IsToolTipVisible = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Recomputes only enablement; the tooltip is left as it was.
        /// </summary>
        public Task HandleAsync(BrokenChecksumDetectedMessage message, CancellationToken cancellationToken)
        {
            IsEnabled = _lockerAllowedActionService.CanEditAddDeleteFiles();

            return Task.CompletedTask;
        }

        public Task HandleAsync(LockerFixFinishedMessage message, CancellationToken cancellationToken)
        {
            IsEnabled = _lockerAllowedActionService.CanEditAddDeleteFiles();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same values as the mounted-locker handler, but with no check for a missing locker.
        /// </summary>
        public Task HandleAsync(CurrentLockerPermissionsClearedMessage message, CancellationToken cancellationToken)
        {
            IsEnabled = _lockerAllowedActionService.CanEditAddDeleteFiles();
            IsToolTipVisible = !_lockerPermissionManager.CanEditAddDeleteFiles();
            ToolTipText = Strings.ReadonlyTooltip;

            return Task.CompletedTask;
        }
    }
}
