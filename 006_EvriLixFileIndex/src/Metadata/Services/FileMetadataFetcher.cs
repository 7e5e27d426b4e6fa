/*
 * Updates an index entry's size and modification date in place by reading them from the file
 * system at the entry's relative path under the given mount path.
 */
using EvriLix.Data.FileIndex;
using EvriLix.FileSystem.Shared.Services.FileMetadataService;
using EvriLix.SystemBase;

namespace EvriLix.FileIndex.Metadata.Services
{
    public class FileMetadataFetcher : IFileMetadataFetcher
    {
        private readonly IFileMetadataService _fileMetadataService;

        public FileMetadataFetcher(IFileMetadataService fileMetadataService)
        {
            _fileMetadataService = fileMetadataService;
        }

        public void RefreshMetadataFromFileSystem(IndexFile file, string mountPath)
        {
            var folderPath = IO.PathCombine(mountPath, file.RelativePath);
            // The flag tells the metadata service whether the path is a file; folders and any
            // other item type pass false.
            var fileSize = _fileMetadataService.GetFileSize(folderPath, file.ItemType == IndexItemType.File);
            var modifiedDate = _fileMetadataService.GetFileModifiedDate(folderPath);

            file.SizeInBytes = fileSize;
            file.DateModified = modifiedDate;
        }
    }
}
