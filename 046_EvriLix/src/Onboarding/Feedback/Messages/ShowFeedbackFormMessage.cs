/*
 * A message for showing the feedback form, flagging whether the show is automatic rather than
 * requested by the user.
 */
namespace EvriLix.Onboarding.Feedback.Messages
{
    public class ShowFeedbackFormMessage
    {
        public bool IsAutomatic { get; }

        public ShowFeedbackFormMessage(bool isAutomatic)
        {
            IsAutomatic = isAutomatic;
        }
    }
}
