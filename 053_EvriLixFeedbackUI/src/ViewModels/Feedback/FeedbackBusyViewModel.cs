/*
 * Feedback screen for a busy submission: closing it or shutting down the application publishes a
 * cancel-submission message on the UI thread, and Show asks the dialog container to activate it.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using EvriLix.FeedbackUI.Messages;
using EvriLix.FeedbackUI.Messages.Feedback;
using EvriLix.FeedbackUI.Screens;

namespace EvriLix.FeedbackUI.ViewModels.Feedback
{
    public class FeedbackBusyViewModel : BasicFeedbackScreen
    {
        public FeedbackBusyViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        public override Task OnClose()
        {
            return EventAggregator.PublishOnUIThreadAsync(new FeedbackCancelSubmissionMessage());
        }

        public override Task OnAppShutDown()
        {
            return EventAggregator.PublishOnUIThreadAsync(new FeedbackCancelSubmissionMessage());
        }

        /// <summary>
        /// The container handles this message by activating the screen and then calling its OnShow.
        /// </summary>
        public override Task Show()
        {
            return EventAggregator.PublishOnUIThreadAsync(new ActivateFeedbackDialogMessage(this));
        }
    }
}
