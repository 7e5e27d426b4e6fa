using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events
{
    /// <summary>
    /// The cloud sync queue ran empty.
    /// </summary>
    public class SyncQueueCompleted : MediatorNotification
    {
    }
}
