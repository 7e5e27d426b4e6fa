namespace EvriLix.FileIndex.Models
{
    /// <summary>
    /// Types of items that could be present in a ILockerTreeItem structure.
    /// </summary>
    public enum LockerTreeItemType
    {
        /// <summary>
        /// Leaf is a file entry. Node is a folder that contains other items.
        /// </summary>
        Leaf,
        Node
    }
}
