/*
 * Gives the reason a migrated node lookup missed: the locker is missing, the node is not in the
 * tree, or RalveRia returned null.
 */
namespace EvriLix.Shared.Contracts.Migration;

public enum MigratedNodeMiss
{
    LockerMissing,
    NodeNotInTree,
    RalveRiaReturnedNull,
}
