/*
 * Declares asynchronous handlers for created, renamed, moved, changed and deleted files, each
 * receiving its paths as an AlignedPathInfo.
 */
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Abstract.Internal
{
    public interface IIndexManagerFileCacheEventProvider
    {
        Task HandleFilesCreated(AlignedPathInfo alignedPathInfo);
        Task HandleFilesRenamed(AlignedPathInfo alignedPathInfo);
        Task HandleFilesMoved(AlignedPathInfo alignedPathInfo);
        Task HandleFilesChanged(AlignedPathInfo alignedPathInfo);
        Task HandleFilesDeleted(AlignedPathInfo alignedPathInfo);       
    }
}
