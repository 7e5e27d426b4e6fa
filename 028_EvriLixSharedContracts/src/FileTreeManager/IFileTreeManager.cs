/*
 * Holds the loaded file tree both as a root node and as nodes keyed by Guid, and looks up any node
 * or a locker directory by path. Each lookup has a Get form and a Try form; the Try form's out
 * value is non-null when it returns true.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Shared.Contracts.FileTreeManager;

public interface IFileTreeManager
{
    FileTreeNode FileTree { get; }

    IDictionary<Guid, FileTreeNode> FileTreeNodes { get; }

    Task LoadTree();

    FileTreeDirectory GetLockerNode(string path);

    bool TryGetLockerNode(string path, [NotNullWhen(true)] out FileTreeDirectory node);

    FileTreeNode GetNodeWithPath(string path);

    bool TryGetNodeWithPath(string path, [NotNullWhen(true)] out FileTreeNode node);

    Dictionary<Guid, FileTreeNode> DeepCloneTree();
}
