/*
 * Each public FireEvent variant normalizes its arguments into one private FireEvent. That method
 * converts category and action through ToLowerFirstChar, packs them with the label, value and
 * three custom slots into an AnalyticsEvent, and hands it to TriggerEvent. TriggerEvent reads the
 * user's share-stats setting on every call and forwards the event, with any file extension, to the
 * tray gRPC service only when that setting is on. View-mode reports take a separate path straight
 * to the tray service.
 */
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.SystemBase.Utils;

namespace EvriLix.AnalyticsUI.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        private readonly IAnalyticsTrayGrpcService _analyticsTrayGrpcService;
        private readonly IUserSettingsManager _userSettingsManager;

        /// <summary>
        /// Values for the cm2 slot: "app" when isMainApp is true, "systemTray" when it is false.
        /// </summary>
        private const string APP_CUSTOM_DIMENSION = "app";
        private const string SYSTRAY_CUSTOM_DIMENSION = "systemTray";

        public AnalyticsService(IAnalyticsTrayGrpcService analyticsTrayGrpcService, IUserSettingsManager userSettingsManager)
        {
            _analyticsTrayGrpcService = analyticsTrayGrpcService;
            _userSettingsManager = userSettingsManager;
        }

        public void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, bool? isMainApp = null) => FireEvent(analyticsCategory, analyticsAction, string.Empty, isMainApp);

        public void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, string label, bool? isMainApp = null)
        {
            // cm2 stays empty when isMainApp is null, so the event carries no app or tray marker;
            // for example, isMainApp false gives cm2 "systemTray".
            var cdm2 = string.Empty;

            if (isMainApp.HasValue)
            {
                cdm2 = isMainApp.Value ? APP_CUSTOM_DIMENSION : SYSTRAY_CUSTOM_DIMENSION;
            }

            FireEvent(analyticsCategory, analyticsAction, label, null, null, cdm2, null, null);
        }

        public void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, string label, ulong value) => FireEvent(analyticsCategory, analyticsAction, label, value, null, null, null, null);

        public void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, AnalyticsLabel analyticsLabel) => FireEvent(analyticsCategory, analyticsAction, analyticsLabel.ToLowerFirstChar(), null, null, null, null, null);

        /// <summary>
        /// The custom dimension fills cm2, and cm3 is set to an empty string rather than null.
        /// </summary>
        public void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, AnalyticsLabel analyticsLabel, AnalyticsCustomDim analyticsCustom) => FireEvent(analyticsCategory, analyticsAction, analyticsLabel.ToLowerFirstChar(), null, null, analyticsCustom.ToLowerFirstChar(), string.Empty, null);

        public void FireEvent(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, AnalyticsLabel analyticsLabel, ulong value) => FireEvent(analyticsCategory, analyticsAction, analyticsLabel.ToLowerFirstChar(), value, null, null, null, null);

        /// <summary>
        /// The extension is not part of the AnalyticsEvent; it travels beside the event down to
        /// TriggerEvent and the tray call, with an empty label and cm2.
        /// </summary>
        public void FireEventWithFileExtension(AnalyticsCategory analyticsCategory, AnalyticsAction analyticsAction, string fileExtension) => FireEvent(analyticsCategory, analyticsAction, string.Empty, null, null, string.Empty, null, fileExtension);

        private void FireEvent(AnalyticsCategory analyticsCategory,
            AnalyticsAction analyticsAction,
            string label,
            ulong? value,
            int? cm1,
            string cm2,
            string cm3,
            string fileExtension = null)
        {
            var action = analyticsAction.ToLowerFirstChar();
            var category = analyticsCategory.ToLowerFirstChar();

            TriggerEvent(new AnalyticsEvent(category, action, label, value, cm1, cm2, cm3), fileExtension);
        }

        private void TriggerEvent(AnalyticsEvent analyticsEvent, string fileExtension = null)
        {
            // Read on every event with nothing cached here; when it returns false the event is
            // dropped without any error.
            if (!_userSettingsManager.GetShareStats()) return;

            _analyticsTrayGrpcService.TriggerEvent(analyticsEvent, fileExtension);
        }

        public void FireViewModeAnalytics(bool cloudLocker, ViewEnum viewMode)
        {
            _analyticsTrayGrpcService.FireViewModeAnalytics(cloudLocker, viewMode);
        }
    }
}
