/*
 * Direction of a Moose cloud sync event: upstream or downstream.
 */
namespace EvriLix.Core.Analytics.Moose.Enums
{
    public enum MooseSyncEventType
    {
        CloudSyncUpstream,
        CloudSyncDownstream
    }
}
