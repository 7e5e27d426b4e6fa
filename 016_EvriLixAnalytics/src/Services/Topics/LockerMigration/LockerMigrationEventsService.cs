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
}
