/*
 * Abstract base for handlers that reconcile a locker with its local placeholder. It keeps the
 * ReconciledLockerInfo it was built with for the handler's lifetime. Subclasses supply an Action
 * and a Reconcile that returns either a FileOperationRequest or None, and they read locker state
 * through the protected properties.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;

namespace EvriLix.FileTreeModule;

#nullable enable

internal abstract class BaseLockerReconcilerHandler : ILockerReconcilerHandler
{
    private readonly ReconciledLockerInfo _info;

    protected BaseLockerReconcilerHandler(ReconciledLockerInfo info)
    {
        _info = info;
    }

    public abstract LockerReconcilerAction Action { get; }

    public abstract Task<OneOf<FileOperationRequest, None>> Reconcile(
        string path
    );

    protected bool HasCloudTag => _info.HasCloudTag;

    protected bool IsInSync => _info.IsInSync;

    protected bool IsHidden => _info.IsHidden;

    protected bool IsRenamed => _info.IsRenamed;

    protected Guid LockerId => _info.PlaceholderInfo.FileIdentity.LockerId;

    /// <summary>
    /// The attribute tells the compiler that Node is non-null when HasNode is true, so subclasses
    /// should check HasNode before using Node.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Node))]
    protected bool HasNode => _info.HasNode;

    [MemberNotNullWhen(true, nameof(PathMatchingNode))]
    protected bool HasPathMatchingNode => _info.HasPathMatchingNode;

    protected FileTreeNode Node => _info.Node;

    protected FileTreeNode PathMatchingNode => _info.PathMatchingNode;
}
