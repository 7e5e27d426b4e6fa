/*
 * Maps a file ID to the placeholder identity the cloud filter API stored on it, and uses a parent
 * directory's identity to list that directory's child nodes from the journal.
 * ResolveParentChildrenAsync goes through ReadIdentity, so any failure to read the parent yields
 * null rather than an empty list.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <inheritdoc cref="IMarkedNodeLookup"/>
internal sealed class MarkedNodeLookup : IMarkedNodeLookup
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ICloudFilterApiV4 _cfApi;
    private readonly IRalveRiaJournalNodeOperations _ralveRia;
    private readonly ILogger<MarkedNodeLookup> _logger;

    public MarkedNodeLookup(
        ISyncRootPathProvider pathProvider,
        ICloudFilterApiV4 cfApi,
        IRalveRiaJournalNodeOperations ralveRia,
        ILogger<MarkedNodeLookup> logger)
    {
        _pathProvider = pathProvider;
        _cfApi = cfApi;
        _ralveRia = ralveRia;
        _logger = logger;
    }

    public FileIdentityV4? ReadIdentity(FileId fileId)
    {
        // A default file ID refers to no entry, so it is treated as unbound without opening
        // anything.
        if (fileId == default)
        {
            return null;
        }

        try
        {
            // Attribute-only access with full sharing does not block other writers or deletes; the
            // reparse point itself is opened rather than its target, and a failed open throws into
            // the catch below.
            using var handle = _pathProvider.OpenHandle(
                fileId,
                DesiredAccess.FILE_READ_ATTRIBUTES,
                FileShare.ReadWrite | FileShare.Delete,
                writeThroughIntermediateBuffering: true,
                followReparsePoint: false,
                throwError: true);

            var identity = _cfApi.TryGetBasicPlaceholderInfo(handle)?.FileIdentity;
            // An identity that binds no node counts as no identity, so only a bound identity is
            // returned.
            return identity is { BindsNoNode: false } bound ? bound : null;
        }
        // A child can be gone or briefly unreadable while the scan is in flight.
        // Unknown, not absent: calling this absent would falsely dirty an
        // unchanged directory.
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException
            or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public async Task<IReadOnlyList<Node>?> ResolveParentChildrenAsync(FileId parentFileId)
    {
        FileIdentityV4 parent;
        if (ReadIdentity(parentFileId) is { } bound)
        {
            parent = bound;
        }
        else
        {
            _logger.LogDebug(
                "Parent `{ParentFileId}` unreadable, child state unknown",
                parentFileId);
            return null; // Unknown, not empty.
        }

        // The journal is queried by the parent's identity, not by its file ID.
        return await _ralveRia.ListNodes(parent).ConfigureAwait(false);
    }
}
