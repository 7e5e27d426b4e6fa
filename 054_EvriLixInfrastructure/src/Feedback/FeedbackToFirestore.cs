/*
 * Sends user feedback and Net Promoter Score entries to Firestore. Each one becomes a new document
 * named by a UTC timestamp plus a random GUID. Every submission builds a fresh FirestoreDb from
 * GoogleCredentials serialized to JSON. Errors are logged and returned as a failed Result instead
 * of being thrown. NPS entries also need a known current user. They record whether the user
 * belongs to an organization, the user's plan as a subscription string, and the fixed platform
 * value.
 */
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Infrastructure.Feedback.Interfaces;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using Google.Cloud.Firestore;
using Google.Cloud.Firestore.V1;
using System;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.Feedback
{
    [AppScope(Scope.Singleton, AppUsing.Full)]
    public class FeedbackToFirestore : IFeedbackManager
    {
        private readonly IMelranexLogger _logger;
        private readonly IOrganizationInfoGrpcService _organizationInfoGrpcService;
        private readonly CurrentUser _currentUser;

        /// <summary>
        /// Values written under user_type: b2b when organization info exists for the user, b2c
        /// otherwise.
        /// </summary>
        private const string USER_TYPE_B2C_VALUE = "b2c";
        private const string USER_TYPE_B2B_VALUE = "b2b";
        private const string PLATFORM_WIN_VALUE = "win";

        /// <summary>
        /// Subscription strings written for each UserPlan by GetSubscriptonType.
        /// </summary>
        private const string SUBSCRIPTION_TYPE_BUSINESS_VALUE = "business";
        private const string SUBSCRIPTION_TYPE_PREMIUM_VALUE = "premium";
        private const string SUBSCRIPTION_TYPE_FREEMIUM_VALUE = "freemium";

        private const string BASIC_FEEDBACK_COLLECTION_NAME = "user_feedback";

        private const string NPS_COLLECTION_NAME = "net_promoter_score";
        private const string NPS_TEST_COLLECTION_NAME = "net_promoter_score_temp";

        /// <summary>
        /// Field names used in the Firestore documents; both submit methods share version and
        /// feedback.
        /// </summary>
        private const string RATING_KEY_NAME = "rating";
        private const string VERSION_KEY_NAME = "version";
        private const string FEEDBACK_KEY_NAME = "feedback";
        private const string SCORE_KEY_NAME = "score";
        private const string SUBSCRIPTION_KEY_NAME = "subscription_type";
        private const string USER_TYPE_KEY_NAME = "user_type";
        private const string PLATFORM_KEY_NAME = "platform";

        public FeedbackToFirestore(IMelranexLogger logger, IOrganizationInfoGrpcService organizationInfoGrpcService, CurrentUser currentUser)
        {
            _logger = logger;
            _organizationInfoGrpcService = organizationInfoGrpcService;
            _currentUser = currentUser;
        }

        /// <summary>
        /// The rating and text are stored as given, with no range check; unlike SubmitNps, a null
        /// text is not replaced.
        /// </summary>
        public async Task<Result> SubmitFeedback(int starRating, string feedbackText)
        {
            try
            {
                var db = await CreateFirestoreDbInstance();

                var document = db.Collection(BASIC_FEEDBACK_COLLECTION_NAME).Document(GetUniqueDocumentName());

                var data = new System.Collections.Generic.Dictionary<string, object>()
                {
                    { VERSION_KEY_NAME, ApplicationSettings.AssemblyVersion.ToString() },
                    { RATING_KEY_NAME, starRating },
                    { FEEDBACK_KEY_NAME, feedbackText },
                };

                await document.SetAsync(data);

                return Result.Ok();
            }
            catch (Exception ex)
            {
                _logger.Error("Error while submitting feedback.", ex);

                return Result.Fail(ex.Message);
            }
        }

        public async Task<Result> SubmitNps(int score, string feedbackText)
        {
            try
            {
                // Without a user there is no plan to record, so the method returns a failure with
                // an empty message before contacting any service.
                if (_currentUser.User is null)
                {
                    _logger.Error("Could not save nps data, because we don't know the current user");

                    return Result.Fail(string.Empty);
                }

                // The organization lookup runs before the database is created; if it throws, the
                // catch below logs it and returns a failure.
                var userType = await GetUserType();

                var db = await CreateFirestoreDbInstance();

                var document = db.Collection(GetNpsCollection()).Document(GetUniqueNpsDocumentName());

                var data = new System.Collections.Generic.Dictionary<string, object>()
                {
                    { VERSION_KEY_NAME, ApplicationSettings.AssemblyVersion.ToString() },
                    { SCORE_KEY_NAME, score },
                    { FEEDBACK_KEY_NAME, feedbackText ?? string.Empty },
                    { USER_TYPE_KEY_NAME, userType },
                    { SUBSCRIPTION_KEY_NAME, GetSubscriptonType(_currentUser.User.UserPlan) },
                    { PLATFORM_KEY_NAME, PLATFORM_WIN_VALUE },
                };

                await document.SetAsync(data);

                return Result.Ok();
            }
            catch (Exception ex)
            {
                _logger.Error("Error while submitting NPS.", ex);

                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Always returns the production NPS collection.
        /// </summary>
        private string GetNpsCollection() =>
            NPS_COLLECTION_NAME;

        /// <summary>
        /// The project id and the client's JSON credentials both come from the same
        /// GoogleCredentials object, so they must match. A new client is built on each call.
        /// </summary>
        private async Task<FirestoreDb> CreateFirestoreDbInstance()
        {
            var creds = new GoogleCredentials();

            var builder = new FirestoreClientBuilder
            {
                JsonCredentials = Newtonsoft.Json.JsonConvert.SerializeObject(creds),
            };

            var firestoreClient = await builder.BuildAsync();

            return await FirestoreDb.CreateAsync(creds.ProjectId, firestoreClient);
        }

        /// <summary>
        /// Format yyyyMMdd-HHmmss-ffff followed by the GUID as 32 hex digits without hyphens. The
        /// timestamp makes names sort by time, and the GUID keeps names from two calls in the same
        /// tick distinct.
        /// </summary>
        private string GetUniqueDocumentName() =>
            $"{System.DateTime.UtcNow:yyyyMMdd-HHmmss-ffff}-{Guid.NewGuid():N}";

        /// <summary>
        /// Same timestamp prefix, but the GUID keeps its default hyphenated 36-character form.
        /// </summary>
        private string GetUniqueNpsDocumentName() =>
            $"{System.DateTime.UtcNow:yyyyMMdd-HHmmss-ffff}-{Guid.NewGuid()}";

        /// <summary>
        /// Any plan not listed, including values added later, is reported as freemium.
        /// </summary>
        private string GetSubscriptonType(UserPlan userPlan) =>
            userPlan switch
            {
                UserPlan.Business => SUBSCRIPTION_TYPE_BUSINESS_VALUE,
                UserPlan.Premium => SUBSCRIPTION_TYPE_PREMIUM_VALUE,
                UserPlan.Freemium => SUBSCRIPTION_TYPE_FREEMIUM_VALUE,
                _ => SUBSCRIPTION_TYPE_FREEMIUM_VALUE,
            };

        private async Task<string> GetUserType()
        {
            var organizationInfo = await _organizationInfoGrpcService.GetOrganizationInfo();
            // Any non-null organization info counts as b2b, whatever it contains.
            return organizationInfo is null ? USER_TYPE_B2C_VALUE : USER_TYPE_B2B_VALUE;
        }
    }
}
