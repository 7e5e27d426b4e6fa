/*
 * Sync-engine exception with a fixed message about insufficient permissions.
 */
namespace EvriLix.Shared.Data;

public class PermissionsException : SyncEngineException
{
    public PermissionsException() : base("Insufficient permissions to modify item")
    {
    }
}
