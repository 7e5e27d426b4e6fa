/*
 * Persists the whole current index after a metadata refresh, unless the notification's token is
 * already cancelled.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Index;
using EvriLix.FileIndex.Metadata.Events;
using EvriLix.FileIndex.Metadata.Services;

namespace EvriLix.FileIndex.Metadata.EventHandlers
{
    public class FileIndexMetadataRefreshedHandler : INotificationHandler<FileIndexMetadataRefreshed>
    {
        private readonly IIndexDataService _indexDataService;
        private readonly IFileIndexManager _fileIndexManager;

        public FileIndexMetadataRefreshedHandler
        (
            IIndexDataService indexDataService,
            IFileIndexManager fileIndexManager
        )
        {
            _indexDataService = indexDataService;
            _fileIndexManager = fileIndexManager;
        }

        public async Task Handle(FileIndexMetadataRefreshed notification, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var currentIndex = _fileIndexManager.GetCurrentIndex();
            // Every indexed file is written, not only the refreshed ones. Save rebuilds the stored
            // file from this array, and returns without writing when the locker folder or the key
            // pair is missing.
            await _indexDataService.Save(currentIndex.Values.ToArray());
        }
    }
}
