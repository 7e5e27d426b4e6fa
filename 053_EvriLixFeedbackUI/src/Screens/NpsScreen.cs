/*
 * Concrete FeedbackScreen that adds no behaviour beyond the base no-op hooks.
 */
using Caliburn.Micro;

namespace EvriLix.FeedbackUI.Screens
{
    public class NpsScreen : FeedbackScreen
    {
        public NpsScreen(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }
    }
}
