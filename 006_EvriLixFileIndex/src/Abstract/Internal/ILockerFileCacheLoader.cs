/*
 * Declares how a locker tree is obtained, either empty, built from cache items, or read from a
 * file, and how a tree is written back to a file.
 */
using System.Threading.Tasks;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Abstract.Internal
{
    public interface ILockerFileCacheLoader
    {
        /// <summary>
        /// Returns an empty LockerFileTree.
        /// </summary>
        ILockerFileTree LoadEmptyFileTree();

        Task<ILockerFileTree> LoadTreeFromItemArray(LockerCacheItem[] items);
        Task<ILockerFileTree> LoadTreeFromFile(string filePath);
        Task SaveTreeToFile(ILockerFileTree lockerFileTree, string filePath);
    }
}
