using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.LockerMigration;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Analytics.Services.Topics.LockerMigration;

/// <summary>
/// Records whether automatic deletion of V1 lockers completed or left files behind, under the
/// V1Migration category.
/// </summary>
public class LockerMigrationEventsService : ILockerMigrationEventsService
{
    public Task SuccessfulV1Delete()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.V1LockerAutoDeleteImprovements, trackEvent: false);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Files left behind after deletion count as a failure.
    /// </summary>
    public Task FailedV1Delete()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.V1LockerAutoDeleteFilesLeft,  trackEvent: false);

        return Task.CompletedTask;
    }

    /// <summary>
    /// The migration screens' steps (056's MigrationUI), each sent under its own action.
    /// </summary>
    public Task SendLockersOutdatedV1()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.LockersOutdatedV1);

        return Task.CompletedTask;
    }

    public Task SendLockersOutdatedV2()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.LockersOutdatedV2);

        return Task.CompletedTask;
    }

    public Task SendLockersOutdatedV2V1()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.LockersOutdatedV2V1);

        return Task.CompletedTask;
    }

    public Task SendUpdateLockers()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.UpdateLockers);

        return Task.CompletedTask;
    }

    public Task SendUpdateLockersToolTip()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.UpdateLockersToolTip);

        return Task.CompletedTask;
    }

    public Task UpdateLockersAfterFail()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.UpdateLockersAfterFail);

        return Task.CompletedTask;
    }

    public Task SendLockersUpdating()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.LockersUpdating);

        return Task.CompletedTask;
    }

    public Task SendSingleLockerMigrationSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.SingleLockerMigrationSuccess);

        return Task.CompletedTask;
    }

    public Task SendMigrationSuccess()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.MigrationSuccess);

        return Task.CompletedTask;
    }

    public Task SendMigrationFailure()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.MigrationFailure);

        return Task.CompletedTask;
    }

    public Task SendMigrationTryAgain()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.MigrationTryAgain);

        return Task.CompletedTask;
    }

    public Task DownloadV1Locker()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.DownloadV1Locker);

        return Task.CompletedTask;
    }

    public Task SuccessfulV1Download()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.SuccessfulV1Download);

        return Task.CompletedTask;
    }

    public Task FailedV1Download()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.V1Migration, AnalyticsAction.FailedV1Download);

        return Task.CompletedTask;
    }
}
