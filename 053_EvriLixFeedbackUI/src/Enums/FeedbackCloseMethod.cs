/*
 * Names four ways a feedback form ends, with fixed values zero to three.
 */
namespace EvriLix.FeedbackUI.Enums
{
    public enum FeedbackCloseMethod
    {
        Cancelled = 0,
        Closed = 1,
        Postponed = 2,
        Submitted = 3,
    }
}
