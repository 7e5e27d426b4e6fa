using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.FileExplorer.Helpers;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.DragDropService;
using EvriLix.Services.LockerContents;
using EvriLix.Services.LockerContents.Abstract;
using EvriLix.Shared.Contracts;
using EvriLix.TrashBinUI.Interfaces;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// The trash bin's list: the deleted items of all lockers, shown while the trash bin is selected
    /// in the side bar. The list is the contents that the locker contents service keeps under the
    /// empty locker id, and it follows their changes while the screen is active.
    /// </summary>
    public class TrashBinExplorerViewModel : BaseFileExplorerViewModel,
        IFileExplorerContainer,
        IHandle<RestoreAllRequested>,
        IHandle<EmptyTrashBinRequested>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerContentsService _lockerContentsService;
        private readonly ITrashBinGrpcService _trashBinGrpcService;
        private readonly IHardDeleteConfirmationViewModel _hardDeleteConfirmationViewModel;
        private readonly IMelranexLogger _logger;

        private LockerContentsCollection _allItemsGrid;
        private TrashBinItem[] _selectedItems = Array.Empty<TrashBinItem>();

        public TrashBinExplorerViewModel(
            INavigator navigator,
            IEventAggregator eventAggregator,
            IDragDropService dragDropService,
            ILockerPermissionManager lockerPermissionManager,
            ILockerShareEventsService lockerShareEventsService,
            IMelranexLogger logger,
            IBugsnagErrorLogger bugsnagErrorLogger,
            ILockerContentsService lockerContentsService,
            ITrashBinGrpcService trashBinGrpcService,
            IHardDeleteConfirmationViewModel hardDeleteConfirmationViewModel)
            : base(
                  navigator,
                  eventAggregator,
                  dragDropService,
                  lockerPermissionManager,
                  lockerShareEventsService,
                  logger,
                  bugsnagErrorLogger)
        {
            _eventAggregator = eventAggregator;
            _lockerContentsService = lockerContentsService;
            _trashBinGrpcService = trashBinGrpcService;
            _hardDeleteConfirmationViewModel = hardDeleteConfirmationViewModel;
            _logger = logger;
        }

        /// <summary>
        /// The items the view's AllItemsGrid lists; null while the screen is not active.
        /// </summary>
        public LockerContentsCollection AllItemsGrid
        {
            get => _allItemsGrid;
            private set => Set(ref _allItemsGrid, value);
        }

        /// <summary>
        /// Set by the view on every selection change; the side bar's info panel is told of each.
        /// </summary>
        public TrashBinItem[] SelectedItems
        {
            get => _selectedItems;
            set
            {
                _selectedItems = value ?? Array.Empty<TrashBinItem>();
                _eventAggregator.PublishOnUIThreadAsync(TrashBinHelper.GetSelectionMessage(_selectedItems));
            }
        }

        public bool IsPasteEnabled => false;

        /// <summary>
        /// Loads the trash bin each time it is shown; the info panel shows loading until the list
        /// is in, then the bin's total size and its latest change.
        /// </summary>
        public override async Task AfterActivate()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new TrashBinLoadingProgressChangedMessage { Completed = false });

            ReleaseItems();

            var result = await _lockerContentsService.ObserveLockerPath(Guid.Empty, string.Empty, string.Empty);

            if (!result.Success)
            {
                _logger.Error($"Trash bin contents could not be loaded: `{result.Error}`");
                await _eventAggregator.PublishOnUIThreadAsync(new TrashBinLoadingProgressChangedMessage { Completed = true });
                return;
            }

            AllItemsGrid = result.Value;

            var items = AllItemsGrid.ToArray();
            await _eventAggregator.PublishOnUIThreadAsync(new TrashBinLoadingProgressChangedMessage
            {
                Completed = true,
                SizeInBytes = items.Sum(x => x.SizeInBytes),
                LastModified = items.Max(x => x.DateModified),
            });
        }

        /// <summary>
        /// Leaving the trash bin drops the list, which ends its subscription.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            ReleaseItems();
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        protected override Task AllDeselected()
        {
            SelectedItems = Array.Empty<TrashBinItem>();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shown whenever the trash bin is selected, whatever the count and locker.
        /// </summary>
        public bool ShouldBeActivated(int filesCount, Guid lockerId, bool isInLockerRoot)
        {
            return IsTrashBinSelected;
        }

        /// <summary>
        /// Restores every item in the list to its locker.
        /// </summary>
        public async Task HandleAsync(RestoreAllRequested message, CancellationToken cancellationToken)
        {
            if (AllItemsGrid == null || AllItemsGrid.Count == 0)
            {
                return;
            }

            await _trashBinGrpcService.RestoreFiles(TrashBinHelper.GetTrashBinItemsRequest(AllItemsGrid.ToArray()));
        }

        /// <summary>
        /// Deletes every item in the list for good, once the user confirms with Yes.
        /// </summary>
        public async Task HandleAsync(EmptyTrashBinRequested message, CancellationToken cancellationToken)
        {
            if (AllItemsGrid == null || AllItemsGrid.Count == 0)
            {
                return;
            }

            if (await _hardDeleteConfirmationViewModel.ShowForEmptyingTrashBin() != DialogResult.Yes)
            {
                return;
            }

            await _trashBinGrpcService.HardDeleteFiles(TrashBinHelper.GetDeleteRequest(AllItemsGrid.ToArray()));
        }

        private void ReleaseItems()
        {
            var items = AllItemsGrid;
            AllItemsGrid = null;
            items?.Dispose();
        }
    }
}
