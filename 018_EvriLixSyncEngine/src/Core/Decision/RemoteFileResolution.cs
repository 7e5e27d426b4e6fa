/*
 * Models how a remote file resolves locally as nested record cases, adding a stale-mark case and
 * dropping the local result's corrupt-identity case.
 */
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Decision;

internal abstract record RemoteFileResolution
{
    internal sealed record Found(LocalFile State, FileIdentityV4? Identity) : RemoteFileResolution;
    internal sealed record Gone : RemoteFileResolution;
    internal sealed record StaleMark : RemoteFileResolution;
    internal sealed record Locked(string Reason) : RemoteFileResolution;
}
