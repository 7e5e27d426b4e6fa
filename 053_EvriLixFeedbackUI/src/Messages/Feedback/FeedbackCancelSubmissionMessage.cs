/*
 * Message with no payload, so only its type tells receivers what it means.
 */
namespace EvriLix.FeedbackUI.Messages.Feedback
{
    public class FeedbackCancelSubmissionMessage
    {
        public FeedbackCancelSubmissionMessage()
        {
        }
    }
}
