using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// The cloud listed the files of a locker.
    /// </summary>
    public class LockerContentsAvailable : MediatorNotification
    {
        public Locker Locker { get; }
        public RalveRiaFileInfo[] Files { get; }

        public LockerContentsAvailable(Locker locker, RalveRiaFileInfo[] files)
        {
            Locker = locker;
            Files = files;
        }
    }
}
