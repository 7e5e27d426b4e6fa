/*
 * Handles a single notification center event; callers await the returned task.
 */
using System.Threading.Tasks;
using EvriLix.Infrastructure.NotificationCenter.Models;

namespace EvriLix.Infrastructure.NotificationCenter.Contracts
{
    public interface INotificationCenterEventHandler
    {
        Task ProcessEvent(Event eventData);
    }
}
