/*
 * Drives the feedback form: a star rating and free text with length limits, warning flags derived
 * for the view, analytics events, and the schedule for the next time the form shows. Activation
 * resets the inputs. SendFeedback validates the rating, starts the upload in the background and
 * asks the host to close at once, reporting the result later through FeedbackSubmitted. Cancel,
 * AskMeLater, closing and a finished submission each map to a CloseMethod. SetNextShowTime turns
 * that into a delay stored through the user settings manager, only for automatic shows except
 * after a submission.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Infrastructure.Feedback.Interfaces;
using EvriLix.Logging.Interfaces;
using EvriLix.Onboarding.Feedback.Enums;
using EvriLix.Onboarding.Feedback.Messages;
using EvriLix.Onboarding.Feedback.Models;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Onboarding.Feedback.ViewModels
{
    [AppScope(Scope.Single, isGlobal: false)]
    public class FeedbackFormViewModel : ViewModels.Abstract.FeedbackFormBaseViewModel
    {
        /// <summary>
        /// Records why the form went away; each value selects a rescheduling rule in
        /// SetNextShowTime.
        /// </summary>
        private enum CloseMethod
        {
            Cancelled,
            Closed,
            Postponed,
            Submitted
        }

        /// <summary>
        /// Delay amounts passed to SetDelayFeedback; SixMonths is the only one passed with
        /// TimeInterval.Month, and the others pass no unit.
        /// </summary>
        private const int OneDay = 1;
        private const int OneWeek = 7;
        private const int TwoWeeks = 14;
        private const int SixMonths = 6;
        /// <summary>
        /// Analytics values that tell an automatic show (1) from a manual one (ManualShow, left at
        /// 0).
        /// </summary>
        private static ulong AutoShow = 1;
        private static ulong ManualShow;

        /// <summary>
        /// Text limits: above 2500 characters a warning shows, and above 3000 it turns red and
        /// sending is disabled.
        /// </summary>
        public const int MaxTextLength = 3000;
        public const int WarningTextLength = 2500;

        private readonly IFeedbackManager _feedbackManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IAnalyticsService _analyticsService;
        private readonly IMelranexLogger _logger = Logging.MelranexLoggerInitializer.GetInstance();

        /// <summary>
        /// Created for each send, then disposed and cleared when the submit task ends, so
        /// CancelSubmission does nothing between submissions.
        /// </summary>
        private CancellationTokenSource? _cts;

        private int _rating = 0;
        private bool _isAutomatic = false;
        private bool _starsValid;
        private string? _howCanWeImproveText;
        private int _inputLength;

        /// <summary>
        /// Any rating assignment, even 0, marks the stars valid; only ValidateInputs can mark them
        /// invalid.
        /// </summary>
        public int Rating {
            get => _rating;
            set {
                Set(ref _rating, value);
                StarsValid = true;
            }
        }

        /// <summary>
        /// Null text counts as length 0.
        /// </summary>
        public string? HowCanWeImproveText {
            get => _howCanWeImproveText;
            set {
                Set(ref _howCanWeImproveText, value);
                StarsValid = true;
                InputLength = value?.Length ?? 0;
            }
        }

        /// <summary>
        /// InputLength and StarsValid feed the computed warning properties, so their setters also
        /// raise change notifications for those properties.
        /// </summary>
        public int InputLength {
            get => _inputLength;
            set {
                Set(ref _inputLength, value);
                NotifyProperties();
            }
        }

        public bool IsAutomatic {
            get => _isAutomatic;
            set => Set(ref _isAutomatic, value);
        }

        public bool StarsValid {
            get => _starsValid;
            set {
                Set(ref _starsValid, value);
                NotifyProperties();
            }
        }

        /// <summary>
        /// With valid stars, 2600 characters shows the yellow warning, while 3100 shows red instead
        /// of yellow and disables Send. Invalid stars make the warning red at any length.
        /// </summary>
        public bool ShowWarningText => WarningTextLength < InputLength;
        public bool ShowYellowWarning => !RedTextWarning && ShowWarningText;
        public bool RedTextWarning => !StarsValid || (MaxTextLength < InputLength);
        public bool SendButtonActive => !RedTextWarning;

        /// <summary>
        /// This event will fire with the result of sending the feedback.
        /// </summary>
        public event EventHandler<FeedbackSubmit>? FeedbackSubmitted;

        private void OnFeedbackSubmitted(bool success)
        {
            FeedbackSubmitted?.Invoke(this, new FeedbackSubmit(success, Rating));
        }

        public FeedbackFormViewModel(
            IFeedbackManager feedbackManager,
            IEventAggregator eventAggregator,
            IUserSettingsManager userSettingsManager,
            IAnalyticsService analyticsService)
        {
            _feedbackManager = feedbackManager;
            _eventAggregator = eventAggregator;
            _userSettingsManager = userSettingsManager;
            _analyticsService = analyticsService;
        }

        public void CancelSubmission() => _cts?.Cancel();

        /// <summary>
        /// Closes the form right away with Continue without waiting for the upload; the outcome
        /// arrives through FeedbackSubmitted. Only the rating is checked here, not the text length.
        /// </summary>
        public void SendFeedback()
        {
            if (!ValidateInputs())
            {
                return;
            }

            _cts = new CancellationTokenSource();
            TaskRunner.Run(SubmitFeedback);
            TryClose(FeedbackFormAction.Continue);
        }

        /// <summary>
        /// Cancelled leaves the schedule unchanged.
        /// </summary>
        public void Cancel()
        {
            SetNextShowTime(CloseMethod.Cancelled);
            TryClose(FeedbackFormAction.Cancel);
        }

        /// <summary>
        /// Reschedules only for an automatic show; after a manual show this only closes the form
        /// and posts the event.
        /// </summary>
        public void AskMeLater()
        {
            SetNextShowTime(CloseMethod.Postponed);
            TryClose(FeedbackFormAction.Postpone);
            PostGaEvent(AnalyticsAction.FeedbackPopupPostpone);
        }

        /// <summary>
        /// Both assignments also set StarsValid to true, so a fresh form shows no red warning until
        /// Send is pressed with no rating.
        /// </summary>
        protected override void OnActivated()
        {
            Rating = 0;
            HowCanWeImproveText = string.Empty;

            PostGaEvent(AnalyticsAction.FeedbackPopupShow);
        }

        protected override void OnClosed()
        {
            SetNextShowTime(CloseMethod.Closed);
        }

        /// <summary>
        /// Actions not listed are ignored, and the label is always the launch count. Show and close
        /// events report 1 or 0 for an automatic or manual show, the send event reports the rating,
        /// and the postpone event sends no value.
        /// </summary>
        internal void PostGaEvent(AnalyticsAction action)
        {
            switch (action)
            {
                case AnalyticsAction.FeedbackPopupShow:
                    _analyticsService.FireEvent(
                        AnalyticsCategory.Feedback,
                        action,
                        label: _userSettingsManager.GetLaunchCount().ToString(),
                        value: IsAutomatic ? AutoShow : ManualShow);
                    break;
                case AnalyticsAction.FeedbackPopupClose:
                    _analyticsService.FireEvent(
                        AnalyticsCategory.Feedback,
                        action,
                        label: _userSettingsManager.GetLaunchCount().ToString(),
                        value: IsAutomatic ? AutoShow : ManualShow);
                    break;
                case AnalyticsAction.FeedbackFormSend:
                    _analyticsService.FireEvent(
                        AnalyticsCategory.Feedback,
                        action,
                        label: _userSettingsManager.GetLaunchCount().ToString(),
                        value: (ulong)Rating);
                    break;
                case AnalyticsAction.FeedbackPopupPostpone:
                    _analyticsService.FireEvent(
                        AnalyticsCategory.Feedback,
                        action,
                        label: _userSettingsManager.GetLaunchCount().ToString(),
                        value: null);
                    break;
            }
        }

        /// <summary>
        /// Only FeedbackFormFailure is sent, with the given label; other actions are ignored.
        /// </summary>
        internal void PostGaEvent(AnalyticsAction action, string label)
        {
            if (action == AnalyticsAction.FeedbackFormFailure)
            {
                _analyticsService.FireEvent(
                    AnalyticsCategory.Feedback,
                    action,
                    label,
                    null);
            }
        }

        private void NotifyProperties()
        {
            NotifyOfPropertyChange(nameof(ShowWarningText));
            NotifyOfPropertyChange(nameof(ShowYellowWarning));
            NotifyOfPropertyChange(nameof(RedTextWarning));
            NotifyOfPropertyChange(nameof(SendButtonActive));
        }

        /// <summary>
        /// Blank or whitespace text skips the upload, yet the text message and the send event are
        /// still posted. Cancellation is checked only after that point, so it does not stop the
        /// upload; it only suppresses the success event and the Submitted schedule. Any exception
        /// is logged and reported as a failure with its message, and the success and schedule steps
        /// are skipped.
        /// </summary>
        private async Task SubmitFeedback()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(HowCanWeImproveText))
                {
                    // The returned value is discarded; only an exception counts as a failure.
                    _ = await _feedbackManager.SubmitFeedback(Rating, HowCanWeImproveText);
                }

                _eventAggregator.PublishOnUIThread(new FeedbackTextMessage(HowCanWeImproveText));
                PostGaEvent(AnalyticsAction.FeedbackFormSend);

                if (_cts?.Token.IsCancellationRequested == true)
                {
                    return;
                }

                OnFeedbackSubmitted(true);
                SetNextShowTime(CloseMethod.Submitted);
            }
            catch (Exception e)
            {
                _logger.Error("Error while submitting feedback", e, Logging.Enums.MelranexLoggerScope.Private);
                Console.WriteLine(e);
                OnFeedbackSubmitted(false);
                PostGaEvent(AnalyticsAction.FeedbackFormFailure, e.Message);
            }
            finally
            {
                // Clearing the field after disposal keeps a later CancelSubmission from reaching a
                // disposed source.
                _cts?.Dispose();
                _cts = null;
            }
        }

        /// <summary>
        /// A rating below 1, meaning no stars were chosen, fails validation and turns the warning
        /// red.
        /// </summary>
        private bool ValidateInputs()
        {
            if (Rating < 1)
            {
                StarsValid = false;
                return false;
            }

            StarsValid = true;

            return true;
        }

        /// <summary>
        /// Closing and postponing reschedule only automatic shows, submitting always reschedules,
        /// and an undefined enum value throws.
        /// </summary>
        private void SetNextShowTime(CloseMethod closeMethod)
        {
            switch (closeMethod)
            {
                case CloseMethod.Cancelled:
                    return;
                case CloseMethod.Closed:
                    if (IsAutomatic)
                    {
                        CalculateClosedAutomatic();
                    }

                    return;
                case CloseMethod.Postponed:
                    if (IsAutomatic)
                    {
                        CalculatePostponed();
                    }

                    return;
                case CloseMethod.Submitted:
                    CalculateSubmitted();
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(closeMethod), closeMethod, null);
            }
        }

        /// <summary>
        /// First, close, show again in 7 days.
        /// Second, close, show again in 14 days.
        /// After that, it shows after 6 months.
        /// </summary>
        private void CalculateClosedAutomatic()
        {
            // Without loaded settings the schedule is left as it is; CalculatePostponed and
            // CalculateSubmitted return early in the same way.
            if (!_userSettingsManager.AreSettingsLoaded())
            {
                return;
            }

            // The closed count is read here but never raised. A count of 0 gives 7 days, 1 gives
            // 14 days, and 2 or more resets the count to 0 with a 6-month delay.
            if (_userSettingsManager.GetFeedbackClosedCount() < 1)
            {
                _userSettingsManager.SetDelayFeedback(OneWeek);
                return;
            }

            if (_userSettingsManager.GetFeedbackClosedCount() < 2)
            {
                _userSettingsManager.SetDelayFeedback(TwoWeeks);
                return;
            }

            _userSettingsManager.SetFeedbackClosedCount(0);
            _userSettingsManager.SetDelayFeedback(SixMonths, TimeInterval.Month);
        }

        /// <summary>
        /// Postpone, show again tomorrow.
        /// </summary>
        private void CalculatePostponed()
        {
            if (!_userSettingsManager.AreSettingsLoaded())
            {
                return;
            }

            // Unlike closing, postponing leaves the closed count as it is.
            _userSettingsManager.SetDelayFeedback(OneDay);
        }

        /// <summary>
        /// After sending feedback
        /// Show again in 6 months and set closed count to 0.
        /// </summary>
        private void CalculateSubmitted()
        {
            if (!_userSettingsManager.AreSettingsLoaded())
            {
                return;
            }

            _userSettingsManager.SetFeedbackClosedCount(0);
            _userSettingsManager.SetDelayFeedback(SixMonths, TimeInterval.Month);
            // Stored as local time from DateTime.Now.
            _userSettingsManager.SetLastFeedbackTime(DateTime.Now);
        }
    }
}
