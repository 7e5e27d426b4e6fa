/*
 * Empty message type in the Feedback messages namespace, with no payload.
 */
namespace EvriLix.Data.Client.Messages.Feedback
{
    public class CloseFeedbackContainerMessage
    {
        public CloseFeedbackContainerMessage()
        {
        }
    }
}
