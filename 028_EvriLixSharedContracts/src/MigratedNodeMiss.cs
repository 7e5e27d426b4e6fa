namespace EvriLix.Shared.Contracts;

/// <summary>
/// Reasons a replica is absent.
/// </summary>
public enum ReplicaAbsence
{
    Destroyed,
    InRecycleBin,
    OutsideSyncRoot,
}

public enum MigratedNodeMiss
{
    LockerMissing,
    NodeNotInTree,
    RalveRiaReturnedNull,
}
