/*
 * Concrete FeedbackScreen that adds nothing and inherits every no-op virtual hook unchanged.
 */
using Caliburn.Micro;

namespace EvriLix.FeedbackUI.Screens
{
    public class BasicFeedbackScreen : FeedbackScreen
    {
        public BasicFeedbackScreen(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }
    }
}
