using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Models;
using System;
using System.Threading.Tasks;

namespace EvriLix.FileIndex.Internal.Helpers
{
    internal static class LockerTreeHelper
    {
        public static async Task<long> RecalculateTreeNodeSizes(ILockerFileTree lockerFileTree)
        {
            long totalLockerSize = 0;
            // Each node's size is the sum of its leaves plus the stored sizes of its child nodes.
            // This is correct only if ExecuteActionOnNodes visits children before parents.
            await lockerFileTree.ExecuteActionOnNodes(node =>
            {
                long cumulativeNodeSize = 0;

                foreach (var leaf in node.Leaves)
                {
                    cumulativeNodeSize += leaf.SizeInBytes;
                }
                foreach (LockerTreeNode childNode in node.Nodes)
                {
                    cumulativeNodeSize += childNode.SizeInBytes;
                }

                node.SizeInBytes = cumulativeNodeSize;
                // Children are visited before parents, so the last node visited is the root and
                // its sum already includes all nested sizes.
                totalLockerSize = cumulativeNodeSize;
            });

            return totalLockerSize;
        }
    }
}
