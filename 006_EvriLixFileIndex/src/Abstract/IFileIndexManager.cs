/*
 * Defines an asynchronous contract for listing a locker's indexed files under a relative path,
 * with a depth and a filter, and for subscribing to or unsubscribing from a path.
 */
using System.Threading.Tasks;

using EvriLix.Data.FileIndex;
using EvriLix.Data.Lockers;

namespace EvriLix.FileIndex.Abstract
{
    public interface IFileIndexManager
    {
        Task<IndexFile[]> GetLockerContents(Locker locker, string relativePath, int recursionDepth, string filter);

        Task Subscribe(Locker locker, string path);

        Task Unsubscribe(Locker locker, string path);
    }
}
