/*
 * Lists the settings changes reported as analytics, one method per toggle, plus a combined
 * snapshot of the drag-and-drop, client autostart and tray autostart settings.
 */
using EvriLix.Data.Enums;

namespace EvriLix.AnalyticsUI.Interfaces
{
    public interface ISettingsEventsService
    {
        /// <summary>
        /// The timeout travels as the event's numeric value.
        /// </summary>
        void AutoLockEnabled(ulong timeout);

        void AutoLockDisabled();

        void AnonymousDataEnabled();

        void AnonymousDataDisabled();

        void UseBiometricsEnabled();

        void UseBiometricsDisabled();

        void AutoStartClientChanged(bool enabled);

        void AutoStartTrayChanged(bool enabled);

        void DownloadOnDoubleClickChanged(bool enabled);

        void UseMfaChanged(bool enabled);

        void SendSettingsUpdatedEvent(CopyOrMoveEnum dragDropOption, bool autoStartClientEnabled, bool autoStartTrayEnabled);
    }
}
