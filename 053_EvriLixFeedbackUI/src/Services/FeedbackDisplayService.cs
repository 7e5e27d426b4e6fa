/*
 * Decides which feedback form, if any, opens automatically, and the NPS survey takes priority over
 * the star-rating form. The NPS check reads a feature toggle and the next NPS time held by the
 * gRPC service, and it may seed or reset the NPS schedule through INpsRulesService as a side
 * effect. The basic form is gated by a second toggle, loaded user settings, whether a file was
 * added, the launch count and the stored next feedback time. The manual entry point opens the
 * basic form without checking any of these rules.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Feedback;
using EvriLix.Core.Extensions;
using EvriLix.Core.Wrappers.Interface;
using EvriLix.FeedbackUI.Consts;
using EvriLix.FeedbackUI.Interfaces;
using EvriLix.FeedbackUI.Interfaces.Nps;
using EvriLix.FeedbackUI.ViewModels.Feedback;
using EvriLix.FeedbackUI.ViewModels.NPS;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FeedbackUI.Services
{
    public class FeedbackDisplayService : IFeedbackDisplayService
    {
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly INpsRulesService _npsRulesService;
        private readonly IMelranexLogger _melranexLogger;
        private readonly IFeatureToggleService _featureToggleService;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly INpsManagementGrpcService _npsManagementGrpcService;
        private readonly NpsFormViewModel _npsFormViewModel;
        private readonly FeedbackFormViewModel _feedbackFormViewModel;

        public FeedbackDisplayService(
            IUserSettingsManager userSettingsManager,
            INpsRulesService npsRulesService,
            IMelranexLogger melranexLogger,
            IFeatureToggleService featureToggleService,
            IDateTimeProvider dateTimeProvider,
            INpsManagementGrpcService npsManagementGrpcService,
            NpsFormViewModel npsFormViewModel,
            FeedbackFormViewModel feedbackFormViewModel
        )
        {
            _userSettingsManager = userSettingsManager;
            _npsRulesService = npsRulesService;
            _melranexLogger = melranexLogger;
            _featureToggleService = featureToggleService;
            _dateTimeProvider = dateTimeProvider;
            _npsManagementGrpcService = npsManagementGrpcService;
            _npsFormViewModel = npsFormViewModel;
            _feedbackFormViewModel = feedbackFormViewModel;
        }

        public async Task HandleAutomaticFeedbackForms()
        {
            // If the NPS date has passed but the one-month window is also over, the schedule moves
            // to the next quarter and control falls through to the basic-form check, so at most
            // one form opens per call.
            if (await ShouldShowNpsForm())
            {
                if (IsNpsOneMonthRuleValid())
                {
                    await _npsFormViewModel.Show();
                    return;
                }

                _melranexLogger.Info("NextNpsDate has been ignored/not seen for one month, therefore it is being set to next quarter");
                await _npsRulesService.ResetNpsRules();
            }

            if (await ShouldShowBasicFeedback())
            {
                await _feedbackFormViewModel.Show(true);
            }
        }

        private async Task<bool> ShouldShowNpsForm()
        {
            var isNpsFormEnabled = await _featureToggleService.IsNpsFormEnabled();
            if (isNpsFormEnabled is false) return false;

            var npsFormTimestamp = await _npsManagementGrpcService.GetNextNpsTime();
            // No stored time means NPS has never been scheduled, so the rules are seeded and the
            // survey is not shown on this call.
            if (npsFormTimestamp is null)
            {
                await _npsRulesService.InitNpsRules();
                return false;
            }

            var npsTime = npsFormTimestamp.Value.ToUtcDateTimeFromUnixTimeInMilliseconds();
            // Both values are UTC, and the survey is due once now reaches or passes the stored
            // time.
            if (_dateTimeProvider.UtcNow < npsTime) return false;

            return true;
        }

        private bool IsNpsOneMonthRuleValid()
        {
            // True only while now is earlier than one month after the value GetCurrentQuarter
            // returns for now. If that value is D, the window closes at D plus one month.
            var nextNpsDatePlusMonth = _dateTimeProvider.UtcNow.GetCurrentQuarter().AddMonths(1);
            return nextNpsDatePlusMonth > _dateTimeProvider.UtcNow;
        }

        private async Task<bool> ShouldShowBasicFeedback()
        {
            var automaticFeedbackEnabled = await _featureToggleService.IsAutomaticFeedbackEnabled();

            if (_userSettingsManager.AreSettingsLoaded() is false || automaticFeedbackEnabled is false) return false;
            if (_userSettingsManager.GetIsFileAdded() is false || _userSettingsManager.GetLaunchCount() < FeedbackConstants.MINIMUM_LAUNCH_COUNT_FOR_BASIC_FEEDBACK) return false;
            // This compares local Now, while the NPS checks use UtcNow, and a time equal to the
            // stored one still blocks the form.
            if (_dateTimeProvider.Now <= _userSettingsManager.GetNextFeedbackTime()) return false;

            return true;
        }

        public Task OpenBasicFeedbackManually()
        {
            return _feedbackFormViewModel.Show(false);
        }
    }
}
