namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// Collapses RemoteChangeType flags into one category, so any combination of flags counts as
/// Changed.
/// </summary>
internal enum RemoteCategory
{
    Unchanged,
    Changed,   // any flags set
    Deleted,
    New,
}
