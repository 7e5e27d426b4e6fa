/*
 * Fires analytics for sharing a file through a generated link. The events cover opening the share
 * tab, generating the link, viewing, closing and finishing the link screen, copying the link or
 * security code, and deleting the link. Each method fires one event under the FileSharing category
 * and returns a completed task. Many of these actions are the same values
 * ShareLockerViaLinkEventsService uses, so the FileSharing category is what keeps file links apart
 * from locker links in the data.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.LockerShare;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Analytics.Services.Topics.LockerShare;

public class ShareFileViaLinkEventsService : IShareFileViaLinkEventsService
{
    /// <summary>
    /// The only event here that carries a label, ContextMenu. It also gives no trackEvent argument,
    /// so FireEvent's default applies rather than false.
    /// </summary>
    public Task SendManageShareCopyContextMenu()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.ShareFileViaLinkOpenTabFromAction, AnalyticsLabel.ContextMenu);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Generate and delete each have a button method, a success method and a fail method with
    /// distinct actions. A click and its outcome therefore arrive as separate calls and can be
    /// counted apart.
    /// </summary>
    public Task SendGenerateLinkButton()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.ShareLockerViaLinkModalGenerateLink, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task SendGenerateLinkSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.ShareLockerViaLinkOnGenerateLinkSuccess, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task SendGenerateLinkFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.ShareLockerViaLinkOnGenerateLinkFail, trackEvent: false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Viewing the screen has its own FileSharing action, ShareFileLinkScreenViewed, while close
    /// and done reuse the ShareLockerViaLink actions.
    /// </summary>
    public Task SendManageShareCopyScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.ShareFileLinkScreenViewed, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task SendManageShareCopyScreenClose()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.ShareLockerViaLinkScreenClose, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task SendManageShareCopyScreenDone()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.ShareLockerViaLinkScreenDone, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task SendCopyLink()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.GenerateLinkScreenDoneCopyToClipboard, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task SendCopySecurityCode()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.GenerateLinkScreenDoneCopySecurityCodeToClipboard, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task DeleteLinkButton()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.DeleteLinkOnGenerateLink, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task DeleteLinkSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.DeleteLinkOnGenerateLinkSuccess, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task DeleteLinkFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSharing,
            AnalyticsAction.DeleteLinkOnGenerateLinkFail, trackEvent: false);
        return Task.CompletedTask;
    }
}
