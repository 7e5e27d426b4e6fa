/*
 * Tree folder that keeps its child folders and leaves in internal lists and exposes them publicly
 * only as arrays. Children merges both lists through TreeItemHelper.
 */
using System.Collections.Generic;
using System.Linq;
using EvriLix.FileIndex.Internal.Helpers;

namespace EvriLix.FileIndex.Models
{
    public class LockerTreeNode : LockerTreeItem
    {
        public override LockerTreeItemType Type => LockerTreeItemType.Node;
        internal List<LockerTreeNode> ChildNodes { get; set; } = new List<LockerTreeNode>();
        internal List<LockerTreeLeaf> ChildLeaves { get; set; } = new List<LockerTreeLeaf>();

        /// <summary>
        /// Each read copies the list into a new array, so edits made to the returned array never
        /// reach the node.
        /// </summary>
        public LockerTreeNode[] Nodes => ChildNodes.ToArray();
        public LockerTreeLeaf[] Leaves => ChildLeaves.ToArray();
        public LockerTreeItem[] Children => TreeItemHelper.ConcatChildren(ChildNodes, ChildLeaves);
    }
}
