/*
 * Forwards restoration notifications (config restore, options enabled, extension restore) to
 * AnalyticsTriggers as generic UserManage events with no label or value. Each handler returns an
 * already-completed task. The service holds no state and takes no dependencies.
 */
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.Restoration;
using Melranex.Communication.Ipc.Annotations;
using System.Threading.Tasks;

namespace EvriLix.Analytics.Services.Topics.Restoration
{
    public class RestorationEventsService : IGrpcService<IRestorationEventsService>, IRestorationEventsService
    {
        public Task RestoreConfigExecuted()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.UserManage,
                AnalyticsAction.RestoreConfigExecuted);
            return Task.CompletedTask;
        }

        public Task RestoreOptionsEnabled()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.UserManage,
                AnalyticsAction.RestoreOptionsEnabled);
            return Task.CompletedTask;
        }

        public Task RestoreExtensionsExecuted()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.UserManage,
                AnalyticsAction.RestoreExtensionsExecuted);
            return Task.CompletedTask;
        }
    }
}
