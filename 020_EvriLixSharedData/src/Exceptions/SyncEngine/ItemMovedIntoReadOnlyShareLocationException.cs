namespace EvriLix.Shared.Data.Exceptions.SyncEngine;

/// <summary>
/// Attempting to save into a readable share location will cause an exception to be thrown because the locker is in a read only state.
/// </summary>
public class ItemMovedIntoReadOnlyShareLocationException()
    : SyncEngineException("Item was moved into share location that can't be written to");
