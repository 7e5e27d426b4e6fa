/*
 * Contract for firing an IterableEvent synchronously, with nothing returned to await.
 */
namespace EvriLix.Core.Analytics
{
    public interface IIterableAnalyticsManager
    {
        void TriggerIterableEvent(IterableEvent eventData);
    }
}
