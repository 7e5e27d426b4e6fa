/*
 * Downloads the thumbnail of a requested file together with thumbnails of nearby files in the same
 * folder, so that later requests can be served from the shared storage. FetchThumbnails resolves
 * the folder's parent and journal from the disk path and lists that folder's files that have
 * thumbnails. It then picks neighbours of the requested file by size, by name and by modification
 * time. Each candidate is reserved in the storage, so keys that are already cached or already
 * being fetched are skipped. The batch's result tasks are handed to the storage, and the requested
 * thumbnail is read back from it.
 */
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared.Utility.Handles;
using EvriLix.Thumbnails.Contracts;
using EvriLix.Thumbnails.Models;

namespace EvriLix.Thumbnails.V4;

internal class ThumbnailFetcher : IThumbnailFetcher
{
    private readonly IRalveRiaJournalNodeOperations _ralveRiaJournalNodeOperations;
    private readonly IThumbnailStorage _thumbnailStorage;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IRalveRiaJournalInfo _journalInfo;

    public ThumbnailFetcher(
        IRalveRiaJournalNodeOperations ralveRiaJournalNodeOperations,
        IThumbnailStorage thumbnailStorage,
        ICloudFilterApiV4 cloudFilterApi,
        ISyncRootPathProvider pathProvider,
        IRalveRiaJournalInfo journalInfo)
    {
        _ralveRiaJournalNodeOperations = ralveRiaJournalNodeOperations;
        _thumbnailStorage = thumbnailStorage;
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _journalInfo = journalInfo;
    }

    public async Task<RalveRiaThumbnail> FetchThumbnails(Node node, string path, CancellationToken cancellationToken = default)
    {
        var (parentId, journalId) = GetParentId(path);
        var nodes = (await _ralveRiaJournalNodeOperations.ListNodesRaw(journalId, parentId))
            .Where(n => n.HasThumbnail && n.NodeType == NodeType.File).ToArray();
        //Make sure the request node is not stale
        node = nodes.FirstOrDefault(n => node.Reference == n.Reference) ??
               throw new InvalidOperationException("Couldn't find the node, it was probably deleted");

        // The requested node is placed first, and Distinct drops nodes repeated across the three
        // orderings by Node equality. ReserveDownload runs for each node while ToArray enumerates,
        // so every node in the result has a pending reservation that must be settled through
        // UpdateStorage.
        var nodesForDownload = GetSurroundingNodes(node, nodes)
            .Prepend(node)
            .Distinct()
            .Select(n => (n, new ThumbnailCacheKey(n.Reference.JournalId, n.Reference.Sequence)))
            .Where(tuple => _thumbnailStorage.ReserveDownload(tuple.Item2))
            .Select(tuple => tuple.n)
            .ToArray();

        // Built before the branch because both paths read the requested thumbnail back from
        // storage.
        var requestedNodeKey = new ThumbnailCacheKey(node.Reference.JournalId, node.Reference.Sequence);

        if (nodesForDownload.Length != 0)
        {
            IEnumerable<Task<RalveRiaThumbnail>> thumbnailTasks;
            try
            {
                // The Zip below pairs keys and tasks by position, so it assumes the returned tasks
                // follow the order of the references passed here.
                thumbnailTasks = await _ralveRiaJournalNodeOperations.DownloadThumbnails(nodesForDownload.Select(r => r.Reference).ToList(), cancellationToken).Operation();
            }
            catch (Exception e)
            {
                // The reserved keys are released with the batch's error, so their waiters get it
                // and a later request can reserve them again.
                await Task.WhenAll(nodesForDownload.Select(n => _thumbnailStorage.UpdateStorage(new ThumbnailCacheKey(n.Reference.JournalId, n.Reference.Sequence), Task.FromException<RalveRiaThumbnail>(e))));
                throw;
            }
            var thumbnailTaskTasks = nodesForDownload.Select(static n => new ThumbnailCacheKey(n.Reference.JournalId, n.Reference.Sequence))
                .Zip(thumbnailTasks)
                .Select(x => _thumbnailStorage.UpdateStorage(x.First, x.Second))
                .ToArray();
            // Taken before the updates are awaited, so it can still find a pending reservation;
            // once UpdateStorage finishes for a key, that key leaves the pending set and only the
            // cache is consulted.
            var requestedThumbnailTask = _thumbnailStorage.GetThumbnail(requestedNodeKey);
            // UpdateStorage catches a failed download itself, so this wait does not throw for it;
            // the requested node's result or error surfaces in the await below.
            await Task.WhenAll(thumbnailTaskTasks);
            return await requestedThumbnailTask;
        }

        // Nothing was reserved by this call, so every candidate is either cached or being
        // downloaded by another caller, and GetThumbnail waits on that download or reads the
        // cache.
        return await _thumbnailStorage.GetThumbnail(requestedNodeKey);
    }

    private (Guid parentId, Guid journalId) GetParentId(string path)
    {
        var parentPath = Path.GetDirectoryName(path)!;
        // Files directly under the sync root use the root journal id as both parent and journal;
        // the paths are compared as exact strings.
        if (_pathProvider.GetRootPath() == parentPath)
        {
            return (_journalInfo.RootJournalId, _journalInfo.RootJournalId);
        }

        // The parent folder is opened with no access rights and full sharing only to read its
        // placeholder info, and the handle is disposed when the method returns.
        using var handle = new SafeWin32FileHandle(parentPath, DesiredAccess.None, FileShare.Read | FileShare.Write | FileShare.Delete, false, true);
        var placeholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(handle);
        if (placeholderInfo == null)
        {
            throw new InvalidOperationException();
        }

        // A non-empty mounted root journal id makes that journal's root both the parent and the
        // journal.
        if (placeholderInfo.FileIdentity.MountedRootJournalId != Guid.Empty)
        {
            return (placeholderInfo.FileIdentity.MountedRootJournalId, placeholderInfo.FileIdentity.MountedRootJournalId);
        }
        return (placeholderInfo.FileIdentity.NodeId, placeholderInfo.FileIdentity.JournalId);
    }

    private static Node[] GetSurroundingNodes(Node requestedNode, Node[] nodes)
    {
        // Each ordering contributes the items around the requested node that GetSurroundingItems
        // returns for 50. The concatenated result can repeat nodes, and the caller removes them.
        var surroundingBySize = nodes.OrderBy(n => n.Size).ToArray().GetSurroundingItems(requestedNode, 50);
        var surroundingByName = nodes.OrderBy(n => n.Name).ToArray().GetSurroundingItems(requestedNode, 50);
        var surroundingByTime = nodes.OrderBy(n => n.ModTime).ToArray().GetSurroundingItems(requestedNode, 50);
        return surroundingBySize.Concat(surroundingByName).Concat(surroundingByTime).ToArray();
    }
}
