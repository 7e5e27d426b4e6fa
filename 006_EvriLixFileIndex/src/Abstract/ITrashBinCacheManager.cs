using System;
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.FileIndex.Abstract
{
    /// <summary>
    /// Trash Bin index. It is keyed by locker id, so each locker's contents can be repopulated or
    /// removed separately. PopulateIndexFromTrashBinContents clears the index before filling it, so
    /// it replaces existing content rather than merging. AddPlaceholderIfNotPresent only adds an
    /// entry when the Trash Bin has none, so calling it repeatedly does not create duplicates.
    /// </summary>
    public interface ITrashBinCacheManager
    {
        /// <summary>
        /// List the full content tree of the Trash. Used mostly for reading the locker `name` from the data.
        /// </summary>
        IndexFile[] ListAll();

        /// <summary>
        /// Clears the trash index and populates it with a given collection of Locker metadata, with
        /// relative paths like <c>2e88b216-b32c-4e2f-9e83-9ad60207d854>data.nlenc</c>.
        /// </summary>
        /// <param name="lockerId">Locker id.</param>
        /// <param name="treeMetadataNodes">List of basic metadata to populate the file tree.</param>
        Task PopulateIndexFromTrashBinContents(Guid lockerId, RalveRiaTreeMetadataNodeInfo[] treeMetadataNodes);

        /// <summary>
        /// Removes the locker and all its children (files and folders) from the index, based on relative path.
        /// </summary>
        /// <param name="lockerId">The locker that is to be removed.</param>
        Task RemoveLockerChildren(Guid lockerId);

        /// <summary>
        /// Removes an item from the index cache based on the cloudId.
        /// </summary>
        /// <param name="cloudId">The id to be removed.</param>
        void RemoveItem(Guid cloudId);

        /// <summary>
        /// Adds a placeholder entry to an empty Trash Bin if it doesn't exist.
        /// </summary>
        Task AddPlaceholderIfNotPresent(Guid lockerId);

        /// <summary>
        /// Situational use of FindItemByPath. Do Not Use This! Only in excepetional cases where you need fakePaths!
        /// </summary>
        /// <param name="path">Path to find.</param>
        IndexFile FindItemByPath(string path);

        /// <summary>
        /// Gets the total amount of bytes that the files take in cache.
        /// </summary>
        Task<long> GetTotalTreeSize();
    }
}
