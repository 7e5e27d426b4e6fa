namespace EvriLix.Shared.Contracts;

/// <summary>
/// Reasons a replica is absent.
/// </summary>
public enum ReplicaAbsence
{
    Destroyed,
    InRecycleBin,
    OutsideSyncRoot,

    // The same reasons under the names that other versions' callers read.
    RecycleBin = InRecycleBin, RemovedFromTemporaryLocation = OutsideSyncRoot,
}

public enum MigratedNodeMiss
{
    LockerMissing,
    NodeNotInTree,
    RalveRiaReturnedNull,

    // The same values under the names that other versions' callers use.
    LockerUnknown = LockerMissing, NodeInV3Tree = NodeNotInTree, MigratedNodeAbsent = RalveRiaReturnedNull,
    NeverScanned = LockerMissing,
}
