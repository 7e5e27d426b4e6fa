using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.DragDropService;
using EvriLix.Shared.Contracts;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// Placeholder shown when a search finds nothing. Nothing can be pasted or dropped on it.
    /// </summary>
    public class EmptySearchExplorerViewModel : BaseFileExplorerViewModel,
        IFileExplorerContainer
    {
        public EmptySearchExplorerViewModel(
            INavigator navigator,
            IEventAggregator eventAggregator,
            IDragDropService dragDropService,
            ILockerPermissionManager lockerPermissionManager,
            ILockerShareEventsService lockerShareEventsService,
            IMelranexLogger logger,
            IBugsnagErrorLogger bugsnagErrorLogger)
            : base(
                  navigator,
                  eventAggregator,
                  dragDropService,
                  lockerPermissionManager,
                  lockerShareEventsService,
                  logger,
                  bugsnagErrorLogger)
        {
        }

        public bool IsPasteEnabled => false;

        protected override Task AllDeselected()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The search counterpart of the empty locker and empty folder screens, which both stay off
        /// in search mode. lockerId and isInLockerRoot are not used.
        /// </summary>
        public bool ShouldBeActivated(int filesCount, Guid lockerId, bool isInLockerRoot)
        {
            return filesCount == 0 && IsSearchMode && !IsTrashBinSelected;
        }
    }
}
