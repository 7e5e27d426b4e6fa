/*
 * Reports the force-update flow to analytics. Each method makes one AnalyticsTriggers.FireEvent
 * call under the ForceUpdate category, with its own action and trackEvent set to false, and then
 * returns an already completed task. Awaiting callers therefore never wait on anything, and the
 * event has been fired by the time the call returns. The methods share no state and can be called
 * in any order.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.ForceUpdate;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Analytics.Services.Topics.ForceUpdate;

/// <summary>
/// Has no fields, so one instance can serve any number of callers.
/// </summary>
public class ForceUpdateEventsService : IForceUpdateEventsService
{
    public Task QuitApp()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForceUpdate, AnalyticsAction.QuitApp, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task StartScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForceUpdate, AnalyticsAction.StartScreen, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task UpdatingScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForceUpdate, AnalyticsAction.UpdatingScreen, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task FailedScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForceUpdate, AnalyticsAction.FailedScreen, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task RestartAppScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForceUpdate, AnalyticsAction.RestartAppScreen, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task RestartAndUpdateScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForceUpdate, AnalyticsAction.RestartAndUpdateScreen, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task RestartDeviceScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForceUpdate, AnalyticsAction.RestartDeviceScreen, trackEvent: false);

        return Task.CompletedTask;
    }
}
