/*
 * Hosts feedback screens with one active at a time. An activate message activates a screen and
 * then runs its OnShow. A user Close or a resolve message deactivates and closes the screen, then
 * announces that the container is closing. A flag records whether a screen is showing, so closing
 * and shutdown handling are skipped when none is.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using EvriLix.Data.Client.Messages;
using EvriLix.FeedbackUI.Messages;
using EvriLix.FeedbackUI.Screens;

namespace EvriLix.FeedbackUI.ViewModels
{
    public class FeedbackDialogContainerViewModel :
        Conductor<FeedbackScreen>.Collection.OneActive,
        IHandle<ActivateFeedbackDialogMessage>,
        IHandle<ResolveSelfFeedbackMessage>,
        IHandle<ApplicationIsClosingMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Set only after activation and OnShow finish, and cleared after closing, so a repeated
        /// close does nothing.
        /// </summary>
        private bool _isActive;

        public FeedbackDialogContainerViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public Task HandleAsync(ActivateFeedbackDialogMessage message, System.Threading.CancellationToken cancellationToken)
        {
            return ItemActivation(message.FeedbackDialog);
        }

        /// <summary>
        /// Passing true closes the item, and the close message is published only after deactivation
        /// finishes.
        /// </summary>
        private async Task CloseActive()
        {
            if (!_isActive)
            {
                return;
            }

            await DeactivateItemAsync(ActiveItem, true);
            await _eventAggregator.PublishOnUIThreadAsync(new CloseFeedbackContainerMessage());

            _isActive = false;
        }

        /// <summary>
        /// OnClose runs first, while the screen is still the active item, so hooks such as
        /// cancelling a busy submission happen before it is closed.
        /// </summary>
        [UsedImplicitly]
        public async Task Close()
        {
            await ActiveItem.OnClose();
            await CloseActive();
        }

        public Task HandleAsync(ResolveSelfFeedbackMessage message, System.Threading.CancellationToken cancellationToken)
        {
            return CloseActive();
        }

        private async Task ItemActivation(FeedbackScreen screen)
        {
            await ActivateItemAsync(screen);
            await screen.OnShow();

            _isActive = true;
        }

        public Task HandleAsync(ApplicationIsClosingMessage message, System.Threading.CancellationToken cancellationToken)
        {
            if (!_isActive)
            {
                return Task.CompletedTask;
            }

            ActiveItem.OnAppShutDown();
            return Task.CompletedTask;
        }
    }
}
