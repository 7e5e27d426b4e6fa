/*
 * Classifies one local file or folder against the file tree for reconciliation. Init reads the
 * cloud placeholder, then looks up tree nodes both by the placeholder id and by the item's path.
 * It also consults the locker and tree-version caches and the cloud-storage cleaner. GetAction
 * then maps that state to a ReconcilerAction through a fixed decision tree, so Init must run for
 * an item before GetAction is asked about it.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class ReconciledFileInfo
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ILockersRepository _lockersRepository;
    private readonly IFileTreeVersionManager _treeVersionManager;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICorruptedLockersManager _corruptedLockersManager;
    private readonly ICloudStorageCleaner _cloudStorageCleaner;

    public ReconciledFileInfo(
        ICloudFilterApi cloudFilterApi,
        IFileTreeManager fileTreeManager,
        ISyncRootPathProvider pathProvider,
        ILockersRepository lockersRepository,
        IFileTreeVersionManager treeVersionManager,
        IFileOperationWrapper fileOperationWrapper,
        ICorruptedLockersManager corruptedLockersManager,
        ICloudStorageCleaner cloudStorageCleaner)
    {
        _pathProvider = pathProvider;
        _lockersRepository = lockersRepository;
        _treeVersionManager = treeVersionManager;
        _cloudFilterApi = cloudFilterApi;
        _fileTreeManager = fileTreeManager;
        _fileOperationWrapper = fileOperationWrapper;
        _corruptedLockersManager = corruptedLockersManager;
        _cloudStorageCleaner = cloudStorageCleaner;
    }

    public bool HasCloudTag { get; private set; }
    public BasicPlaceholderInfo<FileIdentity>? PlaceholderInfo { get; private set; }
    public bool IsInSync { get; private set; }
    /// <summary>
    /// The mod time stored in the placeholder's identity; it is 0 for untagged items.
    /// </summary>
    public long VersionModTime { get; private set; }

    [MemberNotNullWhen(true, nameof(Node))]
    public bool HasNode { get; private set; }
    public FileTreeNode? Node { get; private set; }

    [MemberNotNullWhen(true, nameof(PathMatchingNode))]
    public bool HasPathMatchingNode { get; private set; }
    public FileTreeNode? PathMatchingNode { get; private set; }

    /// <summary>
    /// The mod time of the node the placeholder id resolves to. It is -1 when the item is tagged
    /// but no node is found, and 0 when the item is untagged.
    /// </summary>
    public long RemoteModTime { get; private set; }
    public bool IsIgnoredFile { get; private set; }
    public bool IsModifiedOnRemote { get; private set; }
    public bool IsDirectory { get; private set; }

    /// <summary>
    /// True when the locker's cached ValueVersion equals its last synced tree version. It is set
    /// from the path-matching node, then overwritten from the id-resolved node if there is one.
    /// </summary>
    public bool FileTreeLastModifiedOnThisMachine { get; private set; }

    /// <summary>
    /// Set only for tagged items whose id resolves to a FileTreeFile. It is true when the cleaner
    /// lists that file's Url under its locker's set.
    /// </summary>
    public bool IsMissingFromCloudStorage { get; private set; }

    public void Init(FileSystemItem item)
    {
        IsIgnoredFile = false;
        PlaceholderInfo = null;
        IsInSync = false;
        VersionModTime = 0;

        HasNode = false;
        Node = null;

        RemoteModTime = 0;
        IsModifiedOnRemote = false;
        IsDirectory = item.IsDirectory;

        BasicPlaceholderInfo<FileIdentity>? placeholder = _cloudFilterApi.GetBasicPlaceholderInfo(item);
        HasCloudTag = placeholder is not null;
        if (placeholder is not null)
        {
            PlaceholderInfo = placeholder;
        }

        // Items with a link target are counted among the ignored ones below.
        bool isLinkedFile = _fileOperationWrapper.HasLinkTarget(item);
        HasPathMatchingNode = _fileTreeManager.TryGetNodeWithPath(_pathProvider.ToTreePath(item), out FileTreeNode? treeNode);
        PathMatchingNode = treeNode;
        if (HasPathMatchingNode)
        {
            this.FileTreeLastModifiedOnThisMachine = IsLastModifiedOnThisMachine(PathMatchingNode.LockerId);
        }

        bool inRoot = _pathProvider.IsInRoot(item);
        bool isHidden = _fileOperationWrapper.IsHidden(item);
        bool isTemporaryFile = FileSystemHelper.IsTemporaryFile(item);
        bool hasInvalidPath = PathSanitizer.TrySanitizeFullPath(_pathProvider.ToTreePath(item), !IsDirectory, out _);

        // Any single condition is enough to ignore the item. The placeholder checks below still
        // run, so the other properties are filled in either way.
        IsIgnoredFile = isTemporaryFile || isLinkedFile || inRoot || isHidden || hasInvalidPath;

        // Untagged items stop here with IsInSync false, VersionModTime 0 and no Node.
        if (!HasCloudTag)
        {
            return;
        }

        IsInSync = PlaceholderInfo.InSyncState == FileInSyncState.InSync;
        VersionModTime = PlaceholderInfo.FileIdentity.ModTime;

        // The node is looked up by placeholder id. It can differ from the path-matched node when
        // the item was moved or renamed.
        HasNode = _fileTreeManager.FileTreeNodes.TryGetValue(PlaceholderInfo.FileIdentity.Id, out FileTreeNode? remoteDataFile);
        Node = remoteDataFile;
        RemoteModTime = remoteDataFile?.ModTime ?? -1;
        if (HasNode)
        {
            this.FileTreeLastModifiedOnThisMachine = IsLastModifiedOnThisMachine(Node.LockerId);

            if (Node is FileTreeFile file)
            {
                // Example: the file's locker is in LockersWithoutContent with a set containing
                // file.Url, so the result is true. If the locker is absent or the Url is not in
                // its set, the result is false.
                this.IsMissingFromCloudStorage = _cloudStorageCleaner.LockersWithoutContent.TryGetValue(file.LockerId, out HashSet<Guid>? urls)
                    && urls.Contains(file.Url);
            }
        }

        // Example: a placeholder ModTime of 100 and a node ModTime of 150 on a file gives true.
        // Directories never count. With no node (-1), the result is false for any non-negative
        // placeholder ModTime.
        IsModifiedOnRemote = VersionModTime < RemoteModTime && !IsDirectory;
    }

    public ReconcilerAction GetAction()
    {
        // Ignoring is checked first, so it overrides every other state.
        if (IsIgnoredFile)
        {
            return ReconcilerAction.Ignore;
        }

        if (HasCloudTag)
        {
            // A tagged item in a corrupted locker gets no action at all.
            if (_corruptedLockersManager.IsCorrupted(PlaceholderInfo.FileIdentity.LockerId))
            {
                return ReconcilerAction.None;
            }

            if (HasNode)
            {
                // The id and the path resolve to the same node (compared with ==), so the item is
                // where the tree expects it.
                if (Node == PathMatchingNode)
                {
                    if (IsInSync)
                    {
                        // Content missing from cloud storage counts as a local change even when
                        // the item is in sync, and this check comes before the remote-modification
                        // check.
                        if (this.IsMissingFromCloudStorage)
                        {
                            return ReconcilerAction.ChangedLocally;
                        }

                        if (IsModifiedOnRemote)
                        {
                            return ReconcilerAction.ChangedRemotely;
                        }

                        return ReconcilerAction.None;
                    }

                    // A pending local change with no newer remote version is ChangedLocally. When
                    // both have changed, the result is Conflict.
                    if (!IsModifiedOnRemote)
                    {
                        return ReconcilerAction.ChangedLocally;
                    }

                    return ReconcilerAction.Conflict;
                }

                // The id resolves to a node, but a different node (or none) sits at this path, so
                // the item was moved or renamed.
                return ReconcilerAction.ChangedAndRenamed;
            }

            // The item is tagged but its id is unknown to the tree.
            if (HasPathMatchingNode)
            {
                // Local pending changes, or a directory on either side, give a name collision. An
                // in-sync file over a file node is removed.
                if (!IsInSync || PathMatchingNode is FileTreeDirectory || IsDirectory)
                {
                    return ReconcilerAction.NameCollisionWithAbandoned;
                }
                return ReconcilerAction.Remove;
            }

            // Tagged with unknown id and no path match: an out-of-sync item is kept as
            // abandoned-modified, while an in-sync item is removed.
            if (!IsInSync)
            {
                return ReconcilerAction.AbandonedModified;
            }

            return ReconcilerAction.Remove;
        }

        // The item is untagged, but the tree already has a node at its path.
        if (HasPathMatchingNode)
        {
            return ReconcilerAction.NameCollisionWithUntracked;
        }

        return ReconcilerAction.New;
    }

    /// <summary>
    /// Returns false if either cache lacks the locker. Otherwise it compares the locker's
    /// ValueVersion with the last synced version using Equals.
    /// </summary>
    private bool IsLastModifiedOnThisMachine(Guid lockerId)
    {
        if (!_lockersRepository.TryGetCachedLocker(lockerId, out Locker? locker) || !_treeVersionManager.TryGetLastSyncedVersion(lockerId, out DateTimeOffset? lastSyncedVersion))
        {
            return false;
        }

        return locker.TreeItem.ValueVersion.Equals(lastSyncedVersion);
    }
}
