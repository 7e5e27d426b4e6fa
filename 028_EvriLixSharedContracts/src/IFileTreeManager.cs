/*
 * Holds the loaded file tree, both as a root node and as nodes keyed by Guid, and resolves paths
 * to nodes.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IFileTreeManager
{
    FileTreeNode FileTree { get; }

    IDictionary<Guid, FileTreeNode> FileTreeNodes { get; }

    Task LoadTree();

    FileTreeDirectory GetLockerNode(string path);

    /// <summary>
    /// The Try variants signal no match by returning false instead of a node.
    /// </summary>
    bool TryGetLockerNode(string path, [NotNullWhen(true)] out FileTreeDirectory node);

    FileTreeNode GetNodeWithPath(string path);

    bool TryGetNodeWithPath(string path, [NotNullWhen(true)] out FileTreeNode node);

    Dictionary<Guid, FileTreeNode> DeepCloneTree();
}
