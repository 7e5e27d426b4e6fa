/*
 * Declares the asynchronous entry points through which create, change, rename, move and delete
 * events for single paths reach aggregation.
 */
using System.Threading.Tasks;

namespace EvriLix.FileIndex.Abstract.Internal
{
    public interface IFileSystemEventAggregator
    {
        Task ItemCreated(string path);

        Task ItemChanged(string path);

        Task ItemRenamed(string oldPath, string newPath);

        Task ItemMoved(string oldPath, string newPath);

        Task ItemDeleted(string oldPath);
    }
}
