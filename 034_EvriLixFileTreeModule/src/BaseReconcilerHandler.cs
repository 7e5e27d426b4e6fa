/*
 * Abstract base for per-file reconciliation handlers. Subclasses implement Reconcile, which
 * receives the pass-wide ReconciliationState and returns a ReconcilerHandlerResult. The protected
 * properties forward to the current ReconciledFileInfo. Because UpdateInfo replaces that info, one
 * handler instance can be reused for another file.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

#nullable enable

internal abstract class BaseReconcilerHandler : IReconcilerHandler
{
    private ReconciledFileInfo _info;

    protected BaseReconcilerHandler(ReconciledFileInfo info)
    {
        _info = info;
    }

    public abstract ReconcilerAction Action { get; }

    public abstract Task<ReconcilerHandlerResult> Reconcile(
        string path,
        ReconciliationState reconciliationState
    );

    protected bool IsDirectory => _info.IsDirectory;

    protected BasicPlaceholderInfo<FileIdentity> PlaceholderInfo =>
        _info.PlaceholderInfo;

    protected bool IsInSync => _info.IsInSync;

    protected FileTreeNode Node => _info.Node;

    [MemberNotNullWhen(true, nameof(PathMatchingNode))]
    protected FileTreeNode PathMatchingNode => _info.PathMatchingNode;

    protected long RemoteModTime => _info.RemoteModTime;

    protected bool IsModifiedOnRemote => _info.IsModifiedOnRemote;

    protected bool FileTreeLastModifiedOnThisMachine =>
        _info.FileTreeLastModifiedOnThisMachine;

    protected bool IsMissingFromCloudStorage => _info.IsMissingFromCloudStorage;

    /// <summary>
    /// Every protected property reads _info on each access, so values seen after this call come
    /// from the new info.
    /// </summary>
    public void UpdateInfo(ReconciledFileInfo info)
    {
        _info = info;
    }
}
