/*
 * Fires analytics for sharing a whole locker through a generated link, with the same generate,
 * copy and delete actions as ShareFileViaLinkEventsService. Because the actions are shared, the
 * LockerShare category is what separates the two in the data. Each method fires one event with
 * trackEvent false and returns a completed task. The class is internal, so code outside this
 * assembly reaches it only through IShareLockerViaLinkEventsService.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.LockerShare;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Analytics.Services.Topics.LockerShare;

internal class ShareLockerViaLinkEventsService : IShareLockerViaLinkEventsService
{
    public Task SendCopyLink()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.GenerateLinkScreenDoneCopyToClipboard, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task SendCopySecurityCode()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.GenerateLinkScreenDoneCopySecurityCodeToClipboard, trackEvent: false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Generating a link is reported as separate events: the button press, then success or fail,
    /// each under its own action.
    /// </summary>
    public Task SendGenerateLinkButton()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.ShareLockerViaLinkModalGenerateLink, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task SendGenerateLinkFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.ShareLockerViaLinkOnGenerateLinkFail, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task SendGenerateLinkSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.ShareLockerViaLinkOnGenerateLinkSuccess, trackEvent: false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Opening the link tab has its own ShareLockerViaLinkTabOpened action. Unlike the file-link
    /// service, there are no close or done screen events here.
    /// </summary>
    public Task ManageShareLockerViaLinkTabOpened()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.ShareLockerViaLinkTabOpened, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task DeleteLinkButton()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.DeleteLinkOnGenerateLink, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task DeleteLinkSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.DeleteLinkOnGenerateLinkSuccess, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task DeleteLinkFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerShare, AnalyticsAction.DeleteLinkOnGenerateLinkFail, trackEvent: false);
        return Task.CompletedTask;
    }
}
