/*
 * Backs the star-rating feedback dialog by validating the rating and comment length, submitting
 * them through IFeedbackManager and routing to the busy or thanks screens through
 * IBasicFeedbackNavigator. Each way the dialog ends records analytics through
 * IFeedbackEventsService, and most of them also store a next show time. SendFeedback does not
 * await the submission, so a result can arrive after the dialog was closed. A cancellation token
 * source and a one-slot semaphore decide whether that late result is still applied or a cancel
 * message is handled instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.Feedback;
using EvriLix.FeedbackUI.Consts;
using EvriLix.FeedbackUI.Enums;
using EvriLix.FeedbackUI.Interfaces.Feedback;
using EvriLix.FeedbackUI.Messages;
using EvriLix.FeedbackUI.Messages.Feedback;
using EvriLix.FeedbackUI.Screens;
using EvriLix.Infrastructure.Feedback.Interfaces;

namespace EvriLix.FeedbackUI.ViewModels.Feedback
{
    public class FeedbackFormViewModel : BasicFeedbackScreen, IHandle<FeedbackCancelSubmissionMessage>
    {
        private readonly IFeedbackManager _feedbackManager;
        /// <summary>
        /// A single slot shared by SubmitFeedback and HandleAsync. Whichever takes it first does
        /// its work, and the other sees CurrentCount 0 and returns without acting.
        /// </summary>
        private readonly SemaphoreSlim _feedbackSemaphore = new SemaphoreSlim(1, 1);

        private readonly IBasicFeedbackNextDateHandler _basicFeedbackNextDateHandler;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IFeedbackEventsService _feedbackEventsService;
        private readonly IBasicFeedbackNavigator _basicFeedbackNavigator;

        /// <summary>
        /// Created at the start of each submission and set to null in its finally block. The
        /// closing paths cancel it so that a pending result is dropped.
        /// </summary>
        private CancellationTokenSource _cts;

        public FeedbackFormViewModel(IFeedbackManager feedbackManager,
            IEventAggregator eventAggregator,
            IBasicFeedbackNextDateHandler basicFeedbackNextDateHandler,
            IUserSettingsManager userSettingsManager,
            IFeedbackEventsService feedbackEventsService,
            IBasicFeedbackNavigator basicFeedbackNavigator
        )
            : base(eventAggregator)
        {
            // Subscribes so that HandleAsync receives FeedbackCancelSubmissionMessage on the
            // thread that published it.
            eventAggregator.SubscribeOnPublishedThread(this);
            _feedbackManager = feedbackManager;
            _basicFeedbackNextDateHandler = basicFeedbackNextDateHandler;
            _userSettingsManager = userSettingsManager;
            _feedbackEventsService = feedbackEventsService;
            _basicFeedbackNavigator = basicFeedbackNavigator;
        }

        private int _rating;
        private bool _isAutomatic;
        private bool _starsValid;
        private string _howCanWeImproveText;
        private int _inputLength;

        public int Rating
        {
            get => _rating;
            set
            {
                Set(ref _rating, value);
                StarsValid = true;
            }
        }

        public string HowCanWeImproveText
        {
            get => _howCanWeImproveText;
            set
            {
                Set(ref _howCanWeImproveText, value);
                StarsValid = true;
                // A null text counts as length 0, and the InputLength setter then refreshes the
                // warning flags.
                InputLength = value?.Length ?? 0;
            }
        }

        public int InputLength
        {
            get => _inputLength;
            set
            {
                Set(ref _inputLength, value);

                // The four derived flags below have no setters, so their change notifications are
                // raised whenever one of their inputs changes.
                NotifyProperties();
            }
        }

        public bool IsAutomatic
        {
            get => _isAutomatic;
            set => Set(ref _isAutomatic, value);
        }

        public bool StarsValid
        {
            get => _starsValid;
            set
            {
                Set(ref _starsValid, value);

                NotifyProperties();
            }
        }

        /// <summary>
        /// Text over the warning length shows yellow. Text over the maximum length, or a missing
        /// rating, shows red and disables sending, and red takes precedence over yellow.
        /// </summary>
        public bool ShowWarningText => InputLength > FeedbackConstants.WARNING_TEXT_LENGTH;
        public bool ShowYellowWarning => RedTextWarning is false && ShowWarningText;
        public bool RedTextWarning => StarsValid is false || InputLength > FeedbackConstants.MAX_TEXT_LENGTH;
        public bool SendButtonActive => RedTextWarning is false;

        public override Task OnAppShutDown()
        {
            // Shutdown publishes the close event but stores no next show time, unlike OnClose.
            PublishFeedbackCloseEvent();
            CancelSubmission();
            return Task.CompletedTask;
        }

        public override Task OnClose()
        {
            PublishFeedbackCloseEvent();
            SetNextDateOnClose();
            CancelSubmission();
            return Task.CompletedTask;
        }

        private void CancelSubmission()
        {
            _cts?.Cancel();
        }

        public async Task SendFeedback()
        {
            var isSuccess = ValidateInputs();
            // A rating below 1 stops here and turns the red warning on.
            if (isSuccess is false) return;

            // The submission is handed to TaskRunner.Run without being awaited here, and the busy
            // screen is shown next.
            TaskRunner.Run(SubmitFeedback);
            await _basicFeedbackNavigator.ChangeToBusy();
        }

        public async Task Cancel()
        {
            _basicFeedbackNextDateHandler.SetNextShowTime(FeedbackCloseMethod.Cancelled, IsAutomatic);
            PublishFeedbackCloseEvent();
            await ResolveDialog();
        }

        public async Task AskMeLater()
        {
            _basicFeedbackNextDateHandler.SetNextShowTime(FeedbackCloseMethod.Postponed, IsAutomatic);
            _feedbackEventsService.AskMeLater(_userSettingsManager.GetLaunchCount());

            await ResolveDialog();
        }

        public override Task Show(bool isAutomatic)
        {
            // Setting these through the properties also resets StarsValid to true, so a reopened
            // form shows no leftover red warning.
            Rating = 0;
            HowCanWeImproveText = string.Empty;
            IsAutomatic = isAutomatic;

            SendShowFeedbackScreenToAnalytics();

            return EventAggregator.PublishOnUIThreadAsync(new ActivateFeedbackDialogMessage(this));
        }

        private Task ReshowOnFailure()
        {
            // IsAutomatic is kept, so the reshown form still records its next show time as the
            // original automatic or manual form. No analytics show event is sent.
            Rating = 0;
            HowCanWeImproveText = string.Empty;

            return EventAggregator.PublishOnUIThreadAsync(new ActivateFeedbackDialogMessage(this));
        }

        private void SendShowFeedbackScreenToAnalytics()
        {
            var launchCount = _userSettingsManager.GetLaunchCount();

            if (IsAutomatic)
            {
                _feedbackEventsService.ShowFeedbackFormAutomatic(launchCount);
            }
            else
            {
                _feedbackEventsService.ShowFeedbackFormManual(launchCount);
            }
        }

        private void NotifyProperties()
        {
            NotifyOfPropertyChange(nameof(ShowWarningText));
            NotifyOfPropertyChange(nameof(ShowYellowWarning));
            NotifyOfPropertyChange(nameof(RedTextWarning));
            NotifyOfPropertyChange(nameof(SendButtonActive));
        }

        private void PublishFeedbackCloseEvent()
        {
            var launchCount = _userSettingsManager.GetLaunchCount();

            if (IsAutomatic)
            {
                _feedbackEventsService.FeedbackScreenCloseAutomatic(launchCount);
            }
            else
            {
                _feedbackEventsService.FeedbackScreenCloseManual(launchCount);
            }
        }

        private async Task SubmitFeedback()
        {
            _cts = new CancellationTokenSource();

            // A blank comment skips the server call and leaves result null, and the check below
            // treats null as success. For example, any rating with empty text goes straight to the
            // success handling without a request.
            var result = string.IsNullOrWhiteSpace(HowCanWeImproveText)
                ? null
                : await _feedbackManager.SubmitFeedback(Rating, HowCanWeImproveText);

            // The token is checked only after the request returns, so cancelling drops the result
            // rather than stopping the call. A held semaphore means HandleAsync is already
            // processing a cancel message.
            if (_cts?.Token.IsCancellationRequested is true || _feedbackSemaphore.CurrentCount == 0)
            {
                return;
            }

            await _feedbackSemaphore.WaitAsync();

            try
            {
                // null?.Success evaluates to null, and null is not false, so only an explicit
                // failure reaches this branch.
                if (result?.Success is false)
                {
                    _feedbackEventsService.SendFeedbackFail(result.Error);

                    await PostFeedbackHandle(false);
                    return;
                }

                // Published and awaited before navigating, so a FeedbackTextMessage handler such
                // as FeedbackThanksSupportViewModel has the text before a thanks screen appears.
                await EventAggregator.PublishOnUIThreadAsync(new FeedbackTextMessage(HowCanWeImproveText));

                _feedbackEventsService.SendFeedbackSuccess(_userSettingsManager.GetLaunchCount(), Rating);
                _basicFeedbackNextDateHandler.SetNextShowTime(FeedbackCloseMethod.Submitted, IsAutomatic);

                await PostFeedbackHandle(true);
            }
            finally
            {
                // Disposing the source and setting it to null turns later CancelSubmission calls
                // into no-ops through the null check.
                _cts?.Dispose();

                _cts = null;

                _feedbackSemaphore.Release();
            }
        }

        private async Task PostFeedbackHandle(bool isSuccess)
        {
            if (isSuccess is false)
            {
                await ReshowOnFailure();
                return;
            }

            // Ratings at or below HIGHEST_NEGATIVE_RATING lead to the screen that offers a support
            // request, and higher ratings get the plain thanks screen.
            if (Rating <= FeedbackConstants.HIGHEST_NEGATIVE_RATING)
            {
                await _basicFeedbackNavigator.ChangeToThanksSupport();
            }
            else
            {
                await _basicFeedbackNavigator.ChangeToThanks();
            }
        }

        private void SetNextDateOnClose()
        {
            _basicFeedbackNextDateHandler.SetNextShowTime(FeedbackCloseMethod.Closed, _isAutomatic);
        }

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

        public async Task HandleAsync(FeedbackCancelSubmissionMessage message, CancellationToken cancellationToken)
        {
            // If SubmitFeedback holds the slot, it is already applying a result, so the cancel
            // message is ignored.
            if (_feedbackSemaphore.CurrentCount == 0)
            {
                return;
            }

            await _feedbackSemaphore.WaitAsync();

            // Any exception from these steps is swallowed, and the finally block still frees the
            // slot.
            try
            {
                CancelSubmission();
                PublishFeedbackCloseEvent();
                SetNextDateOnClose();
            }
            catch (Exception)
            {
            }
            finally
            {
                _feedbackSemaphore.Release();
            }
        }
    }
}
