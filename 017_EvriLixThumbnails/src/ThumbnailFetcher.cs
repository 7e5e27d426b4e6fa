using ImageMagick.Formats;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using System.IO;
using System.Runtime.InteropServices;

namespace EvriLix.Thumbnails;

public interface IThumbnailFetcher
{
    Task<RalveRiaThumbnail> FetchThumbnails(Node node, string path, CancellationToken cancellationToken = default);
}

/// <summary>
/// Handles fetching thumbnails from the CoreJournal. This is so we consistently access the storage helper so we don't
/// loose any thumbnails we want. We can get thumbnails in to batches safely.
/// </summary>
internal class ThumbnailFetcher : IThumbnailFetcher
{
    private readonly IRalveRiaJournalNodeOperations _ralveRiaJournalNodeOperations;
    private readonly IThumbnailStorage _thumbnailStorage;

    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOps;

    private readonly IRalveRiaJournalInfo _journalInfo;

    public ThumbnailFetcher(IRalveRiaJournalNodeOperations ralveRiaJournalNodeOperations,
        IThumbnailStorage thumbnailStorage,

        ICloudFilterApiV4 cloudFilterApi,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOps,

        IRalveRiaJournalInfo journalInfo)
    {
        _ralveRiaJournalNodeOperations = ralveRiaJournalNodeOperations;
        _thumbnailStorage = thumbnailStorage;
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _fileOps = fileOps;
        _journalInfo = journalInfo;
    }

    /// <summary>
    /// Downloads the requested node's thumbnail together with up to about 300 neighbours in a
    /// single batch, then returns the requested one from storage. Throws if the node is no longer
    /// listed as a file with a thumbnail in its parent.
    /// </summary>
    public async Task<RalveRiaThumbnail> FetchThumbnails(Node node, string path, CancellationToken cancellationToken = default)
    {
        // Get the parent since the LS apis will need a direct connection to the file including it's mount chain
        FileIdentityV4 parentIdentity = GetParentIdentity(path);

        // List all the nodes that have previews and are files (can't generate previews for folders)
        Node[] allNodesWithThumbnails = (await _ralveRiaJournalNodeOperations.ListNodes(parentIdentity))
            .Where(n => n.HasThumbnail && n.NodeType == NodeType.File)
            .ToArray();

        node = allNodesWithThumbnails.FirstOrDefault(n => node.Reference == n.Reference)
               ?? throw new InvalidOperationException("Couldn't find the node, it was probably deleted");

        // Get 100 surrounding nodes - 50 for each direction. We want to be clever about it though and we order these
        // and find where these items would be relative to this node.
        Node[] nodesForDownload = GetSurroundingNodes(node, allNodesWithThumbnails)
            .Prepend(node)
            .Distinct()
            .Select(n => (node: n, key: new ThumbnailCacheKey(n.Reference.JournalId, n.Reference.Sequence)))
            .Where(tuple => _thumbnailStorage.ReserveDownload(tuple.key))
            .Select(tuple => tuple.node)
            .ToArray();

        ThumbnailCacheKey requestedNodeKey = new ThumbnailCacheKey(node.Reference.JournalId, node.Reference.Sequence);
        if (nodesForDownload.Length != 0)
        {
            // Zip pairs results with nodes by position, so the download must return one task per
            // reference in the same order; surplus entries on either side are dropped.
            IEnumerable<Task<RalveRiaThumbnail>> fetchedThumbnailsTasks;
            try
            {
                fetchedThumbnailsTasks = await _ralveRiaJournalNodeOperations
                    .DownloadThumbnails(nodesForDownload.Select(r => r.Reference).ToList(), cancellationToken)
                    .Operation();
            }
            catch (Exception e)
            {
                // The reserved keys are released with the batch's error, so their waiters get it
                // and a later request can reserve them again.
                await Task.WhenAll(nodesForDownload.Select(n => _thumbnailStorage.UpdateStorage(
                    new ThumbnailCacheKey(n.Reference.JournalId, n.Reference.Sequence), Task.FromException<RalveRiaThumbnail>(e))));
                throw;
            }

            var updateTasks = nodesForDownload
                .Select(n => new ThumbnailCacheKey(n.Reference.JournalId, n.Reference.Sequence))
                .Zip(fetchedThumbnailsTasks)
                .Select(x => _thumbnailStorage.UpdateStorage(x.First, x.Second))
                .ToArray();

            // Taken before awaiting the updates so the reservation still exists and the call waits
            // on the in-flight result instead of throwing.
            Task<RalveRiaThumbnail> requestedThumbnailTask = _thumbnailStorage.GetThumbnail(requestedNodeKey);

            await Task.WhenAll(updateTasks);

            return await requestedThumbnailTask;
        }
        else
        {
            // Nothing was reserved, meaning another caller is downloading it or it is already
            // cached; storage returns either the pending or the cached value.
            return await _thumbnailStorage.GetThumbnail(requestedNodeKey);
        }
    }

    private FileIdentityV4 GetParentIdentity(string path)
    {
        string? parentDirectoryPath = Path.GetDirectoryName(path);

        // Files directly under the sync root have no placeholder parent, so the root journal
        // identity is built by hand.
        if (parentDirectoryPath == _pathProvider.GetRootPath().ToString())
        {
            return new FileIdentityV4
            {
                NodeId = _journalInfo.RootJournalId,
                JournalId = _journalInfo.RootJournalId,
                Sequence = 0,
                MountedRootJournalId = Guid.Empty,
                MountedRootSequence = 0
            };
        }

        using SafeHandle directoryHandle = _fileOps.OpenHandle(parentDirectoryPath!);
        BasicPlaceholderInfo<FileIdentityV4> directorPlaceholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(directoryHandle)
            ?? throw new InvalidOperationException();

        return directorPlaceholderInfo.FileIdentity;
    }

    /// <summary>
    /// Takes up to 50 neighbours on each side in three orderings (size, name, modification time),
    /// so up to 300 entries with duplicates; the caller removes them.
    /// </summary>
    private static Node[] GetSurroundingNodes(Node requestedNode, Node[] nodes)
    {
        Node[] bySize = nodes
            .OrderBy(n => n.Size)
            .ToArray()
            .GetSurroundingItems(requestedNode, 50);

        Node[] byName = nodes
            .OrderBy(n => n.Name)
            .ToArray()
            .GetSurroundingItems(requestedNode, 50);

        Node[] byTime = nodes
            .OrderBy(n => n.ModTime)
            .ToArray()
            .GetSurroundingItems(requestedNode, 50);

        // not all nodes will be unique
        return bySize.Concat(byName).Concat(byTime).ToArray();
    }
}
