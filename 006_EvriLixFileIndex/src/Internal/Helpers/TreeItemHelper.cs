using System.Collections.Generic;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Internal.Helpers {
    /// <summary>
    /// Contains methods that help resolve Trees problems.
    /// </summary>
    public static class TreeItemHelper {
        /// <summary>
        /// Takes one list of <see cref="LockerTreeNode"/>'s and <see cref="LockerTreeLeaf"/>'s and concatenates them into one.
        /// </summary>
        /// <param name="nodes">List of <see cref="LockerTreeNode"/>'s to copy to the start of the new array.</param>
        /// <param name="leaves">List of <see cref="LockerTreeLeaf"/>'s to copy to the end of the new array.</param>
        /// <returns>New array of <see cref="LockerTreeItem"/>'s, containing all items from the provided lists.</returns>
        public static LockerTreeItem[] ConcatChildren(
            List<LockerTreeNode> nodes,
            List<LockerTreeLeaf> leaves
        ) => ConcatChildren(
            nodes.ToArray(),
            leaves.ToArray()
        );

        /// <summary>
        /// Takes one array of <see cref="LockerTreeNode"/>'s and one array of <see cref="LockerTreeLeaf"/>'s and concatenates them into one.
        /// </summary>
        /// <param name="nodes">List of <see cref="LockerTreeNode"/>'s to copy to the start of the new array.</param>
        /// <param name="leaves">List of <see cref="LockerTreeLeaf"/>'s to copy to the end of the new array.</param>
        /// <returns>New array of <see cref="LockerTreeItem"/>'s, containing all items from the provided arrays.</returns>
        public static LockerTreeItem[] ConcatChildren(
            LockerTreeNode[] nodes,
            LockerTreeLeaf[] leaves
        ) {
            // Nodes fill the front of the result and leaves follow from index len1, so all folders
            // come before all files. Example: 2 nodes and 3 leaves give a 5-item array with leaves
            // at 2..4.
            var len1 = nodes.Length;
            var len2 = leaves.Length;
            var result = new LockerTreeItem[len1 + len2];

            // Copy nodes
            System.Array.Copy(nodes, 0, result, 0, len1);

            // Copy leaves
            System.Array.Copy(leaves, 0, result, len1, len2);

            // Array.Copy throws on a null array, so both inputs must be non-null; empty arrays
            // just give a shorter result.
            return result;
        }
    }
}
