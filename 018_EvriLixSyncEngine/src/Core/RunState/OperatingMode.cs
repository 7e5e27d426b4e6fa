namespace EvriLix.SyncEngine.Core.RunState;

/// <summary>
/// Exactly one mode applies at a time, unlike the combinable PauseReason flags.
/// </summary>
internal enum OperatingMode
{
    Running,       // reachable, no active suspension
    Sleeping,      // system suspended
    Offline,       // no connectivity
    Paused,        // user-initiated pause
}
