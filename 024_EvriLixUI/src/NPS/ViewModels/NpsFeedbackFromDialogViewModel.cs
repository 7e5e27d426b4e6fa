/*
 * Backs a modal feedback dialog: a request notification opens the dialog on the main thread with
 * this instance as its data context, and the dialog's bindings drive the rating, comment and
 * submit state. Submitting sends the rating and an optional comment to the feedback store, records
 * a timestamp in key-value storage on success, and sets flags for errors or success. Validation
 * flags feed IsSendEnabled through change notifications.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Feedback;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.UI.Core;
using EvriLix.UI.NPS.Views;
using OneOf.Types;
using Application = System.Windows.Application;

namespace EvriLix.UI.NPS.ViewModels;

public partial class NpsFeedbackFromDialogViewModel : BaseViewModel, INotificationHandler<NpsFormRequested>
{
	/// <summary>
	/// Comments of this length or longer set the text error, so a 3000-character comment already
	/// disables sending.
	/// </summary>
	private const int MAX_CHARACTER_LENGTH = 3000;

	private readonly IExceptionHandler<NpsFeedbackFromDialogViewModel> _exceptionHandler;
	private readonly IFeedbackFirestoreManager _feedbackFirestoreManager;
	private readonly IKeyValueStorageService _keyValueStorageService;
	private readonly IMainThreadScheduler _mainThreadScheduler;
	private readonly TimeProvider _timeProvider;

	public NpsFeedbackFromDialogViewModel(
		IExceptionHandler<NpsFeedbackFromDialogViewModel> exceptionHandler,
		IFeedbackFirestoreManager feedbackFirestoreManager,
        IKeyValueStorageService keyValueStorageService,
        ITimeProvidersSource timeProvidersSource,
		IMainThreadScheduler mainThreadScheduler)
	{
		_feedbackFirestoreManager = feedbackFirestoreManager;
        _keyValueStorageService = keyValueStorageService;
        _timeProvider = timeProvidersSource.Default;
        _exceptionHandler = exceptionHandler;
		_mainThreadScheduler = mainThreadScheduler;
	}

	public Task Handle(NpsFormRequested notification, CancellationToken cancellationToken)
	{
		return _mainThreadScheduler.InvokeAsync(
			() =>
			{
				// The dialog binds to this instance, so the rating and text stay in these fields
				// when the same instance opens the dialog again.
				new NpsFeedbackFormDialogView { DataContext = this, Owner = System.Windows.Application.Current.MainWindow }
					.ShowDialog();
			}
		);
	}

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ShowTextBox))]
	[NotifyPropertyChangedFor(nameof(IsSendEnabled))]
	private int? _selectedButtonValue;

	/// <summary>
	/// Hidden when nothing is rated or the rating is 7 or 8; a rating of 9 or 3, for example, shows
	/// it.
	/// </summary>
	public bool ShowTextBox =>
		SelectedButtonValue is not (null or 7 or 8);

	/// <summary>
	/// A comment error blocks sending only while the box is shown, while the no-rating error always
	/// blocks it.
	/// </summary>
	public bool IsSendEnabled =>
		(!ShowTextBox || string.IsNullOrEmpty(TextBoxErrorText)) && !ShowNoRatingError;

	[RelayCommand]
	private async Task Submit()
	{
		ShowNpsSubmitError = false;

		if (!SelectedButtonValue.HasValue)
		{
			ShowNoRatingError = true;
			return;
		}

		try
		{
			IsSubmitInProgress = true;

			// A hidden box contributes no comment, even if text was typed before the rating
			// changed.
			var comment = ShowTextBox ? TextBoxText : string.Empty;

			var submitResult = await _feedbackFirestoreManager
				.SubmitNps(SelectedButtonValue.Value, comment);

			// The second OneOf case counts as failure, so the timestamp is not written.
			if (submitResult.IsT1)
			{
				ShowNpsSubmitError = true;
				return;
			}

			// Update feedback timestamp
			var utcNowTimestamp = _timeProvider.GetUtcNow().ToUnixTimeMilliseconds().ToString();
			// Stored as Unix milliseconds text, and written only after a successful submission.
			await _keyValueStorageService.SetValue("nps_win_submit_timestamp", utcNowTimestamp);

			// Show success popup
			NpsSubmittedSuccessfuly = true;
		}
		catch (Exception ex)
		{
			_exceptionHandler.HandleAsWarning(ex, "Failed submitting NPS feedback");
			ShowNpsSubmitError = true;
		}
		finally
		{
			IsSubmitInProgress = false;
		}
	}

	[ObservableProperty]
	private bool _isSubmitInProgress;

	[ObservableProperty] private string _textBoxText = string.Empty;
	partial void OnTextBoxTextChanged(string value) =>
		TextBoxErrorText = value.Length >= MAX_CHARACTER_LENGTH
			? EvriLix.Resources.LanguageTranslations.Translations.NpsTextBoxMaxCharacterError
			: string.Empty;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsSendEnabled))]
	private string _textBoxErrorText = string.Empty;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsSendEnabled))]
	private bool _showNoRatingError;
	/// <summary>
	/// Picking any rating clears the error that Submit raised for a missing one.
	/// </summary>
	partial void OnSelectedButtonValueChanged(int? value) =>
		ShowNoRatingError = false;

	[ObservableProperty]
	private bool _showNpsSubmitError;

	[ObservableProperty]
	private bool _npsSubmittedSuccessfuly;
}
