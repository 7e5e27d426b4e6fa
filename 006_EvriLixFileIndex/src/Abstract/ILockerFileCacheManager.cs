/*
 * Defines the cache of one locker's file index. The cache starts empty or is loaded from a saved
 * index, then is filled from locker contents and queried by path. It is updated with file, icon
 * and status changes and saved back to disk.
 */
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.FileIndex.Abstract
{
    public interface ILockerFileCacheManager
    {
        void InitializeNew();
        
        Task LoadIndexFromCache();
        Task SaveIndexToFile();

        IndexFile? FindItemByPath(string path);
        IndexFile[] ListItemsOnPath(string path);
        IndexFile[] ListItemsOnPathRecursively(string path, int recursionDepth);
        Task<long> GetTotalTreeSize();

        /// <summary>
        /// The two overloads differ only in the type of listing they read; both receive the locker
        /// status used when building the new tree.
        /// </summary>
        Task PopulateIndexFromLockerContents(IndexFile[] lockerContents, LockerStatus lockerStatus);
        Task PopulateIndexFromLockerContents(RalveRiaFileInfo[] lockerContents, LockerStatus lockerStatus);

        Task ProcessIndexChanges(LockerFileChanges changes);
        Task<IndexFile[]> ProcessFileIconChanges(FileIconChanges[] fileIconChanges);

        Task SetInitialFileStatus();
        Task<FileStatusChange[]> HandleFileStatusChanges(
            RalveRiaFileInfo[] files,
            LockerStatus lockerStatus
        );
    }
}
