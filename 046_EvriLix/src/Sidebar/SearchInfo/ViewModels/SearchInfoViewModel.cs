/*
 * Shows the number of found search items as text, updated whenever a found-items-changed message
 * arrives through the event aggregator.
 */
using Caliburn.Micro;
using EvriLix.Sidebar.Messages;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Sidebar.SearchInfo.ViewModels
{
    [AppScope(Scope.Gui, false, AppUsing.Gui)]
    public class SearchInfoViewModel : Screen, IHandle<SearchFoundItemsChangedMessage>
    {
        private string _foundItemsCount;

        public string FoundItemsCount
        {
            get => _foundItemsCount;
            set => Set(ref _foundItemsCount, value);
        }

        public Task HandleAsync(SearchFoundItemsChangedMessage message, CancellationToken cancellationToken)
        {
            // Adds a fixed suffix, so a count of 5 becomes "5 items"; Set raises change
            // notification for bound views.
            FoundItemsCount = $"{message.FoundItemsCount} items";
            return Task.CompletedTask;
        }
    }
}
