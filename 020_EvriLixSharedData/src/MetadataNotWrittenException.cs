using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Thrown by the post-migration SyncRoot update when the local file disappears between
/// <c>QueryNodeForPath</c> and <c>WriteMetadata</c> (CfApi <c>OpenFlags.None</c> is atomic).
/// Not raygun-worthy — caller logs at debug and returns.
/// </summary>
public sealed class MetadataNotWrittenException : Exception
{
    /// <summary>
    /// Handlers log this at debug level and return. It must not be reported as a crash.
    /// </summary>
    public MetadataNotWrittenException(string hashedPath, Exception innerException)
        : base($"Local file `{hashedPath}` disappeared before placeholder identity could be written.", innerException)
    {
    }
}
