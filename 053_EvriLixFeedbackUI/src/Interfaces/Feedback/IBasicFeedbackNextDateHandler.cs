/*
 * Contract taking a close outcome and an automatic flag to set the next display delay.
 */
using EvriLix.FeedbackUI.Enums;

namespace EvriLix.FeedbackUI.Interfaces.Feedback
{
    public interface IBasicFeedbackNextDateHandler
    {
        void SetNextShowTime(FeedbackCloseMethod closeMethod, bool isAutomatic);
    }
}
