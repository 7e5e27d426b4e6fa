using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported a new pending share, waiting for its keys.
    /// </summary>
    public class ItemShareNewPendingEventReceived : MediatorNotification
    {
    }
}
