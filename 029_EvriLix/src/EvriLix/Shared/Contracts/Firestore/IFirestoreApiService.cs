/*
 * Declares Firestore calls: anonymous sign-in that returns user credentials, and creation of NPS
 * and feedback-comment documents under a given document name from a request body.
 */
using EvriLix.Shared.Models.Firestore;

namespace EvriLix.Shared.Contracts.Firestore;
internal interface IFirestoreApiService
{
    Task<UserCredentialsResponse> SignInAnonymously(CancellationToken token = default);

    /// <summary>
    /// Only the NPS document call takes an ID token parameter; the feedback-comment call has none.
    /// </summary>
    Task<FirestoreDocumentResponse> CreateNpsDocument(
        string idToken,
        string documentName,
        FirestoreDocumentRequest request,
        CancellationToken token = default);

    Task<FirestoreDocumentResponse> CreateFeedbackCommentDocument(
        string documentName,
        FirestoreDocumentRequest request,
        CancellationToken token = default);
}
