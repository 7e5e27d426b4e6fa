/*
 * Lists the states a sync root can report, from disconnected through population and syncing to
 * error.
 */
namespace EvriLix.Shared.Data.Enums.CloudFilter;

public enum SyncRootStatus
{
    /// <summary>
    /// Without explicit values, Disconnected is 0, the enum's default.
    /// </summary>
    Disconnected,
    Idle,
    PopulateNamespace,
    PopulateMetadata,
    PopulateContent,
    SyncIncremental,
    SyncFull,
    ConnectivityLost,
    ClearFlags,
    Terminated,
    Error
}
