using System;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// These files of a locker should be offloaded to the cloud; with no files, every file of the
    /// locker that is not offloaded yet.
    /// </summary>
    public class FileOffloadRequired : MediatorNotification
    {
        public Guid LockerId { get; }
        public RalveRiaFileInfo[] Files { get; }

        public FileOffloadRequired(Guid lockerId)
            : this(lockerId, Array.Empty<RalveRiaFileInfo>())
        {
        }

        public FileOffloadRequired(Guid lockerId, RalveRiaFileInfo[] files)
        {
            LockerId = lockerId;
            Files = files;
        }
    }
}
