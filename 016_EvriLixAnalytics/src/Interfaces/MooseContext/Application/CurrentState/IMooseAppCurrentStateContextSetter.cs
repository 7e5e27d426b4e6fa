/*
 * Contract for setting current-state context: the user's cloud quota plus B2B and
 * account-migration flags; only the flag setters return a result.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState
{
    public interface IMooseAppCurrentStateContextSetter
    {
        void SetQuotaContext(RalveRiaUserCloudQuota quota);

        AnalyticsAppResult SetIsB2BAccountValue(bool value);

        AnalyticsAppResult SetAccountMigrationDoneValue(bool value);
    }
}
