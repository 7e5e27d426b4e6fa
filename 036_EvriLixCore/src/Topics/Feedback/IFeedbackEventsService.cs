using System.Threading.Tasks;

namespace EvriLix.Core.Topics.Feedback
{
    public interface IFeedbackEventsService
    {
        Task SupportButtonClick();

        //  This is to be fired when the NPS feedback prompt gets automatically rendered
        Task ShowFeedbackFormAutomatic(int launchCount);

        //  This is to be fired when the NPS feedback prompt gets manually rendered. For example by pressing settings button.
        Task ShowFeedbackFormManual(int launchCount);

        //  This is to be fired when NPS feedback screen is closed automatically.
        Task FeedbackScreenCloseAutomatic(int launchCount);

        //  This is to be fired when the NPS feedback prompt is closed manually by the user.
        Task FeedbackScreenCloseManual(int launchCount);

        //  This is to be fired when the NPS feedback response was sent successfully
        Task SendFeedbackSuccess(int launchCount, int rating);

        //  This is to be fired when the user hits the "Not now" button
        Task AskMeLater(int launchCount);

        //  This is to be fired when the NPS feedback response request to the server fails
        Task SendFeedbackFail(string label);
    }
}
