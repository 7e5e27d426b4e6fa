using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.Messages;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.DragDropService;
using EvriLix.Shared.Contracts;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// Placeholder shown while the user has no locker at all. It offers only to create one.
    /// </summary>
    public class NoLockersViewModel : BaseFileExplorerViewModel,
        IFileExplorerContainer
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly ILockerManager _lockerManager;

        public NoLockersViewModel(
            INavigator navigator,
            IEventAggregator eventAggregator,
            IDragDropService dragDropService,
            ILockerPermissionManager lockerPermissionManager,
            ILockerShareEventsService lockerShareEventsService,
            IMelranexLogger logger,
            IBugsnagErrorLogger bugsnagErrorLogger,
            ILockerDialogService lockerDialogService,
            ILockerManager lockerManager)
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
            _lockerDialogService = lockerDialogService;
            _lockerManager = lockerManager;
        }

        public bool IsPasteEnabled => false;

        /// <summary>
        /// With no locker there is nothing for the side bar to show, so it is hidden and its
        /// actions are locked until a locker opens.
        /// </summary>
        public override async Task AfterActivate()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new SideBarToggleMessage(false, isSidebarActionsDisabled: true));

            await _eventAggregator.PublishOnBackgroundThreadAsync(new LockerLoadedMessage(false));
        }

        protected override Task AllDeselected()
        {
            return Task.CompletedTask;
        }

        public Task CreateLocker()
        {
            return _lockerDialogService.ShowCreateNewLockerDialog(LockerSource.CreatedFromEmptyState);
        }

        /// <summary>
        /// Shown whenever the locker list is empty, outside the trash bin. The other arguments are
        /// not used.
        /// </summary>
        public bool ShouldBeActivated(int filesCount, Guid lockerId, bool isInLockerRoot)
        {
            return _lockerManager.Lockers.IsNullOrEmpty() && !IsTrashBinSelected;
        }
    }
}
