/*
 * Shows the thanks screen for low ratings and lets the user open a support request prefilled with
 * their feedback text. That text arrives earlier in a FeedbackTextMessage and is kept in a field.
 * Opening support records an analytics click, starts an external process for the request URL and
 * then resolves the dialog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Core.Topics.Feedback;
using EvriLix.FeedbackUI.Messages;
using EvriLix.FeedbackUI.Messages.Feedback;
using EvriLix.FeedbackUI.Screens;

namespace EvriLix.FeedbackUI.ViewModels.Feedback
{
    public class FeedbackThanksSupportViewModel : BasicFeedbackScreen, IHandle<FeedbackTextMessage>
    {
        private readonly IFeedbackEventsService _feedbackEventsService;

        public FeedbackThanksSupportViewModel(
            IEventAggregator eventAggregator,
            IFeedbackEventsService feedbackEventsService
        )
            : base(eventAggregator)
        {
            _feedbackEventsService = feedbackEventsService;
        }

        private string _textMessage;

        public void OpenSupport()
        {
            _feedbackEventsService.SupportButtonClick();
            // The stored text is escaped as a query value, and an empty string is used if no text
            // message was received.
            ProcessStartHelper.StartProcess(
                $"https://support.helpdesk.example/hc/en-us/requests/new?nl_description={Uri.EscapeDataString(_textMessage ?? string.Empty)}&utm_medium=app&utm_source=win",
                "",
                true
            );
            Close();
        }

        public void Close()
        {
            ResolveDialog();
        }

        public override Task Show()
        {
            return EventAggregator.PublishOnUIThreadAsync(new ActivateFeedbackDialogMessage(this));
        }

        public Task HandleAsync(FeedbackTextMessage message, CancellationToken cancellationToken)
        {
            _textMessage = message.FeedbackText;

            return Task.CompletedTask;
        }
    }
}
