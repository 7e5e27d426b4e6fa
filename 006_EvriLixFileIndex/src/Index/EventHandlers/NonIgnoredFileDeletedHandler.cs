/*
 * Removes a deleted non-ignored file from the in-memory index, using only its path converted to a
 * locker-relative key.
 */
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Data.Contracts;
using EvriLix.Data.Tray.Events.Files;
using EvriLix.FileIndex.Index.Services;

namespace EvriLix.FileIndex.Index.EventHandlers
{
    public class NonIgnoredFileDeletedHandler : INotificationHandler<NonIgnoredFileDeleted>
    {
        private readonly ILockerContainer _lockerContainer;
        private readonly IPathWithinLockerResolver _pathWithinLockerResolver;
        private readonly IFileIndexManager _fileIndexManager;

        public NonIgnoredFileDeletedHandler(
            ILockerContainer lockerContainer,
            IPathWithinLockerResolver pathWithinLockerResolver,
            IFileIndexManager fileIndexManager)
        {
            _lockerContainer = lockerContainer;
            _pathWithinLockerResolver = pathWithinLockerResolver;
            _fileIndexManager = fileIndexManager;
        }

        public async Task Handle(NonIgnoredFileDeleted notification, CancellationToken cancellationToken)
        {
            // The key must equal the RelativePath the file was indexed under; otherwise TryRemove
            // finds nothing and observers receive no removal.
            var pathWithinLocker = _pathWithinLockerResolver.GetPathWithinLocker(notification.FullPath);
            // Removal publishes no mediator event, so this await completes without waiting on
            // other handlers.
            await _fileIndexManager.RemoveLocalFile(_lockerContainer.DecryptedPath, pathWithinLocker);
        }
    }
}
