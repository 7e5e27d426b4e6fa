using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Messages;

namespace EvriLix.CloudUI.ViewModels
{
    /// <summary>
    /// The screen shown while the lockers move to a new location. The settings screen shows it
    /// before the move and activates itself again when the move ends.
    /// </summary>
    public class LockersLocationMoveProgressViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;
        private string _newLocation;

        public LockersLocationMoveProgressViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public string NewLocation
        {
            get => _newLocation;
            set => Set(ref _newLocation, value);
        }

        public Task Show(string newLocation)
        {
            NewLocation = newLocation;
            return _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
        }
    }
}
