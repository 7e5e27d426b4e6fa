/*
 * Message carrying one feedback string, which is set by the constructor and can still be changed
 * through the public setter.
 */
namespace EvriLix.FeedbackUI.Messages.Feedback
{
    public class FeedbackTextMessage
    {
        public string FeedbackText { get; set; }

        public FeedbackTextMessage(string feedbackText)
        {
            this.FeedbackText = feedbackText;
        }
    }
}
