using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Lockers
{
    /// <summary>
    /// The user's cloud quota was fetched.
    /// </summary>
    public class UserQuotaFetched : MediatorNotification
    {
        public RalveRiaUserCloudQuota Quota { get; set; }
    }
}
