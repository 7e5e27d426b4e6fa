/*
 * Forwards file-index change sets to the update handler after trimming them to one observed mount
 * path, folder filter and file-name filter. SetupFilters stores those three values.
 * BroadcastIfObserved then drops change sets for other mounts, passes each of the added, updated
 * and removed lists through IFileIndexFilter, and calls the handler only when a file remains.
 * Until SetupFilters runs, the observed mount path is null, so only change sets whose MountPath is
 * also null get through.
 */
using System.Linq;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Services.Abstract;

namespace EvriLix.FileIndex.Index.Services
{
    public class FileIndexChangeBroadcaster : IFileIndexChangeBroadcaster
    {
        private readonly IFileIndexUpdateHandler _fileIndexUpdateHandler;
        private readonly IFileIndexFilter _fileIndexFilter;
        private string _observedMountPath;
        private string _observedPath;
        private string _observedFileNameFilter;

        public FileIndexChangeBroadcaster(IFileIndexUpdateHandler fileIndexUpdateHandler, IFileIndexFilter fileIndexFilter)
        {
            _fileIndexUpdateHandler = fileIndexUpdateHandler;
            _fileIndexFilter = fileIndexFilter;
        }

        public void SetupFilters(string mountPath, string pathFilter, string fileNameFilter)
        {
            _observedMountPath = mountPath;
            _observedPath = pathFilter;
            _observedFileNameFilter = fileNameFilter;
        }

        public void BroadcastIfObserved(FileIndexChanges fileIndexChanges)
        {
            // The string != operator compares mount paths ordinally and with case, so two
            // spellings of the same folder that differ only in case do not match.
            if (fileIndexChanges.MountPath != _observedMountPath) return;

            var filteredAddedFiles = fileIndexChanges.AddedFiles.Where(IsObservedFile).ToArray();
            var filteredUpdatedFiles = fileIndexChanges.UpdatedFiles.Where(IsObservedFile).ToArray();
            var filteredRemovedFiles = fileIndexChanges.RemovedFiles.Where(IsObservedFile).ToArray();

            // An empty result is never sent, so the handler only receives change sets that contain
            // at least one matching file.
            if (filteredAddedFiles.Any() || filteredUpdatedFiles.Any() || filteredRemovedFiles.Any())
            {
                var filteredFileIndexChanges = new FileIndexChanges
                {
                    MountPath = fileIndexChanges.MountPath,
                    AddedFiles = filteredAddedFiles,
                    UpdatedFiles = filteredUpdatedFiles,
                    RemovedFiles = filteredRemovedFiles
                };
                _fileIndexUpdateHandler.FilesChanged(filteredFileIndexChanges);
            }
        }

        private bool IsObservedFile(IndexFile file) => _fileIndexFilter.MatchesDesiredFilter(file, _observedPath, _observedFileNameFilter);
    }
}
