/*
 * Result type for resolving a remote file, told apart by subtype: Found carries the local state
 * and an identity that may be null, while Locked carries a reason.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal abstract record RemoteFileResolution
{
    internal sealed record Found(LocalFile State, FileIdentityV4? Identity) : RemoteFileResolution;

    internal sealed record Gone : RemoteFileResolution;

    internal sealed record StaleMark : RemoteFileResolution;

    internal sealed record Locked(string Reason) : RemoteFileResolution;
}
