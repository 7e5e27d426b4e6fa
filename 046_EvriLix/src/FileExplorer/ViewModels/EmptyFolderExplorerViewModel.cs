/*
 * Explorer container for an empty folder below the locker root. ShouldBeActivated applies only
 * when the folder has no files, search is off and the trash bin is not selected. From here the
 * user can create a folder, paste, or drop files. Paste and drop availability depend on the
 * clipboard, search mode and edit permission, so the overridden setters re-announce them whenever
 * those inputs change. The locker used for new folders is captured from the mounted-path message
 * and stays null until one arrives.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Settings;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.Clipboard.Abstract;
using EvriLix.FileExplorer.CommandHandlers.Abstract;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.Shared.Contracts;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.DragDropService;
using EvriLix.UIControls.Interfaces;
using System.Windows;

namespace EvriLix.FileExplorer.ViewModels
{
    public class EmptyFolderExplorerViewModel : BaseFileExplorerViewModel,
        IFileExplorerContainer,
        IHandle<ClipboardContentChangedMessage>
    {
        private readonly IFileCopyPasteService _fileCopyPasteService;
        private readonly IWindowsClipboard _clipboard;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserSettingsManager _userSettingsManager;
        private Locker _locker;
        private readonly IFileClipboardService _fileClipboardService;
        private readonly IExplorerItemCreationCommandHandler _explorerItemCreateNewCommandHandler;

        public EmptyFolderExplorerViewModel(
            INavigator navigator,
            IEventAggregator eventAggregator,
            IFileCopyPasteService fileCopyPasteService,
            IWindowsClipboard clipboard,
            IDragDropService dragDropService,
            ILockerPermissionManager lockerPermissionManager,
            IUserSettingsManager userSettingsManager,
            IFileClipboardService fileClipboardService,
            ILockerShareEventsService lockerShareEventsService,
            IMelranexLogger logger,
            IBugsnagErrorLogger bugsnagErrorLogger,
            IExplorerItemCreationCommandHandler explorerItemCreateNewCommandHandler)
            : base(
                  navigator,
                  eventAggregator,
                  dragDropService,
                  lockerPermissionManager,
                  lockerShareEventsService,
                  logger,
                  bugsnagErrorLogger)
        {
            _fileCopyPasteService = fileCopyPasteService;
            _clipboard = clipboard;
            _eventAggregator = eventAggregator;
            _userSettingsManager = userSettingsManager;
            _fileClipboardService = fileClipboardService;
            _explorerItemCreateNewCommandHandler = explorerItemCreateNewCommandHandler;
        }

        /// <summary>
        /// IsPasteEnabled and IsDropAllowed both read this flag, so both are announced after the
        /// base setter runs.
        /// </summary>
        public override bool CanEditAddDeleteFiles
        {
            get => base.CanEditAddDeleteFiles;
            set
            {
                base.CanEditAddDeleteFiles = value;
                NotifyOfPropertyChange(nameof(IsPasteEnabled));
                NotifyOfPropertyChange(nameof(IsDropAllowed));
            }
        }

        /// <summary>
        /// IsPasteEnabled and IsDropAllowed depend on search mode too. The base setter still
        /// refocuses the explorer when search ends.
        /// </summary>
        public override bool IsSearchMode
        {
            get => base.IsSearchMode;
            set
            {
                base.IsSearchMode = value;
                NotifyOfPropertyChange(nameof(IsPasteEnabled));
                NotifyOfPropertyChange(nameof(IsDropAllowed));
            }
        }

        public bool IsDropAllowed => !IsSearchMode && CanEditAddDeleteFiles;

        /// <summary>
        /// Before base deactivation, the sidebar visibility from user settings is published so the
        /// sidebar matches the stored setting.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await _eventAggregator.PublishOnUIThreadAsync(
                    new SideBarToggleMessage(_userSettingsManager.GetSidebarVisibility()));

            await base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// An empty folder has nothing selected, so there is nothing to clear.
        /// </summary>
        protected override Task AllDeselected()
        {
            return Task.CompletedTask;
        }

        public async Task CreateNewFolder()
        {
            // Uses the locker stored by OnMountedLockerPathChanged and passes no selected items.
            await _explorerItemCreateNewCommandHandler.CreateNewFolder(_locker.LockerId, Array.Empty<FileExplorerItem>());
        }

        public bool IsPasteEnabled => GetIsPasteEnabled();

        /// <summary>
        /// Unlike IsPasteEnabled, this ignores edit permission and only checks clipboard content
        /// and search mode.
        /// </summary>
        public bool CanPaste =>
            (_fileCopyPasteService.CanPaste() || _clipboard.ContainsFileDropList()) && !IsSearchMode;

        /// <summary>
        /// The clipboard item count is published before the paste request. The paste itself is left
        /// to whoever handles ClipboardPasteActionMessage.
        /// </summary>
        public async Task Paste()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new FilesCountChangedMessage(_fileClipboardService.GetAllItems().Count));
            await _eventAggregator.PublishOnUIThreadAsync(new ClipboardPasteActionMessage());
        }

        public async Task FileDropped(object sender, DragEventArgs e)
        {
            await OnFilesFileDropped(e);
        }

        protected override async Task OnMountedLockerPathChanged(Locker locker, ILockerContainer lockerContainer)
        {
            await base.OnMountedLockerPathChanged(locker, lockerContainer);
            // The base call refreshes permissions and clears the trash-bin flag before the locker
            // is stored.
            _locker = locker;
        }

        public Task HandleAsync(ClipboardContentChangedMessage message, CancellationToken cancellationToken)
        {
            // Clipboard content changes can enable or disable pasting, so bindings re-read
            // IsPasteEnabled.
            NotifyOfPropertyChange(nameof(IsPasteEnabled));

            return Task.CompletedTask;
        }

        private bool GetIsPasteEnabled()
        {
            // Example: with files on the clipboard and no search, the result equals the edit
            // permission. With an empty clipboard it is false whatever the permission.
            if (_fileCopyPasteService.CanPaste() || _clipboard.ContainsFileDropList())
            {
                if (!IsSearchMode)
                {
                    return CanEditAddDeleteFiles;
                }
            }
            return false;
        }

        public bool ShouldBeActivated(int filesCount, Guid lockerId, bool isInLockerRoot)
        {
            // Example: 0 files in a subfolder with no search and no trash bin gives true. The same
            // folder at the locker root gives false and is left to EmptyLockerExplorerViewModel.
            return filesCount == 0 && !IsSearchMode && !IsTrashBinSelected && !isInLockerRoot;
        }
    }
}
