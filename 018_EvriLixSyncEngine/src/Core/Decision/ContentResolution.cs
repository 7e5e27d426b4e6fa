/*
 * Outcomes for reconciling an item's content between the local and remote sides.
 */
namespace EvriLix.SyncEngine.Core.Decision;

internal enum ContentResolution
{
    NoOp,
    RemoteWins,
    LocalWins,
    Merge,
    Conflict,
}
