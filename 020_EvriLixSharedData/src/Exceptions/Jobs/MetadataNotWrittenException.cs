namespace EvriLix.Shared.Data.Exceptions.Jobs;

/// <summary>
/// The local file disappeared
/// after hydration completed but before the placeholder identity could be written.
/// </summary>
public sealed class MetadataNotWrittenException : Exception
{
    /// <summary>
    /// Takes a hashed path so the message does not show the real one.
    /// </summary>
    public MetadataNotWrittenException(string hashedPath, Exception innerException)
        : base($"Local file `{hashedPath}` disappeared before placeholder identity could be written.", innerException) { }
}
