/*
 * Picks the leaf or node conversion by the item's runtime type, so callers holding only the base
 * tree type can get an index file or a status change without casting.
 */
using System;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Internal.Extensions {
    /// <summary>
    ///     Contains extension methods used for <see cref="LockerTreeItem" />.
    /// </summary>
    internal static class LockerTreeItemExtensions {
        public static IndexFile ConvertToIndexFile(this LockerTreeItem treeItem) {
            // Leaves are matched before nodes; any other subtype, or a null item (which matches
            // neither type pattern), ends in ArgumentOutOfRangeException.
            switch (treeItem) {
                case LockerTreeLeaf leaf:
                    return leaf.ConvertToIndexFile();
                case LockerTreeNode node:
                    return node.ConvertToIndexFile();
                default:
                    throw new ArgumentOutOfRangeException(nameof(treeItem));
            }
        }

        public static FileStatusChange ExtractFileStatusChange(this LockerTreeItem treeItem) {
            switch (treeItem) {
                case LockerTreeLeaf leaf:
                    return leaf.ExtractFileStatusChange();
                case LockerTreeNode node:
                    return node.ExtractFileStatusChange();
                default:
                    throw new ArgumentOutOfRangeException(nameof(treeItem));
            }
        }
    }
}
