/*
 * Sends Moose analytics either as a message type with an untyped payload or as a built
 * AnalyticsMessage, with LoadMoose and UnloadMoose around that use.
 */
namespace EvriLix.Core.Analytics.Moose
{
    public interface IMooseAnalyticsManager
    {
        void TriggerMooseAction(AnalyticsMessageType analyticsMessageType, object payload);

        void TriggerMooseAction(AnalyticsMessage message);

        void LoadMoose();

        void UnloadMoose();
    }
}
