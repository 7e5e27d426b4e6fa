/*
 * Sends a user's rating and comment as a new Firestore document, building the fields from the
 * signed-in user's subscription, the app version and the current UTC time. Submit checks for a
 * user, cleans the comment, names the document and then hands the create call to
 * SubmitWithRetries. SubmitWithRetries tries the call up to three times, doubling the delay
 * between attempts. Failures are reported as warnings through the exception handler and never
 * reach the caller.
 */
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Feedback;
using EvriLix.Shared.Contracts.Firestore;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Core.ApplicationSettings;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;
using EvriLix.Shared.Models.Firestore;

namespace EvriLix.Shared.Services.Firestore;

internal class FeedbackCommentFirestoreManager : IFeedbackCommentFirestoreManager
{
    private const string SUBSCRIPTION_TYPE_FREEMIUM_VALUE = "freemium";
    private const string SUBSCRIPTION_TYPE_PREMIUM_VALUE = "premium";
    private const string PLATFORM_VALUE = "win";
    /// <summary>
    /// This is the delay before the second attempt and it doubles after each failure, so with three
    /// attempts the waits are 2s and then 4s.
    /// </summary>
    internal static readonly TimeSpan InitialRetryDelay = TimeSpan.FromSeconds(2);
    internal const int MaxSubmitAttempts = 3;

    private readonly Contracts.IExceptionHandler<FeedbackCommentFirestoreManager> _exceptionHandler;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly ITimeProvidersSource _timeProvidersSource;
    private readonly IFirestoreApiService _firestoreApiService;

    public FeedbackCommentFirestoreManager(
        IFirestoreApiService firestoreApiService,
        Contracts.IExceptionHandler<FeedbackCommentFirestoreManager> exceptionHandler,
        ICurrentUserProvider currentUserProvider,
        ITimeProvidersSource timeProvidersSource)
    {
        _firestoreApiService = firestoreApiService;
        _exceptionHandler = exceptionHandler;
        _currentUserProvider = currentUserProvider;
        _timeProvidersSource = timeProvidersSource;
    }

    public async Task Submit(string rating, string comment)
    {
        var user = _currentUserProvider.User;
        // Without a user there is no subscription to report, so the call logs a warning and
        // returns without throwing.
        if (user is null)
        {
            _exceptionHandler.HandleAsWarning(new InvalidOperationException("Cannot send feedback comment, user not authenticated."), "Failed saving feedback comment");
            return;
        }

        comment = FeedbackSanitizationHelper.ReplaceFirebaseForbiddenCharacters(comment);
        comment = FeedbackSanitizationHelper.Sanitize(comment);

        string documentName = GetUniqueDocumentName();
        // Each field maps to a one-entry dictionary that names its Firestore value type. The "id"
        // field repeats the document name, and "date" is sent as a timestamp rather than a string.
        var fields = new Dictionary<string, Dictionary<FirestoreDataType, object>>
        {
            ["id"] = new() { [FirestoreDataType.StringValue] = documentName },
            ["rating"] = new() { [FirestoreDataType.StringValue] = rating },
            ["feedback"] = new() { [FirestoreDataType.StringValue] = comment },
            ["platform"] = new() { [FirestoreDataType.StringValue] = PLATFORM_VALUE },
            ["version"] = new() { [FirestoreDataType.StringValue] = CoreSettings.Version },
            ["subscription_type"] = new() { [FirestoreDataType.StringValue] = GetSubscriptionType(user.Subscription.Type) },
            ["date"] = new() { [FirestoreDataType.TimestampValue] = _timeProvidersSource.Default.GetUtcNow() }
        };

        var request = new FirestoreDocumentRequest { Fields = fields };

        await SubmitWithRetries(() => _firestoreApiService.CreateFeedbackCommentDocument(documentName, request));
    }

    // Timestamp with a GUID suffix to keep document names unique.
    private string GetUniqueDocumentName()
    {
        DateTimeOffset now = _timeProvidersSource.Default.GetUtcNow();
        // The "ffff" part adds ten-thousandths of a second, so names sort by creation time ahead
        // of the GUID part.
        return $"{now:yyyyMMdd-HHmmss-ffff}-{Guid.NewGuid()}";
    }

    private async Task SubmitWithRetries(Func<Task> submit)
    {
        TimeSpan delay = InitialRetryDelay;

        for (int attempt = 1; attempt <= MaxSubmitAttempts; attempt++)
        {
            try
            {
                await submit();
                return;
            }
            catch (Exception exception)
            {
                // Every failed attempt is logged, including the last one. After the final attempt
                // the method returns quietly instead of rethrowing, so Submit completes even when
                // nothing was saved.
                _exceptionHandler.HandleAsWarning(exception, $"Failed saving feedback comment, attempt {attempt} of {MaxSubmitAttempts}");

                if (attempt == MaxSubmitAttempts)
                {
                    return;
                }

                // The wait runs on the source's default time provider, so it follows that
                // provider's clock.
                await Task.Delay(delay, _timeProvidersSource.Default);
                delay *= 2;
            }
        }
    }

    /// <summary>
    /// Any subscription type other than Premium is reported as freemium.
    /// </summary>
    private static string GetSubscriptionType(UserSubscriptionType value) => value switch
    {
        UserSubscriptionType.Premium => SUBSCRIPTION_TYPE_PREMIUM_VALUE,
        _ => SUBSCRIPTION_TYPE_FREEMIUM_VALUE
    };
}
