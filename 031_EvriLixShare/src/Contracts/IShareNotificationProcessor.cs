/*
 * Declares a check for whether a share notification should be processed, and an async step that
 * returns the processed notification.
 */
using EvriLix.Data.Config;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface IShareNotificationProcessor
{
    Task<ShareNotificationData> Process(ShareNotificationData shareNotification);
    bool ShouldProcess(ShareNotificationData shareNotification);
}
