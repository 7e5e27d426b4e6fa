/*
 * Message carrying one FeedbackScreen instance; the field is readonly, so the screen reference is
 * fixed once the message is built.
 */
using EvriLix.FeedbackUI.Screens;

namespace EvriLix.FeedbackUI.Messages
{
    public class ActivateFeedbackDialogMessage
    {
        public readonly FeedbackScreen FeedbackDialog;

        public ActivateFeedbackDialogMessage(FeedbackScreen feedbackDialog)
        {
            this.FeedbackDialog = feedbackDialog;
        }
    }
}
