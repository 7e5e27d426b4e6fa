namespace EvriLix.SyncEngine.Core.Services;

/// <summary>
/// Says which way a placeholder must change to match the remote pin state.
/// </summary>
internal enum PinMismatchKind
{
    NeedsHydration,    // remote is hydrated, local is a placeholder
    NeedsDehydration,  // remote is retrievable, local is fully hydrated
}
