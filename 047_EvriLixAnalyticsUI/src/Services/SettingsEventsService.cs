/*
 * Maps each settings change to a Settings-category analytics event: an action naming the setting
 * plus an Enabled or Disabled label. These events go through the shared IAnalyticsService and so
 * are subject to its share-stats check. The combined snapshot in SendSettingsUpdatedEvent instead
 * goes to a separate tray gRPC service as three typed calls and does not pass through
 * IAnalyticsService.
 */
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Data.Enums;
using EvriLix.SystemBase.Utils;

namespace EvriLix.AnalyticsUI.Services
{
    [AppScope(Scope.Ai, true, AppUsing.ClientOrTrayInstance)]
    public class SettingsEventsService : ISettingsEventsService
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly IMooseAnalyticsTrayGrpcService _mooseAnalyticsTrayGrpcService;

        public SettingsEventsService(IAnalyticsService analyticsService, IMooseAnalyticsTrayGrpcService mooseAnalyticsTrayGrpcService)
        {
            _analyticsService = analyticsService;
            _mooseAnalyticsTrayGrpcService = mooseAnalyticsTrayGrpcService;
        }

        public void AutoLockEnabled(ulong timeout)
        {
            // The auto-lock timeout travels in the event's numeric value; for example, a timeout
            // of 300 is sent as value 300 with the label Enabled.
            _analyticsService.FireEvent(AnalyticsCategory.Settings, AnalyticsAction.Changed, AnalyticsLabel.Enabled, timeout);
        }

        public void AutoLockDisabled()
        {
            _analyticsService.FireEvent(AnalyticsCategory.Settings, AnalyticsAction.Changed, AnalyticsLabel.Disabled, 0);
        }

        public void AnonymousDataEnabled()
        {
            // Both privacy toggles share the ChangedPrivacy action and differ only by label; no
            // value is attached.
            _analyticsService.FireEvent(AnalyticsCategory.Settings, AnalyticsAction.ChangedPrivacy, AnalyticsLabel.Enabled);
        }

        public void AnonymousDataDisabled()
        {
            _analyticsService.FireEvent(AnalyticsCategory.Settings, AnalyticsAction.ChangedPrivacy, AnalyticsLabel.Disabled);
        }

        public void UseBiometricsEnabled()
        {
            _analyticsService.FireEvent(AnalyticsCategory.Settings, AnalyticsAction.ChangedUseBiometrics, AnalyticsLabel.Enabled);
        }

        public void UseBiometricsDisabled()
        {
            _analyticsService.FireEvent(AnalyticsCategory.Settings, AnalyticsAction.ChangedUseBiometrics, AnalyticsLabel.Disabled);
        }

        /// <summary>
        /// The bool picks the label, so one action covers both directions; this method and the next
        /// three follow the same pattern, each with its own action.
        /// </summary>
        public void AutoStartClientChanged(bool enabled)
        {
            _analyticsService.FireEvent(AnalyticsCategory.Settings,
                AnalyticsAction.ChangedAutoStart,
                enabled ? AnalyticsLabel.Enabled : AnalyticsLabel.Disabled);
        }

        public void AutoStartTrayChanged(bool enabled)
        {
            _analyticsService.FireEvent(AnalyticsCategory.Settings,
                AnalyticsAction.ChangedAutoStartReminder,
                enabled ? AnalyticsLabel.Enabled : AnalyticsLabel.Disabled);
        }

        public void DownloadOnDoubleClickChanged(bool enabled)
        {
            _analyticsService.FireEvent(AnalyticsCategory.Settings,
                AnalyticsAction.ChangedDownloadOnDoubleClick,
                enabled ? AnalyticsLabel.Enabled : AnalyticsLabel.Disabled);
        }

        public void UseMfaChanged(bool enabled)
        {
            _analyticsService.FireEvent(AnalyticsCategory.Settings,
                AnalyticsAction.ChangedUseMfa,
                enabled ? AnalyticsLabel.Enabled : AnalyticsLabel.Disabled);
        }

        public void SendSettingsUpdatedEvent(CopyOrMoveEnum dragDropOption, bool autoStartClientEnabled, bool autoStartTrayEnabled)
        {
            // Only CopyOrMoveEnum.Move counts as move-files enabled; every other value reports
            // false.
            var moveFilesEnabled = dragDropOption == CopyOrMoveEnum.Move;

            // The three updates are sent as separate calls in this order, and an exception from
            // one stops the calls after it.
            _mooseAnalyticsTrayGrpcService.SettingsMoveFilesUpdated(moveFilesEnabled);
            _mooseAnalyticsTrayGrpcService.SettingsAutoStartClientUpdated(autoStartClientEnabled);
            _mooseAnalyticsTrayGrpcService.SettingsAutoStartTrayUpdated(autoStartTrayEnabled);
        }
    }
}
