/*
 * Drives the trash bin entry in the sidebar. A click selects it once and announces this through
 * the event aggregator, and opening a locker clears the selection. The restore-all and empty-bin
 * actions only publish request messages for other handlers to act on.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using EvriLix.Data.Client.Messages;
using EvriLix.TrashBinUI.Interfaces;

namespace EvriLix.TrashBinUI.ViewModels
{
    public class TrashBinSideBarViewModel : Screen, IHandle<OpenLockerMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IHardDeleteConfirmationViewModel _hardDeleteConfirmationViewModel;
        private bool _isSelected;

        public TrashBinSideBarViewModel(IEventAggregator eventAggregator, IHardDeleteConfirmationViewModel hardDeleteConfirmationViewModel)
        {
            _hardDeleteConfirmationViewModel = hardDeleteConfirmationViewModel;
            _eventAggregator = eventAggregator;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }

        public void TrashBinClicked(object sender, MouseButtonEventArgs e)
        {
            // Publishing only on the change from unselected to selected means repeated clicks on
            // an already selected bin send no further messages.
            if (!IsSelected)
            {
                IsSelected = true;
                _eventAggregator.PublishOnUIThreadAsync(new TrashBinSelectedMessage());
            }
        }

        public Task HandleAsync(OpenLockerMessage message, CancellationToken cancellationToken)
        {
            // Clearing the flag here lets the next click on the trash bin publish its message
            // again.
            IsSelected = false;

            return Task.CompletedTask;
        }

        public async Task RestoreAll()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new RestoreAllRequested());
        }

        public async Task EmptyTrashBin()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new EmptyTrashBinRequested());
        }
    }
}
