/*
 * Immutable node for displaying a remote Node in a tree, built bottom-up from children that are
 * already built. It carries a journal brush, a mounted-root flag with its display suffix, an
 * optional marked reference and any failure captured while the node was built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public sealed class RemoteTreeItemViewModel
{
    internal RemoteTreeItemViewModel(Node node, IEnumerable<RemoteTreeItemViewModel> children, Brush journalBrush, bool isMountedRoot, NodeReference? markedReference, Exception? exception = null)
    {
        this.Node = node;
        this.JournalBrush = journalBrush;
        this.IsMountedRoot = isMountedRoot;
        // The suffix is fixed at construction, so it always matches IsMountedRoot; nodes that are
        // not roots get an empty string.
        this.MountSuffix = isMountedRoot ? " (mounted root)" : string.Empty;
        this.Children = new ObservableCollection<RemoteTreeItemViewModel>(children);
        this.MarkedReference = markedReference;
        this.Failure = exception;
    }

    public Node Node { get; }
    public ObservableCollection<RemoteTreeItemViewModel> Children { get; }
    public Brush JournalBrush { get; }
    public bool IsMountedRoot { get; }
    public string MountSuffix { get; }
    public NodeReference? MarkedReference { get; }
    public Exception? Failure { get; }
}
