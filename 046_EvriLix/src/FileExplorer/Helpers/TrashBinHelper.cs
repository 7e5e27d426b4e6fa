/*
 * Turns trash-bin selections into the data shown for them, and builds restore and hard-delete
 * requests. GetSelectionMessage has three cases. A null or empty selection gives a count of zero
 * and no other fields. Several items give a combined size with a generic header and icon. Exactly
 * one item copies its own name, locker path, size, type and days remaining. Both request builders
 * map each item's ParentLockerId and CloudId into one request.
 */
using System.Collections.Generic;
using System.Linq;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.SharedResources.Properties;
using EvriLix.SystemBase.Extensions;

namespace EvriLix.FileExplorer.Helpers
{
    public static class TrashBinHelper
    {
        public static TrashBinItemSelectionChangedMessage GetSelectionMessage(TrashBinItem[] selectedItems)
        {
            if (selectedItems == null || selectedItems.Any() == false)
            {
                return new TrashBinItemSelectionChangedMessage
                {
                    SelectedItemsCount = 0
                };
            }

            // Example: three items of 1, 2 and 3 bytes give the header "3 items" and a
            // SizeAsString formatted from 6 bytes. Per-item fields such as DaysRemaining and
            // ItemType stay unset.
            if (selectedItems.Length > 1)
            {
                return new TrashBinItemSelectionChangedMessage
                {
                    SizeAsString = selectedItems.Sum(x => x.SizeInBytes).FormatBytes(),
                    SelectionHeader = $"{selectedItems.Length} items",
                    SelectedItemsCount = selectedItems.Length,
                    SelectionImage = SharedResources.Properties.Resources.multipleFilesIcon.ToImageSource(),
                };
            }
            
            // Exactly one item remains here. Folders get the large empty-folder icon and every
            // other type gets the large file icon.
            var item = selectedItems.First();
            
            return new TrashBinItemSelectionChangedMessage
            {
                SelectedItemsCount = 1,
                DaysRemaining = item.DaysRemaining,
                SelectionHeader = item.Name,
                SelectionSubHeader = item.PathWithLockerName,
                SizeAsString = item.ItemSize,
                ItemType = item.ItemType,
                SelectionImage = item.ItemType == IndexItemType.Folder ? SharedResources.Properties.Resources.FolderEmptyLarge.ToImageSource() : SharedResources.Properties.Resources.fileIcoBig.ToImageSource(),
            };
        }
        
        public static RestoreFilesRequest[] GetTrashBinItemsRequest(IReadOnlyCollection<FileExplorerItem> items)
        {
            // Each item becomes one restore request from its parent locker and cloud id.
            // GetDeleteRequest below builds hard-delete requests from the same two fields.
            return items.SelectToArray(x => new RestoreFilesRequest
            {
                ParentId = x.ParentLockerId,
                FileId = x.CloudId
            });
        }
        
        public static HardDeleteFilesRequest[] GetDeleteRequest(IReadOnlyCollection<FileExplorerItem> items)
        {
            return items.SelectToArray(x => new HardDeleteFilesRequest
            {
                ParentId = x.ParentLockerId,
                FileId = x.CloudId
            });
        }
    }
}
