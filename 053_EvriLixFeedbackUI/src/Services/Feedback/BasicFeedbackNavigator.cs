/*
 * Moves the feedback dialog between its busy, plain thanks and thanks-with-support screens by
 * awaiting Show on one of three injected view models. FeedbackFormViewModel calls ChangeToBusy
 * when a submission starts and one of the two thanks methods once a submission succeeds. The
 * navigator keeps no state of its own, so a repeated call shows the same screen again.
 */
using System.Threading.Tasks;
using EvriLix.FeedbackUI.Interfaces.Feedback;
using EvriLix.FeedbackUI.ViewModels.Feedback;

namespace EvriLix.FeedbackUI.Services.Feedback
{
    public class BasicFeedbackNavigator : IBasicFeedbackNavigator
    {
        private readonly FeedbackBusyViewModel _feedbackBusyViewModel;
        private readonly FeedbackThanksSupportViewModel _feedbackThanksSupportViewModel;
        private readonly FeedbackThanksViewModel _feedbackThanksViewModel;

        public BasicFeedbackNavigator(
            FeedbackBusyViewModel feedbackBusyViewModel,
            FeedbackThanksSupportViewModel feedbackThanksSupportViewModel,
            FeedbackThanksViewModel feedbackThanksViewModel
        )
        {
            _feedbackBusyViewModel = feedbackBusyViewModel;
            _feedbackThanksSupportViewModel = feedbackThanksSupportViewModel;
            _feedbackThanksViewModel = feedbackThanksViewModel;
        }

        public async Task ChangeToBusy()
        {
            await _feedbackBusyViewModel.Show();
        }

        public async Task ChangeToThanks()
        {
            await _feedbackThanksViewModel.Show();
        }

        public async Task ChangeToThanksSupport()
        {
            await _feedbackThanksSupportViewModel.Show();
        }
    }
}
