/*
 * Reflects a move of a non-ignored file in the index as two steps. First the entry at the old
 * locker-relative path is removed, then an entry built from the file at its new path is added.
 * Observers therefore see a removal change followed by a separate addition, not a single move.
 */
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Data.Contracts;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Tray.Events.Files;
using EvriLix.FileIndex.Index.Factories;
using EvriLix.FileIndex.Index.Services;

namespace EvriLix.FileIndex.Index.EventHandlers
{
    public class NonIgnoredFileMovedHandler : INotificationHandler<NonIgnoredFileMoved>
    {
        private readonly ILockerContainer _lockerContainer;
        private readonly IPathWithinLockerResolver _pathWithinLockerResolver;
        private readonly IIndexFileFactory _indexFileFactory;
        private readonly IFileIndexManager _fileIndexManager;

        public NonIgnoredFileMovedHandler(
            ILockerContainer lockerContainer,
            IPathWithinLockerResolver pathWithinLockerResolver,
            IIndexFileFactory indexFileFactory,
            IFileIndexManager fileIndexManager)
        {
            _lockerContainer = lockerContainer;
            _pathWithinLockerResolver = pathWithinLockerResolver;
            _indexFileFactory = indexFileFactory;
            _fileIndexManager = fileIndexManager;
        }

        public async Task Handle(NonIgnoredFileMoved notification, CancellationToken cancellationToken)
        {
            var fromPathWithinLocker = _pathWithinLockerResolver.GetPathWithinLocker(notification.FromPath);
            var fileToAdd = _indexFileFactory.CreateFromPath(notification.ToPath);

            // Removal runs first. AddLocalFile uses TryAdd, so if an entry already sat at the
            // destination key, that entry stays and the new IndexFile is discarded.
            await _fileIndexManager.RemoveLocalFile(_lockerContainer.DecryptedPath, fromPathWithinLocker);
            await _fileIndexManager.AddLocalFile(_lockerContainer.DecryptedPath, fileToAdd);
        }
    }
}
