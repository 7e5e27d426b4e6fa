/*
 * NPS form where the user picks a score button and may type a comment. Length properties drive
 * yellow and red warnings, and submit is enabled only when a score is chosen and the text is
 * within the maximum. Sending hands the score and text to the submission service, and asking later
 * updates the rules; both then resolve the dialog. Each showing clears the form, and closing
 * resets the rules.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using EvriLix.FeedbackUI.Consts;
using EvriLix.FeedbackUI.Interfaces.Nps;
using EvriLix.FeedbackUI.Messages;
using EvriLix.FeedbackUI.Screens;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FeedbackUI.ViewModels.NPS
{
    public class NpsFormViewModel : NpsScreen
    {
        private readonly IMelranexLogger _logger;
        private readonly INpsRulesService _npsRulesService;
        private readonly INpsSubmissionService _npsSubmissionService;

        private string _inputText;
        private int? _selectedButton;

        public NpsFormViewModel(
            IEventAggregator eventAggregator,
            IMelranexLogger logger,
            INpsRulesService npsRulesService,
            INpsSubmissionService npsSubmissionService) : base(eventAggregator)
        {
            _logger = logger;
            _npsRulesService = npsRulesService;
            _npsSubmissionService = npsSubmissionService;
        }

        public string InputText
        {
            get => _inputText;
            set
            {
                // The length-derived properties have no setters, so each text change must raise
                // their notifications for bound views to refresh.
                Set(ref _inputText, value);
                NotifyProperties();
            }
        }

        public int? SelectedButton
        {
            get => _selectedButton;
            set
            {
                Set(ref _selectedButton, value);
                NotifyOfPropertyChange(nameof(IsSubmitEnabled));
            }
        }

        public int InputLength => InputText?.Length ?? 0;

        [UsedImplicitly]
        public bool ShowYellowWarning => !ShowRedWarning && FeedbackConstants.WARNING_TEXT_LENGTH < InputLength;

        [UsedImplicitly]
        public bool ShowRedWarning => FeedbackConstants.MAX_TEXT_LENGTH < InputLength;

        [UsedImplicitly]
        public bool IsSubmitEnabled => !ShowRedWarning && SelectedButton.HasValue;

        [UsedImplicitly]
        public void SendFeedback()
        {
            // Without a score, nothing is submitted and the dialog stays open; only a warning is
            // logged.
            if (!SelectedButton.HasValue)
            {
                _logger.Warning("Not sending NPS form, because no button was selected");
                return;
            }

            _npsSubmissionService.SubmitFeedback(SelectedButton.Value, InputText);
            ResolveDialog();
        }

        [UsedImplicitly]
        public void AskMeLater()
        {
            _npsRulesService.SetNpsRulesOnAskMeLater();
            ResolveDialog();
        }

        public override Task Show()
        {
            return EventAggregator.PublishOnUIThreadAsync(new ActivateFeedbackDialogMessage(this));
        }

        public override Task OnShow()
        {
            // Going through the setters raises the change notifications, so a reused form shows
            // empty text and no score.
            InputText = string.Empty;
            SelectedButton = null;
            return Task.CompletedTask;
        }

        public override Task OnClose()
        {
            _npsRulesService.ResetNpsRules();
            return Task.CompletedTask;
        }

        private void NotifyProperties()
        {
            NotifyOfPropertyChange(nameof(InputLength));
            NotifyOfPropertyChange(nameof(ShowYellowWarning));
            NotifyOfPropertyChange(nameof(ShowRedWarning));
            NotifyOfPropertyChange(nameof(IsSubmitEnabled));
        }
    }
}
