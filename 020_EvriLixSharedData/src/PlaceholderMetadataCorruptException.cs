/*
 * Sync-engine exception that carries only a caller-supplied message.
 */
namespace EvriLix.Shared.Data;

public class PlaceholderMetadataCorruptException : SyncEngineException
{
    public PlaceholderMetadataCorruptException(string message) : base(message)
    {
    }
}
