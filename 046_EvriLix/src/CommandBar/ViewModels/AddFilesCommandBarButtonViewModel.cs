/*
 * Drives the Add Files button in the command bar. A click, or an onboarding upload action, opens a
 * file picker and rejects the batch if any file is already inside a locker. It then asks for copy
 * or move and imports the picks into the navigator's current folder. OnClick wraps OnClickImpl
 * with onboarding bookkeeping and publishes StopOnboardingMessage whenever OnClickImpl returns
 * false. The remaining handlers react to aggregator messages by recomputing IsEnabled,
 * IsToolTipVisible and ToolTipText from the current container, the permission manager and the
 * allowed-action service; a trash bin selection forces the button off. OrderNo is 10, against the
 * Add Folder button's 20.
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
using EvriLix.OnboardingUI.Messages;
using EvriLix.Services;
using EvriLix.Services.DragDropService;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;
using File = EvriLix.FileSystem.Shared.Structure.File;
using FileImportBatchFinishedMessage = EvriLix.Data.Client.Messages.FileImportBatchFinishedMessage;

namespace EvriLix.CommandBar.ViewModels
{
    [AppScope(Scope.Singleton, isPublic: true, appUsing: AppUsing.EvriLix)]
    public class AddFilesCommandBarButtonViewModel :
        Screen,
        ICommandBarButton,
        IHandle<MountedLockerPathMessage>,
        IHandle<EmptyStateChangedMessage>,
        IHandle<OnboardingUploadActionClickedMessage>,
        IHandle<TrashBinSelectedMessage>,
        IHandle<BrokenChecksumDetectedMessage>,
        IHandle<LockerFixFinishedMessage>,
        IHandle<CurrentLockerPermissionsClearedMessage>
    {
        private readonly IMelranexLogger _logger;
        private readonly IUserOnboardingEventsServiceWrapper _onboardingEvents;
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

        private bool _isVisible;
        private bool _isEnabled;
        private bool _isToolTipVisible;
        private string _toolTipText;

        public int OrderNo => 10;

        public bool IsVisible
        {
            get => _isVisible;
            set => Set(ref _isVisible, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        public bool IsToolTipVisible
        {
            get => _isToolTipVisible;
            set => Set(ref _isToolTipVisible, value);
        }

        public string ToolTipText
        {
            get => _toolTipText;
            set => Set(ref _toolTipText, value);
        }

        public AddFilesCommandBarButtonViewModel(
            ICurrentContainer currentContainer,
            ILockerPermissionManager lockerPermissionManager,
            ILockerAllowedActionService lockerAllowedActionService,
            IFileDialogService fileDialogService,
            IMessageDialogService messageDialogService,
            IDragDropService dragDropService,
            IFileImporterService fileImporterService,
            INavigator navigator,
            IEventAggregator eventAggregator,
            IFileEventsWrapper fileEventsWrapper,
            IMelranexLogger logger,
            IUserOnboardingEventsServiceWrapper onboardingEvents)
        {
            _currentContainer = currentContainer;
            _lockerPermissionManager = lockerPermissionManager;
            _lockerAllowedActionService = lockerAllowedActionService;
            _fileDialogService = fileDialogService;
            _messageDialogService = messageDialogService;
            _dragDropService = dragDropService;
            _fileImporterService = fileImporterService;
            _navigator = navigator;
            _eventAggregator = eventAggregator;
            _fileEventsWrapper = fileEventsWrapper;
            _logger = logger;
            _onboardingEvents = onboardingEvents;
        }

        /// <summary>
        /// Open popups are closed before the picker appears. Any false result from OnClickImpl
        /// (empty pick, locker files, no copy/move choice, or an exception) ends onboarding, so
        /// onboarding carries on only after a completed import.
        /// </summary>
        public async Task OnClick()
        {
            // Analytics
            _onboardingEvents.OnboardingPopupActionDone("Upload");
            await _eventAggregator.PublishOnUIThreadAsync(new CloseOnboardingPopupMessage());

            await _eventAggregator.PublishOnUIThreadAsync(new CloseActivePopupMessage());

            if (!await OnClickImpl())
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StopOnboardingMessage());
            }
        }

        /// <summary>
        /// Returns true only when the import and the batch-finished message have both completed;
        /// every early exit and the catch return false.
        /// </summary>
        private async Task<bool> OnClickImpl()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new SearchModeChangedMessage(false));

            _fileEventsWrapper.SendAddFileButtonClickToAnalytics(_currentContainer.IsCloudLocker);
            const bool addAllFilesSelectable = true;
            string[] selectedFiles = _fileDialogService.GetFiles(Strings.AddFilesToYourLocker, addAllFilesSelectable);

            // No files picked means nothing to import; OnClick turns the false result into a
            // StopOnboardingMessage.
            if (selectedFiles.Length == 0)
            {
                return false;
            }

            // One locker path refuses the whole batch. For example, if three files are picked and
            // one is already in a locker, none of them is imported.
            if (selectedFiles.Any(x => x.IsInLocker()))
            {
                _messageDialogService.ShowWarningMessage("The item(s) you’re trying to add are already encrypted.", Strings.EvriLixTitle);
                return false;
            }

            // Null means no copy/move choice was made, so the add is abandoned. Otherwise the
            // helper maps true to Copy and false to Move.
            bool? wantsToMove = await _dragDropService.CheckDroppingPreference();
            if (wantsToMove is null)
            {
                return false;
            }

            FileCopyMoveAction preferredEffect = FileCopyMoveActionHelper.FileCopyMoveActionFromBool(wantsToMove.Value);
            try
            {
                // Each path becomes a File item parented to the current folder, and the
                // null-forgiving operator assumes one is set. Building the items sits inside the
                // try, so its exceptions reach the same handler as import failures.
                FileStructureItem[] sources = selectedFiles
                    .SelectToArray(f => new File(f, _navigator.CurrentFolder!));

                await _fileImporterService.ImportFiles(_navigator.CurrentFolder!, sources, preferredEffect, FileActionType.AddingFileAddButton);

                // Published only after ImportFiles completes, carrying the Name of every source
                // item in selection order.
                await _eventAggregator.PublishOnUIThreadAsync(new FileImportBatchFinishedMessage { ImportedFileNames = sources.SelectToArray(s => s.Name) });
            }
            catch (Exception e)
            {
                // Any exception from building, importing or publishing is logged and handed to the
                // importer's handler together with the chosen action, which decides what the user
                // sees.
                _logger.Error("Failed to add files using command bar", e);
                _fileImporterService.HandleFileOperationException(e, preferredEffect);
                return false;
            }

            return true;
        }

        /// <summary>
        /// With no locker open, the button is disabled and has no tooltip. Otherwise the read-only
        /// tooltip follows the permission manager while enablement follows the allowed-action
        /// service, so the two are decided separately.
        /// </summary>
        public Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            if (_currentContainer.GetLocker() is null)
            {
                IsToolTipVisible = false;
                IsEnabled = false;
                return Task.CompletedTask;
            }
            IsToolTipVisible = !_lockerPermissionManager.CanEditAddDeleteFiles();
            ToolTipText = Strings.ReadonlyTooltip;
            IsEnabled = _lockerAllowedActionService.CanEditAddDeleteFiles();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Enables the button whenever the current container has a value, without consulting
        /// permissions; the permission-based handlers can disable it again.
        /// </summary>
        public Task HandleAsync(EmptyStateChangedMessage message, CancellationToken cancellationToken)
        {
            IsEnabled = _currentContainer.HasValue;

            return Task.CompletedTask;
        }

        /// <summary>
        /// An onboarding upload action runs the same flow as a button click, including stopping
        /// onboarding when nothing is imported.
        /// </summary>
        public Task HandleAsync(OnboardingUploadActionClickedMessage message, CancellationToken cancellationToken)
        {
            return OnClick();
        }

        /// <summary>
        /// Stays disabled with the trash-bin tooltip until another handler recomputes IsEnabled and
        /// the tooltip.
        /// </summary>
        public Task HandleAsync(TrashBinSelectedMessage message, CancellationToken cancellationToken)
        {
            IsToolTipVisible = true;
            ToolTipText = Strings.TrashBinDisabledButtonsToolTip;
            IsEnabled = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only enablement is recomputed here; the tooltip keeps whatever state it had.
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
        /// Same recomputation as the mounted-locker handler, but without first checking whether a
        /// locker exists.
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
