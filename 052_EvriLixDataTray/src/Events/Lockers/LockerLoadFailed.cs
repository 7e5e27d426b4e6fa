using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Lockers
{
    /// <summary>
    /// Loading the lockers failed.
    /// </summary>
    public class LockerLoadFailed : MediatorNotification
    {
    }
}
