using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.MigrationUI.ViewModels {
    /// <summary>
    /// The screen the background process shows when the legacy keys of the account were not migrated.
    /// </summary>
    [AppScope(Scope.Main)]
    public class LegacyKeysNotMigratedViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public LegacyKeysNotMigratedViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public async Task Show()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
        }
    }
}
