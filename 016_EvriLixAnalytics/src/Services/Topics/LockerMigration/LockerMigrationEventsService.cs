/*
 * Fires analytics for the locker migration under the V1Migration category, one event per method,
 * each followed by a completed task. The two V1 delete outcomes call FireEvent directly with
 * trackEvent set to false. Every other method goes through SendStep, which passes only the
 * category and action and so leaves trackEvent at FireEvent's default. No state is kept, so calls
 * can come in any order.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.LockerMigration;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Analytics.Services.Topics.LockerMigration;

public class LockerMigrationEventsService : ILockerMigrationEventsService
{
    public Task SuccessfulV1Delete()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.V1LockerAutoDeleteImprovements, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task FailedV1Delete()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.V1LockerAutoDeleteFilesLeft,  trackEvent: false);

        return Task.CompletedTask;
    }

    /// <summary>
    /// The migration screens' steps (056's MigrationUI), each sent under its own action.
    /// </summary>
    public Task SendLockersOutdatedV1() => SendStep(AnalyticsAction.LockersOutdatedV1);
    public Task SendLockersOutdatedV2() => SendStep(AnalyticsAction.LockersOutdatedV2);
    public Task SendLockersOutdatedV2V1() => SendStep(AnalyticsAction.LockersOutdatedV2V1);
    public Task SendUpdateLockers() => SendStep(AnalyticsAction.UpdateLockers);
    public Task SendUpdateLockersToolTip() => SendStep(AnalyticsAction.UpdateLockersToolTip);
    public Task UpdateLockersAfterFail() => SendStep(AnalyticsAction.UpdateLockersAfterFail);
    public Task SendLockersUpdating() => SendStep(AnalyticsAction.LockersUpdating);
    public Task SendSingleLockerMigrationSuccess() => SendStep(AnalyticsAction.SingleLockerMigrationSuccess);
    public Task SendMigrationSuccess() => SendStep(AnalyticsAction.MigrationSuccess);
    public Task SendMigrationFailure() => SendStep(AnalyticsAction.MigrationFailure);
    public Task SendMigrationTryAgain() => SendStep(AnalyticsAction.MigrationTryAgain);
    public Task DownloadV1Locker() => SendStep(AnalyticsAction.DownloadV1Locker);
    public Task SuccessfulV1Download() => SendStep(AnalyticsAction.SuccessfulV1Download);
    public Task FailedV1Download() => SendStep(AnalyticsAction.FailedV1Download);

    /// <summary>
    /// Shared body of the one-line step methods, with the category fixed to V1Migration. Callers
    /// choose only the action, so adding a step takes one action value and one more
    /// expression-bodied method.
    /// </summary>
    private static Task SendStep(AnalyticsAction action)
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, action);

        return Task.CompletedTask;
    }
}
