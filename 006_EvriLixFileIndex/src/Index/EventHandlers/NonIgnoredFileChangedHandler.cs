/*
 * Refreshes one index entry when a non-ignored file in the decrypted locker changes, rebuilding
 * its IndexFile from the path on disk.
 */
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Data.Contracts;
using EvriLix.Data.Tray.Events.Files;
using EvriLix.FileIndex.Index.Factories;

namespace EvriLix.FileIndex.Index.EventHandlers
{
    public class NonIgnoredFileChangedHandler : INotificationHandler<NonIgnoredFileChanged>
    {
        private readonly ILockerContainer _lockerContainer;
        private readonly IIndexFileFactory _indexFileFactory;
        private readonly IFileIndexManager _fileIndexManager;

        public NonIgnoredFileChangedHandler(
            ILockerContainer lockerContainer,
            IIndexFileFactory indexFileFactory,
            IFileIndexManager fileIndexManager)
        {
            _lockerContainer = lockerContainer;
            _indexFileFactory = indexFileFactory;
            _fileIndexManager = fileIndexManager;
        }

        public Task Handle(NonIgnoredFileChanged notification, CancellationToken cancellationToken)
        {
            var fileInfo = _indexFileFactory.CreateFromPath(notification.FullPath);
            // Not awaited: the upsert and the broadcast inside UpdateLocalFile run before its
            // first await, but the FileUpdatedInFileIndex publication may still be pending when
            // this handler returns. Nothing happens unless DecryptedPath equals the manager's
            // current mount path.
            _fileIndexManager.UpdateLocalFile(_lockerContainer.DecryptedPath, fileInfo);
            return Task.CompletedTask;
        }
    }
}
