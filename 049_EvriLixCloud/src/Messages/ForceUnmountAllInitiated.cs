using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Cloud.Messages
{
    /// <summary>
    /// Notification to indicate that force unmount all operation has been initiated.
    /// </summary>
    public class ForceUnmountAllInitiated : MediatorNotification
    {
    }
}
