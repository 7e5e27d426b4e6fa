using EvriLix.Data.Config;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.LockersShare
{
    /// <summary>
    /// A share notification to show the user.
    /// </summary>
    public class ShareNotificationReceived : MediatorNotification
    {
        public ShareNotificationReceived(ShareNotificationData shareNotificationData)
        {
            ShareNotificationData = shareNotificationData;
        }

        public ShareNotificationData ShareNotificationData { get; }
    }
}
