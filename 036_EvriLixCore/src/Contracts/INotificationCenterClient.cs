using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// The notification center's connection for the signed-in user (Infrastructure's NotificationCenterClient):
    /// it subscribes on sign-in and hands each received event to its handler.
    /// </summary>
    public interface INotificationCenterClient
    {
        Task OnUserChanged();
    }
}
