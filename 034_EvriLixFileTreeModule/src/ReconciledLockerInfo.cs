/*
 * Classifies a locker folder path for reconciliation. Init reads the cloud tag, the hidden flag
 * and the tree node matching the path. For tagged folders it also reads the placeholder and the
 * node its id resolves to. GetAction turns that state into a LockerReconcilerAction whose value
 * matches the Action of one of the locker handler classes. Init resets the per-path state before
 * filling it, so one instance can serve successive folders, but it must run before GetAction.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class ReconciledLockerInfo
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICorruptedLockersManager _corruptedLockersManager;

    public ReconciledLockerInfo(
        ICloudFilterApi cloudFilterApi,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper,
        IFileTreeManager fileTreeManager,
        ICorruptedLockersManager corruptedLockersManager)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _fileTreeManager = fileTreeManager;
        _corruptedLockersManager = corruptedLockersManager;
    }

    [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(Node))]
    public bool HasNode { get; private set; }

    [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(PathMatchingNode))]
    public bool HasPathMatchingNode { get; private set; }
    public bool IsInSync { get; private set; }
    public bool HasCloudTag { get; private set; }
    public bool IsHidden { get; private set; }
    /// <summary>
    /// True when the id-resolved node's tree path differs from this folder's tree path, compared
    /// ignoring case.
    /// </summary>
    public bool IsRenamed { get; private set; }

    public BasicPlaceholderInfo<FileIdentity>? PlaceholderInfo { get; private set; }
    public FileTreeNode? Node { get; private set; }
    public FileTreeNode? PathMatchingNode { get; private set; }

    public void Init(string path)
    {
        PlaceholderInfo = null;
        IsInSync = false;

        HasNode = false;
        Node = null;

        HasPathMatchingNode = false;
        IsRenamed = false;
        var treePath = _pathProvider.ToTreePath(path);

        HasCloudTag = _cloudFilterApi.HasCloudTag(path);
        IsHidden = _fileOperationWrapper.IsHidden(path);

        HasPathMatchingNode = _fileTreeManager.TryGetNodeWithPath(treePath, out FileTreeNode? treeNode);
        PathMatchingNode = treeNode;

        // Untagged folders stop here, with no placeholder, no Node and IsRenamed false.
        if (!HasCloudTag)
        {
            return;
        }

        PlaceholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(path);
        IsInSync = PlaceholderInfo.InSyncState == FileInSyncState.InSync;

        HasNode = _fileTreeManager.FileTreeNodes.TryGetValue(PlaceholderInfo.FileIdentity.Id, out FileTreeNode? fileTreeNode);
        Node = fileTreeNode;
        // Example: the node path "Docs" against the folder path "docs" is not a rename, because
        // the comparison uses OrdinalIgnoreCase.
        IsRenamed = Node is not null && !Node.Path.Equals(treePath, StringComparison.OrdinalIgnoreCase);
    }

    public LockerReconcilerAction GetAction()
    {
        // Hidden folders are ignored before any tag or tree state is considered.
        if (IsHidden)
        {
            return LockerReconcilerAction.LockerIgnored;
        }

        if (HasCloudTag)
        {
            // Folders of corrupted lockers are ignored like hidden ones.
            if (_corruptedLockersManager.IsCorrupted(PlaceholderInfo.FileIdentity.LockerId))
            {
                return LockerReconcilerAction.LockerIgnored;
            }

            if (HasNode)
            {
                // The id and the path resolve to the same node, so there is nothing to reconcile.
                if (HasPathMatchingNode && Node == PathMatchingNode)
                {
                    return LockerReconcilerAction.None;
                }

                // When a folder is renamed, its in-sync state picks the handler. An in-sync folder
                // gets LockerRemoteRename, and a not-in-sync folder gets LockerLocalRename.
                if (IsRenamed && IsInSync)
                {
                    return LockerReconcilerAction.LockerRemoteRename;
                }

                if (IsRenamed && !IsInSync)
                {
                    return LockerReconcilerAction.LockerLocalRename;
                }
            }
            else
            {
                // Tagged, but the id is unknown to the tree. A not-in-sync folder is treated as
                // new, and an in-sync folder as deleted remotely.
                if (!IsInSync)
                {
                    return LockerReconcilerAction.NewLocker;
                }

                return LockerReconcilerAction.LockerRemoteDelete;
            }
        }
        else
        {
            // An untagged folder at a path the tree knows is abandoned and gets re-tagged by its
            // handler. Otherwise it is new.
            if (HasPathMatchingNode)
            {
                return LockerReconcilerAction.LockerAbandoned;
            }

            return LockerReconcilerAction.NewLocker;
        }

        // This is reached only for a tagged folder whose node matches its path ignoring case,
        // while the path lookup gave no node or a different one.
        return LockerReconcilerAction.Error;
    }
}
