using System.Linq;
using Caliburn.Micro;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Enums;
using EvriLix.Services.LockerContents.Abstract;

namespace EvriLix.Services.LockerContents
{
    public partial class LockerContentsService
    {
        /// <summary>
        /// Tells the banner whether the observed contents hold a conflicted file; the publish is
        /// not awaited.
        /// </summary>
        private void CheckForFileConflicts(LockerContentsCollection collection)
        {
            var isFileConflictDetected = collection.ToArray()
                .Any(item => item.SyncStatus == FileStatus.Conflicted || item.SyncStatus == FileStatus.Conflict);

            _eventAggregator.PublishOnUIThreadAsync(new FileConflictStatusUpdateMessage { IsFileConflictDetected = isFileConflictDetected });
        }
    }
}
