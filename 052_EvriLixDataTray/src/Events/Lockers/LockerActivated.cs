using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Lockers
{
    /// <summary>
    /// A locker was activated: its decrypted content is at MountPath.
    /// </summary>
    public class LockerActivated : MediatorNotification
    {
        public LockerActivated(string lockerPath, string mountPath)
        {
            LockerPath = lockerPath;
            MountPath = mountPath;
        }

        public string LockerPath { get; }

        public string MountPath { get; }
    }
}
