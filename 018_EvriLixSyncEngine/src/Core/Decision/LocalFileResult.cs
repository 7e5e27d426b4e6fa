/*
 * Models the outcomes of reading a local file as nested record cases that callers tell apart by
 * type.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.SyncEngine.Core.Decision;

internal abstract record LocalFileResult
{
    /// <summary>
    /// Identity is nullable, so a file can be found without one.
    /// </summary>
    internal sealed record Found(LocalFile State, FileIdentityV4? Identity) : LocalFileResult;
    internal sealed record Gone : LocalFileResult;
    internal sealed record Locked(string Reason) : LocalFileResult;
    /// <summary>
    /// Carries the path, dehydration flag and thrown exception for a file whose placeholder
    /// identity could not be read.
    /// </summary>
    internal sealed record CorruptIdentity(FileId FileId, string Path, bool IsDehydrated, InvalidPlaceholderMetadataException Exception) : LocalFileResult;
}
