using System;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

public static class FileTreeNodeExtensions
{
    /// <summary>
    /// Enumerates all descendants (children and their children)
    /// </summary>
    public static IEnumerable<FileTreeNode> EnumerateDescendants(this FileTreeNode node)
    {
        ArgumentNullException.ThrowIfNull(node);

        static IEnumerable<FileTreeNode> GetAllDescendants(IEnumerable<FileTreeNode> nodes)
        {
            // Pre-order, depth first: each node comes before its own subtree, and siblings keep
            // the order of Children.Values; it is lazy and recursive, so a very deep tree nests
            // one enumerator per level.
            return nodes.SelectMany(n => GetAllDescendants(n.Children.Values).Prepend(n));
        }

        // The starting node itself is not included; a leaf yields an empty sequence.
        return GetAllDescendants(node.Children.Values);
    }

    /// <summary>
    /// Enumerates all ancestors (parent and his parents)
    /// </summary>
    public static IEnumerable<FileTreeNode> EnumerateAncestors(this FileTreeNode node)
    {
        ArgumentNullException.ThrowIfNull(node);

        // Starts at the parent, so the node itself is never yielded; a root yields nothing.
        var currentNode = node.Parent;

        while (currentNode != null)
        {
            yield return currentNode;
            currentNode = currentNode.Parent;
        }
    }

    /// <summary>
    /// Depth of a node
    /// </summary>
    public static int GetDepth(this FileTreeNode node)
    {
        ArgumentNullException.ThrowIfNull(node);

        var currentNode = node;
        var depth = 0;

        // Counts parent links, so a root has depth 0 and its children depth 1.
        while (currentNode.Parent != null)
        {
            depth++;
            currentNode = currentNode.Parent;
        }

        return depth;
    }

    /// <summary>
    /// Checks if a node is an ancestor of another node.
    /// </summary>
    public static bool IsAncestorOf(this FileTreeNode node, FileTreeNode? checkedNode)
    {
        // Compares by Id rather than by reference, so a copy of an ancestor with the same Id still
        // matches; a null checkedNode returns false.
        while (checkedNode?.Parent?.Id is not null)
        {
            if (checkedNode.Parent.Id == node.Id)
            {
                return true;
            }

            checkedNode = checkedNode.Parent;
        }

        return false;
    }

    /// <summary>
    /// Checks if a node is a descendant of another node.
    /// </summary>
    public static bool IsDescendantOf(this FileTreeNode node, FileTreeNode? checkedNode)
    {
        // Reverses the roles; a null checkedNode returns false.
        return checkedNode is not null && checkedNode.IsAncestorOf(node);
    }
}
