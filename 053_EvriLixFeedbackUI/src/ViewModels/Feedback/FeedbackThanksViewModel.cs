/*
 * Shows the plain thanks screen and closes it by itself after FeedbackFormThanksAutoCloseDelay.
 * OnShow starts an Rx timer on the task-pool scheduler that resolves the dialog when it fires.
 * OnClose disposes that subscription, so a pending auto-close is dropped when the screen closes
 * first.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Reactive;
using EvriLix.FeedbackUI.Consts;
using EvriLix.FeedbackUI.Messages;
using EvriLix.FeedbackUI.Screens;

namespace EvriLix.FeedbackUI.ViewModels.Feedback
{
    public class FeedbackThanksViewModel : BasicFeedbackScreen
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private IDisposable _closeTimer;

        public FeedbackThanksViewModel(
            IEventAggregator eventAggregator,
            ISchedulerProvider schedulerProvider
        )
            : base(eventAggregator)
        {
            _schedulerProvider = schedulerProvider;
        }

        public override Task OnShow()
        {
            var delay = FeedbackConstants.FeedbackFormThanksAutoCloseDelay;
            _closeTimer = Observable
                .Timer(delay, _schedulerProvider.TaskPool)
                .SelectMany(async _ =>
                {
                    await ResolveDialog();
                })
                .Subscribe();

            return Task.CompletedTask;
        }

        public override Task OnClose()
        {
            _closeTimer.Dispose();

            return Task.CompletedTask;
        }

        public override Task Show()
        {
            return EventAggregator.PublishOnUIThreadAsync(new ActivateFeedbackDialogMessage(this));
        }
    }
}
