namespace EvriLix.Shared.Data.Exceptions.SyncEngine;

/// <summary>
/// This code usually indicates a bug with the placeholder itself, the placeholder identifier is corrupted.
/// </summary>
public class PlaceholderMetadataCorruptException : SyncEngineException
{
    /// <summary>
    /// Only a message is accepted; no inner exception is kept.
    /// </summary>
    public PlaceholderMetadataCorruptException(string message)
        : base(message) { }
}
