using System;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// The cloud listed the trash bin (the soft-deleted files) of a locker.
    /// </summary>
    public class TrashBinContentsAvailable : MediatorNotification
    {
        public Guid LockerId { get; }
        public RalveRiaTreeMetadataNodeInfo[] Files { get; }

        public TrashBinContentsAvailable(Guid lockerId, RalveRiaTreeMetadataNodeInfo[] files)
        {
            LockerId = lockerId;
            Files = files;
        }
    }
}
