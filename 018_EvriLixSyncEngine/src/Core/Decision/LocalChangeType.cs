/*
 * Kinds of local change tracked: none, not in sync, or deleted.
 */
namespace EvriLix.SyncEngine.Core.Decision;

internal enum LocalChangeType
{
    None,
    NotInSync,
    Deleted,
}
