using System;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Shared.Extensions;

public static class FileTreeNodeExtensions
{
    /// <summary>
    /// Enumerates the node and all of its descendants using depth-first search.
    /// </summary>
    public static IEnumerable<FileTreeNode> EnumerateDescendants(this FileTreeNode node)
    {
        ArgumentNullException.ThrowIfNull(node);

        // The node itself comes first, then each child subtree in turn, each child before its own
        // descendants. The sequence is lazy, so the tree is walked only as it is enumerated.
        return EnumerateDescendants(node.Children.Values)
            .Prepend(node);
    }

    /// <summary>
    /// Enumerates all of the ancestors above the node starting from the direct parent node and going up the tree to the root.
    /// </summary>
    public static IEnumerable<FileTreeNode> EnumerateAncestors(this FileTreeNode node)
    {
        ArgumentNullException.ThrowIfNull(node);

        var currentNode = node.Parent;
        while (currentNode is not null)
        {
            yield return currentNode;
            currentNode = currentNode.Parent;
        }
    }

    /// <summary>
    /// Computes the depth of a node by counting the number of ancestors it has.
    /// Assumes that the root node is at depth 0.
    /// </summary>
    public static int GetDepth(this FileTreeNode node)
    {
        ArgumentNullException.ThrowIfNull(node);

        var currentNode = node;
        var depth = 0;

        // The root is the only node with a null Parent, so it gets depth 0 and a direct child
        // depth 1.
        while (currentNode.Parent != null)
        {
            ++depth;
            currentNode = currentNode.Parent;
        }

        return depth;
    }

    /// <summary>
    /// Checks if this node is an ancestor of a checked node.
    /// </summary>
    /// <param name="node">The node which is checked if its an ancestor.</param>
    /// <param name="checkedNode">The node which is being checked.</param>
    public static bool IsAncestorOf(this FileTreeNode node, FileTreeNode checkedNode)
    {
        // Nodes are compared by Id, not by reference. The walk stops at the first ancestor whose
        // Id is null, and a node is never its own ancestor.
        while (checkedNode.Parent?.Id is {} _)
        {
            if (checkedNode.Parent.Id == node.Id)
                return true;
            checkedNode = checkedNode.Parent!;
        }
        return false;
    }

    /// <summary>
    /// Checks if the node is a descendant of <paramref name="checkedNode"/>.
    /// </summary>
    /// <param name="node">The node which is checked if its a descendant.</param>
    /// <param name="checkedNode">The node which is being checked.</param>
    public static bool IsDescendantOf(this FileTreeNode node, FileTreeNode checkedNode)
    {
        // Same check with the roles swapped: node is a descendant when checkedNode appears among
        // its ancestors.
        return checkedNode.IsAncestorOf(node);
    }

    #region Private static functions
    internal static IEnumerable<FileTreeNode> EnumerateDescendants(IEnumerable<FileTreeNode> nodes)
    {
        // Recurses once per tree level, so very deep trees nest enumerators just as deeply.
        return nodes.SelectMany(n => EnumerateDescendants(n.Children.Values).Prepend(n));
    }
    #endregion
}
