/*
 * Rating choices for the feedback banner, valued zero to two from worse to better.
 */
namespace EvriLix.UI.Feedback.Banner;

public enum FeedbackOption
{
    Worse = 0,
    NoDifference = 1,
    Better = 2,
}
