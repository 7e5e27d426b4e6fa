using System.Collections.Generic;
using System.Threading.Tasks;

using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Index
{
    public interface IFileIndexManager
    {
        /// <summary>
        /// Combined index with local and cloud files
        /// </summary>
        IEnumerable<IndexFile> ObserveLockerFiles(string mountPath, string pathFilter, string fileNameFilter);

        /// <summary>
        /// Use without await to return immediately, otherwise it will await the underlying file indexing operation
        /// </summary>
        Task CreateIndex(IEnumerable<IndexFile> files, string mountPath, string lockerPath);

        /// <summary>
        /// An added path that is already indexed is left as it is.
        /// </summary>
        Task AddLocalFile(string mountPath, IndexFile addedFile);

        Task UpdateLocalFile(string mountPath, IndexFile updatedFile);

        /// <summary>
        /// Takes the path within the locker, not the full path; unknown paths are ignored.
        /// </summary>
        Task RemoveLocalFile(string mountPath, string pathWithinLocker);

        /// <summary>
        /// Indexed locker files
        /// </summary>
        Dictionary<string, IndexFile> GetCurrentIndex();

        /// <summary>
        /// Call only after CreateIndex, which creates the cancellation source this cancels.
        /// </summary>
        void ClearIndex();
    }
}
