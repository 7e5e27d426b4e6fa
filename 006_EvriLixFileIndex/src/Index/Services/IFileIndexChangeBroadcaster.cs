/*
 * Declares filter setup by mount path, path and file name, and conditional broadcasting of index
 * changes.
 */
using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Index.Services
{
    public interface IFileIndexChangeBroadcaster
    {
        void SetupFilters(string mountPath, string pathFilter, string fileNameFilter);

        void BroadcastIfObserved(FileIndexChanges fileIndexChanges);
    }
}
