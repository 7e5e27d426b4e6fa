using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.ForceUpdate;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Analytics.Services.Topics.ForceUpdate;

/// <summary>
/// Each screen of the forced-update flow sends its own phase action, so the phase where users drop
/// off can be seen.
/// </summary>
public class ForceUpdateEventsService : IForceUpdateEventsService
{
    public Task QuitApp()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForcedUpdate, AnalyticsAction.ForceUpdateContinueClose, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task StartScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForcedUpdate, AnalyticsAction.ForceUpdateStart, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task UpdatingScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForcedUpdate, AnalyticsAction.ForceUpdatePhaseUpdating, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task FailedScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForcedUpdate, AnalyticsAction.ForceUpdatePhaseFailed, trackEvent: false);

        return Task.CompletedTask;
    }

    public Task RestartAppScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForcedUpdate, AnalyticsAction.ForceUpdatePhaseRestartTheApp, trackEvent: false);

        return Task.CompletedTask;
    }

    /// <summary>
    /// This screen maps to the manual-download action, not a restart action.
    /// </summary>
    public Task RestartAndUpdateScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForcedUpdate, AnalyticsAction.ForceUpdatePhaseOpenManualDownload, trackEvent: false);

        return Task.CompletedTask;
    }

    /// <summary>
    /// This screen maps to the action for skipping the wait on a running installer.
    /// </summary>
    public Task RestartDeviceScreen()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.ForcedUpdate, AnalyticsAction.ForceUpdatePhaseInstallerRunningSkipWaiting, trackEvent: false);

        return Task.CompletedTask;
    }
}
