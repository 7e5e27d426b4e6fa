/*
 * Reports the SetUpScreen and ContactSupport actions under the KeychainIdentityItemsMigration
 * category. Each fires one event with trackEvent false before returning a completed task, and no
 * state is kept between calls.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.KeyChainIdentityMigration;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Analytics.Services.Topics.KeyChainIdentityMigration;

public class KeyChainIdentityMigrationEventsService : IKeyChainIdentityMigrationEventsService
{
    public Task SetUpScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.KeychainIdentityItemsMigration, AnalyticsAction.SetUpScreen, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task ContactSupport()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.KeychainIdentityItemsMigration, AnalyticsAction.ContactSupport, trackEvent: false);

        return Task.CompletedTask;
    }
}
