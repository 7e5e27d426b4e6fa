using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Lockers
{
    /// <summary>
    /// The local and cloud lockers have been loaded.
    /// </summary>
    public class LockersLoaded : MediatorNotification
    {
    }
}
