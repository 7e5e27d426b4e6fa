using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// The user's cloud quota should be fetched again and handed on.
    /// </summary>
    public class CloudQuotaUpdateRequired : MediatorNotification
    {
    }
}
