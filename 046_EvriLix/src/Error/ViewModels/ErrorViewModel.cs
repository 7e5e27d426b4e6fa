/*
 * Shows an error screen on request: handling a ShowErrorScreenMessage stores its text in Error and
 * then publishes, on the UI thread, a request to activate this screen, so the text is set before
 * the view appears. Close publishes ReturnToLastScreenMessage from a background thread, and
 * deactivation empties Error so an old message is not shown on the next activation.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Messages;
using EvriLix.Error.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Error.ViewModels
{
    [AppScope(Scope.Tray, false)]
    public class ErrorViewModel : Screen, IHandle<ShowErrorScreenMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private string _error;

        public ErrorViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public string Error
        {
            get => _error;
            set => Set(ref _error, value);
        }

        public async Task Close()
        {
            await _eventAggregator.PublishOnBackgroundThreadAsync(new ReturnToLastScreenMessage());
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            Error = string.Empty;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        public Task HandleAsync(ShowErrorScreenMessage message, CancellationToken cancellationToken)
        {
            Error = message.Message;
            return _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
        }
    }
}
