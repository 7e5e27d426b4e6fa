/*
 * Sends a net promoter score and a comment from the signed-in user to Firestore as a new NPS
 * document. SubmitNps requires an authenticated user and gets an anonymous token through
 * IFirestoreApiService. It then sanitizes the comment, builds typed Firestore fields that include
 * platform, app version and subscription tier, and posts them under a name made of a timestamp and
 * a GUID. Any exception along the way is logged as a warning and returned as an Error result
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Feedback;
using EvriLix.Shared.Contracts.Firestore;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Core.ApplicationSettings;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;
using EvriLix.Shared.Models.Firestore;
using OneOf;
using OneOf.Types;

namespace EvriLix.Shared.Services.Firestore;

internal class FeedbackFirestoreManager : IFeedbackFirestoreManager
{
    private const string USER_TYPE_B2C_VALUE = "b2c";
    private const string SUBSCRIPTION_TYPE_FREEMIUM_VALUE = "freemium";
    private const string SUBSCRIPTION_TYPE_PREMIUM_VALUE = "premium";

    private const string PLATFORM_VALUE = "win";

    private readonly Contracts.IExceptionHandler<FeedbackFirestoreManager> _exceptionHandler;

    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IFirestoreApiService _firestoreApiService;

    public FeedbackFirestoreManager(
        IFirestoreApiService firestoreApiService,
        Contracts.IExceptionHandler<FeedbackFirestoreManager> exceptionHandler,
        ICurrentUserProvider currentUserProvider
    )
    {
        _currentUserProvider = currentUserProvider;
        _firestoreApiService = firestoreApiService;
        _exceptionHandler = exceptionHandler;
    }

    public async Task<OneOf<Success, Error>> SubmitNps(int score, string feedback)
    {
        try
        {
            // The user check comes before any network call, so an unauthenticated call fails
            // without contacting the service.
            User currentUser = _currentUserProvider.User ?? throw new InvalidOperationException("Failed sending NPS feedback, user not authenticated.");

            // The write is authorized by this anonymous sign-in token, not by the app user's
            // identity; the user only supplies the subscription tier.
            UserCredentialsResponse userCredentials = await _firestoreApiService.SignInAnonymously();

            // Sanitizing happens after sign-in, so a sign-in failure skips it, and the sanitized
            // text replaces the parameter for the rest of the method.
            feedback = FeedbackSanitizationHelper.Sanitize(feedback);

            // Each field maps to a single-entry dictionary keyed by FirestoreDataType, mirroring
            // Firestore's REST value objects, where each field holds exactly one typed value. The
            // score is stored as given, with no range check in this method.
            Dictionary<string, Dictionary<FirestoreDataType, object>> fields = new Dictionary<string, Dictionary<FirestoreDataType, object>>
            {
                {
                    "score",
                    new Dictionary<FirestoreDataType, object>
                    {
                        { FirestoreDataType.IntegerValue, score }
                    }
                },
                {
                    "feedback",
                    new Dictionary<FirestoreDataType, object>
                    {
                        { FirestoreDataType.StringValue, feedback }
                    }
                },
                {
                    "platform",
                    new Dictionary<FirestoreDataType, object>
                    {
                        { FirestoreDataType.StringValue, PLATFORM_VALUE }
                    }
                },
                {
                    "version",
                    new Dictionary<FirestoreDataType, object>
                    {
                        { FirestoreDataType.StringValue, CoreSettings.Version }
                    }
                },
                {
                    "user_type",
                    new Dictionary<FirestoreDataType, object>
                    {
                        { FirestoreDataType.StringValue, USER_TYPE_B2C_VALUE }
                    }
                },
                {
                    "subscription_type",
                    new Dictionary<FirestoreDataType, object>
                    {
                        { FirestoreDataType.StringValue, GetSubscriptionType(currentUser.Subscription.Type) }
                    }
                }
            };

            FirestoreDocumentRequest request = new FirestoreDocumentRequest
            {
                Fields = fields
            };

            await _firestoreApiService.CreateNpsDocument(userCredentials.IdToken, GetUniqueNpsDocumentName(), request);

            return new Success();
        }
        catch (Exception ex)
        {
            // Returning Error instead of rethrowing means callers only learn whether the
            // submission succeeded, not why it failed.
            _exceptionHandler.HandleAsWarning(ex, "Failed saving NPS feedback");
            return new Error();
        }
    }

    private static string GetSubscriptionType(UserSubscriptionType value)
    {
        // Only Premium maps to "premium"; every other value of the enum is reported as "freemium".
        return value == UserSubscriptionType.Premium ?
            SUBSCRIPTION_TYPE_PREMIUM_VALUE :
            SUBSCRIPTION_TYPE_FREEMIUM_VALUE;
    }

    private static string GetUniqueNpsDocumentName()
    {
        // The name has the form yyyyMMdd-HHmmss-ffff in UTC followed by a new GUID. Names
        // therefore sort by creation time, and the GUID keeps two submissions within the same
        // ten-thousandth of a second distinct.
        return $"{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss-ffff}-{Guid.NewGuid()}";
    }
}
