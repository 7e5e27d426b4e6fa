/*
 * Calls the Firebase Identity Toolkit and Firestore REST endpoints over DefaultHttpClient. An
 * anonymous sign-up yields an ID token, which is sent as a Bearer header when posting a new
 * document under the NPS or feedback parent path. Request and response bodies share one serializer
 * options instance that writes enums as camelCase strings. Each call passes its response to
 * EnsureSuccessStatusCodeWithErrorBody before deserializing the body.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using EvriLix.Shared.Contracts.Firestore;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Helpers.Firestore;
using EvriLix.Shared.Models.Firestore;
using EvriLix.Shared;

namespace EvriLix.Shared.Services.Firestore;

internal class FirestoreApiService : IFirestoreApiService
{
    public static string API_KEY = "YOUR_FIREBASE_API_KEY";

    private readonly DefaultHttpClient _httpClient;

    private readonly JsonSerializerOptions _options;

    /// <summary>
    /// These URLs are built per instance when the service is constructed, so changing the static
    /// API_KEY afterwards does not affect an existing instance.
    /// </summary>
    private readonly string _signUpUrl = $"https://identitytoolkit.googleapis.com/v1/accounts:signUp?key={API_KEY}";

    /// <summary>
    /// The doubled braces leave a literal {0} placeholder, which string.Format later fills with the
    /// URL-encoded document name.
    /// </summary>
    private readonly string _createNpsDocumentUrl = $"https://firestore.googleapis.com/v1/{DocumentPathProvider.GetNpsParentPath()}?documentId={{0}}";

    private readonly string _createFeedbackDocumentUrl = $"https://firestore.googleapis.com/v1/{DocumentPathProvider.GetFeedbackParentPath()}?documentId={{0}}";

    public FirestoreApiService(DefaultHttpClient httpClient)
    {
        _httpClient = httpClient;
        _options = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
        };
    }

    public async Task<UserCredentialsResponse> SignInAnonymously(CancellationToken token = default)
    {
        SignUpNewUserRequest request = new SignUpNewUserRequest();
        // The sign-up request is sent as JSON with the shared options, and the cancellation token
        // also covers reading the reply.
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync(_signUpUrl, request, _options, token);

        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<UserCredentialsResponse>(_options, token);
    }

    public async Task<FirestoreDocumentResponse> CreateNpsDocument(string idToken, string docuemntName, FirestoreDocumentRequest request, CancellationToken token = default)
    {
        using var requestMessage = new HttpRequestMessage();

        // The name is URL-encoded so characters such as spaces or slashes stay inside the
        // documentId query value instead of changing the URL.
        requestMessage.RequestUri = new Uri(string.Format(_createNpsDocumentUrl, HttpUtility.UrlEncode(docuemntName, Encoding.UTF8)));
        requestMessage.Method = HttpMethod.Post;
        requestMessage.Content =  new StringContent(await request.FromObjectToJson(_options, token), new MediaTypeHeaderValue("application/json"));
        // The caller supplies the ID token here, so SubmitNps must sign in before calling this
        // method.
        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);

        HttpResponseMessage response = await _httpClient.SendAsync(requestMessage, token);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<FirestoreDocumentResponse>(_options, token);
    }

    public async Task<FirestoreDocumentResponse> CreateFeedbackCommentDocument(string documentName, FirestoreDocumentRequest request, CancellationToken token = default)
    {
        // Unlike CreateNpsDocument, this method signs in by itself, so each call performs a fresh
        // anonymous sign-up before the write.
        UserCredentialsResponse credentials = await SignInAnonymously(token);

        using var requestMessage = new HttpRequestMessage();

        requestMessage.RequestUri = new Uri(string.Format(_createFeedbackDocumentUrl, HttpUtility.UrlEncode(documentName, Encoding.UTF8)));
        requestMessage.Method = HttpMethod.Post;
        requestMessage.Content =  new StringContent(await request.FromObjectToJson(_options, token), new MediaTypeHeaderValue("application/json"));
        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", credentials.IdToken);

        HttpResponseMessage response = await _httpClient.SendAsync(requestMessage, token);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        // The created document is read back as a FirestoreDocumentResponse with the same options
        // used for the request.
        return await response.Content.FromJsonToObject<FirestoreDocumentResponse>(_options, token);
    }
}
