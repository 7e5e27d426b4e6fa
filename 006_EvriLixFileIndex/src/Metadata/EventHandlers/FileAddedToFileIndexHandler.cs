/*
 * MediatR handler that reacts to FileAddedToFileIndex by refreshing the added file's metadata
 * through IFileMetadataRefresher and passing the cancellation token along. Unless the refresh is
 * cancelled, the refresher then publishes FileIndexMetadataRefreshed and broadcasts the file as
 * updated.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.FileIndex.Index.Events;
using EvriLix.FileIndex.Metadata.Services;

namespace EvriLix.FileIndex.Metadata.EventHandlers
{
    public class FileAddedToFileIndexHandler : INotificationHandler<FileAddedToFileIndex>
    {
        private readonly IFileMetadataRefresher _fileMetadataRefresher;

        public FileAddedToFileIndexHandler(IFileMetadataRefresher fileMetadataRefresher)
        {
            _fileMetadataRefresher = fileMetadataRefresher;
        }

        public async Task Handle(FileAddedToFileIndex notification, CancellationToken cancellationToken)
        {
            await _fileMetadataRefresher.RefreshMetadata(notification.File, notification.MountPath, cancellationToken);
        }
    }
}
