// Stand-in for the older Caliburn.Micro's synchronous PublishOnUIThread, which the served Caliburn.Micro.Core no
// longer has: the message goes out on the UI thread through the served PublishOnUIThreadAsync, not awaited.
namespace Caliburn.Micro
{
    public static class EventAggregatorUIThreadExtensions
    {
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            _ = eventAggregator.PublishOnUIThreadAsync(message);
        }
    }
}
