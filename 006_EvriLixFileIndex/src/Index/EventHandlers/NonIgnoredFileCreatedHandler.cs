/*
 * Adds a newly created non-ignored file to the in-memory index, building its IndexFile from the
 * path and tagging the change with the decrypted locker path.
 */
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Data.Contracts;
using EvriLix.Data.Tray.Events.Files;
using EvriLix.FileIndex.Index.Factories;

namespace EvriLix.FileIndex.Index.EventHandlers
{
    public class NonIgnoredFileCreatedHandler : INotificationHandler<NonIgnoredFileCreated>
    {
        private readonly ILockerContainer _lockerContainer;
        private readonly IIndexFileFactory _indexFileFactory;
        private readonly IFileIndexManager _fileIndexManager;

        public NonIgnoredFileCreatedHandler(
            ILockerContainer lockerContainer,
            IIndexFileFactory indexFileFactory,
            IFileIndexManager fileIndexManager)
        {
            _lockerContainer = lockerContainer;
            _indexFileFactory = indexFileFactory;
            _fileIndexManager = fileIndexManager;
        }

        public async Task Handle(NonIgnoredFileCreated notification, CancellationToken cancellationToken)
        {
            var fileInfo = _indexFileFactory.CreateFromPath(notification.FullPath);
            // AddLocalFile skips the file when DecryptedPath differs from the indexed mount path,
            // or when its relative path is already present. A repeated create event therefore
            // neither broadcasts nor publishes a second time.
            await _fileIndexManager.AddLocalFile(_lockerContainer.DecryptedPath, fileInfo);
        }
    }
}
