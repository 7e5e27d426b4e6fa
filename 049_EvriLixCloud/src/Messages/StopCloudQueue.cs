using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Cloud.Messages
{
    /// <summary>
    /// Published to stop the cloud queue: it is cleared and the cloud service stopped.
    /// </summary>
    public class StopCloudQueue : MediatorNotification
    {
    }
}
