/*
 * Models a local file outcome as one of four nested record cases, each of which carries only the
 * data that its case needs.
 */
namespace EvriLix.SyncEngine;

using System;
using EvriLix.Shared.Data;




internal abstract record LocalFileResult {

    /// <summary>
    /// Identity is nullable, so a found file may come without one.
    /// </summary>
    public sealed record Found(LocalFile State, FileIdentityV4? Identity): LocalFileResult;

    public sealed record Gone: LocalFileResult;

    public sealed record Locked(string Reason): LocalFileResult;

    public sealed record CorruptIdentity(
        FileId FileId,
        LocalPath Path,
        bool IsDehydrated,
        InvalidPlaceholderMetadataException Exception): LocalFileResult;
}
