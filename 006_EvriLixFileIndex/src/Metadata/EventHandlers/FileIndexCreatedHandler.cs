/*
 * Merges stored metadata into the fresh in-memory index after FileIndexCreated. Files found in the
 * persisted index get their cloud id, size and modification date copied over, and are broadcast
 * together as updated. The rest are handed to the metadata refresher. Cancellation is checked
 * before loading and on every file, so a cleared index stops the merge without broadcasting.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Index;
using EvriLix.FileIndex.Index.Events;
using EvriLix.FileIndex.Index.Services;
using EvriLix.FileIndex.Metadata.Services;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileIndex.Metadata.EventHandlers
{
    public class FileIndexCreatedHandler : INotificationHandler<FileIndexCreated>
    {
        private readonly IMelranexLogger _logger;
        private readonly IFileMetadataRefresher _fileMetadataRefresher;
        private readonly FileIndexChangeBroadcaster _fileIndexChangeBroadcaster;
        private readonly IIndexDataService _indexDataService;
        private readonly IFileIndexManager _fileIndexManager;

        public FileIndexCreatedHandler(
            IFileMetadataRefresher fileMetadataRefresher,
            FileIndexChangeBroadcaster fileIndexChangeBroadcaster,
            IIndexDataService indexDataService,
            IFileIndexManager fileIndexManager)
        {
            _fileMetadataRefresher = fileMetadataRefresher;
            _fileIndexChangeBroadcaster = fileIndexChangeBroadcaster;
            _indexDataService = indexDataService;
            _fileIndexManager = fileIndexManager;
        }

        public async Task Handle(FileIndexCreated notification, CancellationToken cancellationToken)
        {
            string mountPath = notification.MountPath;
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Returns an empty dictionary when no key pair is loaded or reading fails; in that
            // case every file goes to the refresher.
            var indexContent = _indexDataService.Load();

            var publish = new System.Collections.Generic.List<IndexFile>();
            var noPublish = new System.Collections.Generic.List<IndexFile>();

            // difference index & content
            var currentIndex = _fileIndexManager.GetCurrentIndex();
            // Iterates a copy returned by GetCurrentIndex, so concurrent adds and removes in the
            // manager do not disturb the loop.
            foreach (var item in currentIndex)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Same value as item.Value. It is looked up in the stored data by the manager's
                // relative-path key, against the keys Load builds from the stored parent path and
                // file name.
                var file = currentIndex[item.Key];

                // null if file is not in index
                if (!indexContent.TryGetValue(item.Key, out var indexFile))
                {
                    noPublish.Add(file);
                }
                else
                {
                    // A stored CloudId that does not parse as a Guid becomes Guid.Empty.
                    file.CloudId = System.Guid.TryParse(indexFile.CloudId, out var cloudId) ? cloudId : System.Guid.Empty;
                    file.SizeInBytes = indexFile.SizeInBytes;
                    file.DateModified = indexFile.ModifiedDate;

                    publish.Add(file);
                }
            }

            // Broadcast even when no file matched, with an empty UpdatedFiles array.
            _fileIndexChangeBroadcaster.BroadcastIfObserved(new FileIndexChanges
            {
                MountPath = mountPath,
                UpdatedFiles = publish.ToArray(),
            });

            await _fileMetadataRefresher.RefreshMetadata(noPublish, mountPath, cancellationToken);
        }
    }
}
