/*
 * An empty message type that carries no data, only its type.
 */
namespace EvriLix.Onboarding.Feedback.Messages
{
    public class CloseFeedbackFormMessage { }
}
