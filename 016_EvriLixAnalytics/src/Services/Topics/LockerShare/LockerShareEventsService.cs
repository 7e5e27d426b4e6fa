/*
 * Turns locker-sharing user actions into analytics events. Most methods make one FireEvent call
 * under the Sharing category and return a completed task. The invite-validation and email-deletion
 * methods pass a ShareValidationType through SendAnalyticsByShareStatus to pick a label. When they
 * are given a locker, the four Create methods also report to the injected
 * IMooseLockerManagementEventsService through ShareLockerWithExistingUser, with a
 * DalnerioEventStatus matching the outcome and the Explicit trigger. That injected service, set
 * once in the constructor, is the only state.
 */
using System.Threading.Tasks;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.LockerManagement;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Analytics.Services.Topics.LockerShare;

public class LockerShareEventsService : ILockerShareEventsService
{
    /// <summary>
    /// Second analytics sink, used only by the Create methods. It is dereferenced whenever one of
    /// them gets a non-null locker, so it must be a usable instance by then.
    /// </summary>
    private readonly IMooseLockerManagementEventsService _mooseLockerManagementEventsService;

    public LockerShareEventsService(IMooseLockerManagementEventsService mooseLockerManagementEventsService)
    {
        _mooseLockerManagementEventsService = mooseLockerManagementEventsService;
    }

    /// <summary>
    /// The count travels in FireEvent's value argument. No trackEvent argument is given, so
    /// FireEvent's default applies here, unlike the screen and result events that pass false.
    /// </summary>
    public Task SendSharedUsersCount(ulong count)
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.GetSharedUsersCount, value: count);
        return Task.CompletedTask;
    }

    public Task SendAccessibleSharedLockersCount(ulong count)
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.CountSharedLockersAccessible, value: count);
        return Task.CompletedTask;
    }

    /// <summary>
    /// In the accept, decline and remove-from-sidebar pairs, the Fail method fires the plain action
    /// and the Success method fires the FromTray variant. That is how the two outcomes are told
    /// apart in the data.
    /// </summary>
    public Task AcceptFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareAcceptInvite, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task AcceptSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareAcceptInviteFromTray, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task DeclineFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareDeclineInvite, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task DeclineSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareDeclineInviteFromTray, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task LeaveLockerFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareLockerLeaveFailed, trackEvent: false);
        return Task.CompletedTask;
    }

    public Task LeaveLockerSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing,
            AnalyticsAction.ShareLockerLeaveSucceeded, trackEvent: false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// With no locker nothing is reported at all, because an attempt has no Sharing-category event
    /// of its own. With a locker, the Moose service gets an Attempt status.
    /// </summary>
    public Task CreateAttempt(Locker? locker)
    {
        if (locker == null)
        {
            return Task.CompletedTask;
        }

        _mooseLockerManagementEventsService.ShareLockerWithExistingUser(
            DalnerioEventStatus.Attempt,
            DalnerioEventTrigger.Explicit,
            locker);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The Sharing event fires before the null check, so a failure is counted even when no locker
    /// is known; only the Moose report needs the locker. CreateUserFail fires the same
    /// ShareLockerFailed action, so app and user failures differ only in the DalnerioEventStatus
    /// sent to the Moose service.
    /// </summary>
    public Task CreateAppFail(Locker? locker)
    {
        AnalyticsTriggers.FireEvent(
            AnalyticsCategory.Sharing,
            AnalyticsAction.ShareLockerFailed,
            trackEvent: false);

        if (locker == null)
        {
            return Task.CompletedTask;
        }

        _mooseLockerManagementEventsService.ShareLockerWithExistingUser(
            DalnerioEventStatus.FailApp,
            DalnerioEventTrigger.Explicit,
            locker);
        return Task.CompletedTask;
    }

    public Task CreateUserFail(Locker? locker)
    {
        AnalyticsTriggers.FireEvent(
            AnalyticsCategory.Sharing,
            AnalyticsAction.ShareLockerFailed,
            trackEvent: false);

        if (locker == null)
        {
            return Task.CompletedTask;
        }

        _mooseLockerManagementEventsService.ShareLockerWithExistingUser(
            DalnerioEventStatus.FailUser,
            DalnerioEventTrigger.Explicit,
            locker);
        return Task.CompletedTask;
    }

    /// <summary>
    /// PermissionToAnalyticsLabel turns the permission into the event's label, so each access level
    /// appears as its own ShareLockerResult label. As with the failures, this event fires even for
    /// a null locker, while the Moose report with Success status needs a locker.
    /// </summary>
    public Task CreateSuccess(Locker? locker, AclEnum permission)
    {
        AnalyticsLabel permissionForTrackingAnalytics = permission.PermissionToAnalyticsLabel();

        AnalyticsTriggers.FireEvent(
            AnalyticsCategory.Sharing,
            AnalyticsAction.ShareLockerResult,
            permissionForTrackingAnalytics);

        if (locker == null)
        {
            return Task.CompletedTask;
        }

        _mooseLockerManagementEventsService.ShareLockerWithExistingUser(
            DalnerioEventStatus.Success,
            DalnerioEventTrigger.Explicit,
            locker);
        return Task.CompletedTask;
    }

    public Task RemoveFromSideBarFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareRemoveFromSideBar,
            trackEvent: false);
        return Task.CompletedTask;
    }

    public Task RemoveFromSideBarSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing,
            AnalyticsAction.ShareRemoveFromSideBarFromTray, trackEvent: false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The three ManageShareFrom methods share the TabActionOpened action and differ only in the
    /// label that names where the share tab was opened from.
    /// </summary>
    public Task ManageShareFromPreviewPanel()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing,
            AnalyticsAction.TabActionOpened, AnalyticsLabel.LockerManageShareFromPreviewPanel);

        return Task.CompletedTask;
    }

    public Task ManageShareFromTopMenu()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing,
            AnalyticsAction.TabActionOpened, AnalyticsLabel.LockerManageShareFromTopMenu);

        return Task.CompletedTask;
    }

    public Task PermissionChangeSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.PermissionChangeSuccessful,
            trackEvent: false);

        return Task.CompletedTask;
    }

    public Task PermissionChangeFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.PermissionChangeFail,
            trackEvent: false);

        return Task.CompletedTask;
    }

    public Task ManageShareFromContextMenu()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing,
            AnalyticsAction.TabActionOpened, AnalyticsLabel.LockerManageShareFromContextMenu);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Uses ShareLockerLeave with the same context-menu label as ManageShareFromContextMenu, so the
    /// action, not the label, separates leaving from managing. LeaveLockerShareList fires the same
    /// action with its own label.
    /// </summary>
    public Task ManageLeaveLockerFromContextMenu()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing,
            AnalyticsAction.ShareLockerLeave, AnalyticsLabel.LockerManageShareFromContextMenu);

        return Task.CompletedTask;
    }

    public Task ManageGenericShareTabOpened()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareScreenViewed,
            trackEvent: false);

        return Task.CompletedTask;
    }

    public Task ShareWindowClose()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareManagementClose,
            trackEvent: false);

        return Task.CompletedTask;
    }

    public Task LeaveLockerShareList()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing,
            AnalyticsAction.ShareLockerLeave, AnalyticsLabel.LockerLeaveFromShareList);

        return Task.CompletedTask;
    }

    public Task SendValidationResult(ShareValidationType shareType)
    {
        SendAnalyticsByShareStatus(shareType, AnalyticsAction.ShareInviteUserClicked);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Shares the label mapping with SendValidationResult and differs only in the action. For
    /// example, DeleteNewEmail(ShareValidationType.Duplicated) fires Sharing, DeleteShareEmail,
    /// ManageShareDuplicatedEmail.
    /// </summary>
    public Task DeleteNewEmail(ShareValidationType shareType)
    {
        SendAnalyticsByShareStatus(shareType, AnalyticsAction.DeleteShareEmail);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Maps five validation outcomes to labels for the given action. The switch has no default
    /// branch, so any other ShareValidationType value fires no event, and the caller still gets a
    /// completed task.
    /// </summary>
    private void SendAnalyticsByShareStatus(ShareValidationType shareType, AnalyticsAction action)
    {
        switch (shareType)
        {
            case ShareValidationType.Duplicated:
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, action,
                    AnalyticsLabel.ManageShareDuplicatedEmail);

                break;
            case ShareValidationType.Existing:
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, action,
                    AnalyticsLabel.ManageShareExistingEmail);

                break;
            case ShareValidationType.LockerKeyPassed:
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, action, AnalyticsLabel.ManageShareLockerKey);

                break;
            case ShareValidationType.RemovedContact:
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, action,
                    AnalyticsLabel.ManageShareRemovedContact);

                break;
            case ShareValidationType.Success:
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, action, AnalyticsLabel.ManageShareSuccess);

                break;
        }
    }

    public Task CloseReadonlyBanner()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareCloseReadOnlyNotification,
            trackEvent: false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The owner's remove-access outcomes follow the same pattern: failure fires
    /// ShareRemoveConfirmation and success fires its Succeeded variant, both with trackEvent false.
    /// </summary>
    public Task OwnerRemoveAccessFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareRemoveConfirmation,
            trackEvent: false);
        return Task.CompletedTask;
    }

    public Task OwnerRemoveAccessSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.ShareRemoveConfirmationSucceeded,
            trackEvent: false);
        return Task.CompletedTask;
    }
}
