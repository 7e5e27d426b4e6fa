/*
 * Turns trash-bin index records into TrashBinItem entries. Every name and path slot holds the
 * record's NameWithExtension, and no file-structure item is given. Locker, type, size, date and
 * placeholder data are copied from the record. The display path and the days remaining before
 * removal are derived from the record and the current user's retention period.
 */
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Models;
using EvriLix.Data.FileIndex;
using EvriLix.FileExplorer.ViewModels;
using System;
using System.IO;

namespace EvriLix.Services.LockerContents.Factory
{
    public class TrashBinItemFactory : ITrashBinItemFactory
    {
        private readonly ICurrentUser _currentUser;

        public TrashBinItemFactory(ICurrentUser currentUser)
        {
            _currentUser = currentUser;
        }

        public FileExplorerItem CreateItem(IndexFile indexFile, string rootPath)
        {
            var itemName = new ExplorerItemName(indexFile.NameWithExtension, indexFile.NameWithExtension, indexFile.NameWithExtension, false);
            var itemPaths = new ExplorerItemPaths(indexFile.NameWithExtension, indexFile.NameWithExtension);
            
            return new TrashBinItem(itemName, itemPaths, null, string.Empty, false, indexFile.CloudId)
            {
                ParentLockerName = indexFile.ParentLockerName,
                ItemType = indexFile.ItemType,
                DaysRemaining = GetDaysRemaining(indexFile),
                PathWithLockerName = GetRelativePath(indexFile),
                IsPlaceholder = indexFile.IsPlaceholder,
                SizeInBytes = indexFile.SizeInBytes,
                DateModified = indexFile.DateModified,
                ParentLockerId = indexFile.ParentLockerId
            };
        }

        private string GetRelativePath(IndexFile file)
        {
            // Cuts the trailing NameWithExtension from RelativePath, trims separators, and joins
            // the rest to the locker name; a null RelativePath gives just the locker name.
            // Example: locker "Docs", RelativePath "a\b\c.txt" and name "c.txt" give "a\b\",
            // trimmed to "a\b", then combined into "Docs\a\b".
            return Path.Combine(file.ParentLockerName, file.RelativePath?.Substring(0, file.RelativePath.Length - file.NameWithExtension.Length).Trim('\\', '/') ?? string.Empty);
        }

        private string GetDaysRemaining(IndexFile indexFile)
        {
            // Returns an empty string when there is no date, no current user, or a retention
            // period of zero.
            if (indexFile.DateModified is null || (_currentUser?.User?.TrashBinRetentionPeriod ?? 0) == 0)
            {
                return string.Empty;
            }

            // Adds the retention days to DateModified and subtracts today's midnight; Days drops
            // the partial day. Example: a 30-day retention and a modification at noon ten days ago
            // leave 20 days and 12 hours, shown as "20". Expired items give negative values.
            return ((indexFile.DateModified + TimeSpan.FromDays(_currentUser.User.TrashBinRetentionPeriod)) - DateTime.Today)?.Days.ToString();
        }
    }
}
