/*
 * Collects an optional comment for a chosen rating and submits it once. Send trims the comment to
 * the limit, and closing the window submits an empty comment. Both go through StartSubmission,
 * where ShowThankYou acts as a one-shot guard, so only the first of them reaches the Firestore
 * manager. GotIt only raises CloseRequested.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.UI.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Feedback;
using EvriLix.UI.Feedback.Banner;

namespace EvriLix.UI.Feedback.Comment.ViewModels;

public partial class FeedbackCommentViewModel : BaseViewModel
{
    private const string RATING_WORSE = "Worse";
    private const string RATING_NO_DIFFERENCE = "No difference";
    private const string RATING_BETTER = "Better";

    public static int MaxCommentLength => 3000;
    /// <summary>
    /// For a 3005-character comment the counter reads 3005/3000, IsOverLimit is true and
    /// OverLimitCounter shows that text. At or below 3000 characters it is empty.
    /// </summary>
    public string CharacterCount => $"{Comment.Length}/{MaxCommentLength}";
    public bool IsOverLimit => Comment.Length > MaxCommentLength;
    public string OverLimitCounter => IsOverLimit ? CharacterCount : string.Empty;

    public event Action? CloseRequested;

    private readonly FeedbackOption _rating;
    private readonly IFeedbackCommentFirestoreManager _firestoreManager;
    private readonly EvriLix.Shared.Contracts.IExceptionHandler<FeedbackCommentViewModel> _exceptionHandler;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CharacterCount))]
    [NotifyPropertyChangedFor(nameof(IsOverLimit))]
    [NotifyPropertyChangedFor(nameof(OverLimitCounter))]
    private string _comment = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private bool _showThankYou;

    public FeedbackCommentViewModel(
        FeedbackOption rating,
        IFeedbackCommentFirestoreManager firestoreManager,
        EvriLix.Shared.Contracts.IExceptionHandler<FeedbackCommentViewModel> exceptionHandler)
    {
        _rating = rating;
        _firestoreManager = firestoreManager;
        _exceptionHandler = exceptionHandler;
    }

    [RelayCommand]
    private void Send()
    {
        StartSubmission(TrimToMaxLength(Comment));
    }

    [RelayCommand]
    private void GotIt()
    {
        CloseRequested?.Invoke();
    }

    [RelayCommand]
    private void WindowClosed()
    {
        StartSubmission(string.Empty);
    }

    private void StartSubmission(string comment)
    {
        if (ShowThankYou)
        {
            return;
        }
        ShowThankYou = true;
        // The submission is fire-and-forget: the caller returns at once, and SubmitAsync catches
        // its own failures and reports them as warnings.
        _ = SubmitAsync(comment);
    }

    private async System.Threading.Tasks.Task SubmitAsync(string comment)
    {
        try
        {
            await _firestoreManager.Submit(RatingToString(_rating), comment);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Failed submitting feedback comment");
        }
    }

    /// <summary>
    /// Slicing keeps the first 3000 characters, and a comment of exactly 3000 characters is
    /// returned unchanged.
    /// </summary>
    private static string TrimToMaxLength(string comment)
    {
        return comment.Length <= MaxCommentLength
            ? comment
            : comment[..MaxCommentLength];
    }

    /// <summary>
    /// An undefined enum value throws here. Because the call is evaluated inside SubmitAsync's try,
    /// the exception is reported as a warning.
    /// </summary>
    private static string RatingToString(FeedbackOption rating) => rating switch
    {
        FeedbackOption.Worse => RATING_WORSE,
        FeedbackOption.NoDifference => RATING_NO_DIFFERENCE,
        FeedbackOption.Better => RATING_BETTER,
        _ => throw new ArgumentOutOfRangeException(nameof(rating), rating, "Unknown feedback option."),
    };
}
