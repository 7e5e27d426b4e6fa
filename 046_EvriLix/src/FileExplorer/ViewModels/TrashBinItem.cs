using System;
using EvriLix.Data.FileIndex;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Data.Client.Models;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// An entry of the trash bin list: a deleted item, its locker and path, and the days it is
    /// kept before it is gone for good.
    /// </summary>
    public class TrashBinItem : FileExplorerItem
    {
        public TrashBinItem(
            ExplorerItemName itemName,
            ExplorerItemPaths itemPaths,
            FileStructureItem fsItem,
            string typeDescription,
            bool isReadOnly,
            Guid cloudId)
            : base(itemName, itemPaths, fsItem, typeDescription, isReadOnly)
        {
            InternalSetCloudId(cloudId);
        }

        public IndexItemType ItemType { get; set; }

        public string DaysRemaining { get; set; }

        public string PathWithLockerName { get; set; }
    }
}
