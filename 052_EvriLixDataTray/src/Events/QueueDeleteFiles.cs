/*
 * Mediator notification naming a locker and the cloud files to delete for it; it holds data only.
 */
using System.Collections.Generic;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events
{
    public class QueueDeleteFiles : MediatorNotification
    {
        public Locker Locker { get; set; }

        /// <summary>
        /// Stored as passed, neither copied nor enumerated here.
        /// </summary>
        public IEnumerable<SimplifiedNLCloudFile> Files { get; set; }

        public QueueDeleteFiles(Locker locker, IEnumerable<SimplifiedNLCloudFile> files)
        {
            Locker = locker;
            Files = files;
        }
    }
}
