/*
 * Sync-engine exception with a fixed message about a move into a share that cannot be written to.
 */
namespace EvriLix.Shared.Data;

public class ItemMovedIntoReadOnlyShareLocationException : SyncEngineException
{
    public ItemMovedIntoReadOnlyShareLocationException() : base("Item was moved into share location that can't be written to")
    {
    }
}
