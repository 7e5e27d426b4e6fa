/*
 * Message with no payload, published on the UI thread by FeedbackScreen.ResolveDialog.
 */
namespace EvriLix.FeedbackUI.Messages
{
    public class ResolveSelfFeedbackMessage
    {
        public ResolveSelfFeedbackMessage()
        {
        }
    }
}
