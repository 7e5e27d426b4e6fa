namespace EvriLix.SyncEngine;

// What the engine loop gates on, derived purely from the held pause reasons.
internal readonly record struct EngineRunState(PauseReason Reasons)
{
    /// <summary>
    /// Any held reason, of any kind, stops the loop; only the empty set runs it.
    /// </summary>
    public bool ShouldRun => Reasons == PauseReason.None;

    // How the pause is reported: sleep wins over offline, offline over any other reason.
    // Wording only — Mode is a projection over the set and guards nothing.
    public OperatingMode Mode =>
        ShouldRun ? OperatingMode.Running
        : Reasons.HasFlag(PauseReason.Suspended) ? OperatingMode.Sleeping
        : Reasons.HasFlag(PauseReason.AwaitingConnectivity) ? OperatingMode.Offline
        : OperatingMode.Paused;
}
