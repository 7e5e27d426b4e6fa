/*
 * A message carrying the feedback text, possibly null, which SubmitFeedback publishes after
 * sending.
 */
namespace EvriLix.Onboarding.Feedback.Messages
{
    public class FeedbackTextMessage
    {
        public string? FeedbackText { get; set; }

        public FeedbackTextMessage(string? feedbackText)
        {
            FeedbackText = feedbackText;
        }
    }
}
