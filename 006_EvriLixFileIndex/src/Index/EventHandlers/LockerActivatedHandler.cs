/*
 * Rebuilds the in-memory file index when a locker is activated. It reads every entry below the
 * mount path recursively and drops sync files and folders. It turns the rest into IndexFile
 * objects relative to the mount path and hands them to the index manager, together with the locker
 * path.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Core.Extensions;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.FileIndex.Index.Factories;
using EvriLix.FileSystem.Shared.Structure;

using ZetaLongPaths;

namespace EvriLix.FileIndex.Index.EventHandlers
{
    public class LockerActivatedHandler : INotificationHandler<LockerActivated>
    {
        private readonly IIndexFileFactory _indexFileFactory;
        private readonly IFileIndexManager _fileIndexManager;

        public LockerActivatedHandler(IIndexFileFactory indexFileFactory, IFileIndexManager fileIndexManager)
        {
            _indexFileFactory = indexFileFactory;
            _fileIndexManager = fileIndexManager;
        }

        public async Task Handle(LockerActivated notification, CancellationToken cancellationToken)
        {
            var decryptedLocker = new Folder(notification.MountPath, null);
            // The Where and Select are deferred, so filtering and IndexFile creation run again
            // each time CreateIndex enumerates the sequence.
            var files = (await decryptedLocker.GetContentAsync(SearchOption.AllDirectories))
                .Where(IsFileAllowed)
                .Select(x => _indexFileFactory.CreateFromFileSystemInfo(x, notification.MountPath));

            // Awaited, so this handler finishes only once the index has been replaced and the
            // FileIndexCreated handlers have run.
            await _fileIndexManager.CreateIndex(files, notification.MountPath, notification.LockerPath);
        }

        private bool IsFileAllowed(IZlpFileSystemInfo fileInfo)
        {
            return !fileInfo.OriginalPath.IsSyncFile() && !fileInfo.OriginalPath.IsSyncFolder();
        }
    }
}
