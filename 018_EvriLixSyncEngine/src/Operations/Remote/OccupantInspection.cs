namespace EvriLix.SyncEngine.Operations.Remote;

// Result of inspecting an on-disk occupant that collides with an IncomingMove destination.
// Distinguishes whether the occupant is genuinely superseded by a newer remote version
// or simply doesn't match its journal snapshot for benign reasons that don't justify destroying it.
internal enum OccupantInspection
{
    /// <summary>
    /// Rescheduling the move leaves the real occupant in place instead of overwriting it.
    /// </summary>
    NotSuperseded, // true occupant — higher version or exact path match. Caller should reschedule.
    Superseded,    // remote moved on; journal-tracked, content matches snapshot.
    /// <summary>
    /// Treated like NotSuperseded, because a transient failure must never lead to deleting the
    /// occupant.
    /// </summary>
    Inconclusive,  // safe handoff — never destroy on a transient issue.
}
