/*
 * Menu entry at position 60 that publishes a ShowInExplorerMessage for the folder containing the
 * owning locker's path.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Languages;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using EvriLix.FileExplorer.Messages;
using EvriLix.SystemBase;

namespace EvriLix.Models.MenuItems
{
    public class ShowInFileExplorerMenuItemViewModel : LockerListMenuItemViewModel, ILocalLockerMenuItemViewModel, ILocalLockerNotFoundMenuItemViewModel
    {
        private readonly IEventAggregator _eventAggregator;

        public override int OrderNo => 60;
        public override string Header => Strings.ShowInFileExplorerMenu;

        public ShowInFileExplorerMenuItemViewModel(IMainAppLockerManager lockerManager, IEventAggregator eventAggregator) : base(lockerManager)
        {
            _eventAggregator = eventAggregator;

            // Always visible and enabled; OnLockerUpdate leaves both unchanged, so locker updates
            // never hide or disable this entry.
            IsVisible = true;
            IsEnabled = true;
        }

        public override async Task OnClickCommand()
        {
            // The parent directory of the locker's path, not the locker path itself, goes into
            // ShowInExplorerMessage; Owner must be set before a click.
            string folderPath = IO.GetDirectoryName(Owner!.Value.Path);
            await _eventAggregator.PublishOnUIThreadAsync(new ShowInExplorerMessage(folderPath));
        }

        protected override void OnLockerUpdate()
        {
        }
    }
}
