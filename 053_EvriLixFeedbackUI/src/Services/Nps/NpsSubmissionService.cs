/*
 * Submits an NPS score and comment through IFeedbackManager and reports the outcome with a toast
 * published on the UI thread. Only a successful result advances the NPS schedule. A failed result
 * or an exception from SubmitNps leaves the schedule unchanged and shows the failure toast.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Languages;
using EvriLix.Infrastructure.Feedback.Interfaces;
using EvriLix.FeedbackUI.Interfaces.Nps;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FeedbackUI.Services.Nps
{
    public class NpsSubmissionService : INpsSubmissionService
    {
        private readonly IFeedbackManager _feedbackManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMelranexLogger _logger;
        private readonly INpsRulesService _npsRulesService;

        public NpsSubmissionService(IFeedbackManager feedbackManager, IEventAggregator eventAggregator, IMelranexLogger logger, INpsRulesService npsRulesService)
        {
            _feedbackManager = feedbackManager;
            _eventAggregator = eventAggregator;
            _logger = logger;
            _npsRulesService = npsRulesService;
        }

        public async Task SubmitFeedback(int score, string feedback)
        {
            try
            {
                var result = await _feedbackManager.SubmitNps(score, feedback);

                if (result.Success is false)
                {
                    // The publish task is discarded rather than awaited, so the method returns
                    // without waiting for the toast.
                    _ = _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(Strings.NpsFormSubmitFailureToast, ToastNotificationResult.Failure, true));
                    return;
                }

                // This runs before the success toast. An exception here is caught below and shows
                // the failure toast, even though SubmitNps already succeeded.
                await _npsRulesService.SetNpsRulesOnSubmit();

                _ = _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(Strings.NpsFormSubmitSuccessToast, ToastNotificationResult.Success, true));
            }
            catch (Exception e)
            {
                _logger.Error("Failed submitting NPS-form", e);
                _ = _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(Strings.NpsFormSubmitFailureToast, ToastNotificationResult.Failure, true));
            }
        }
    }
}
