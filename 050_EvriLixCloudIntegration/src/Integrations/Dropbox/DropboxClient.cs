/*
 * Thin HTTP wrapper over the Dropbox API, sending every call as a POST through one HttpClient that
 * the constructor creates and Dispose releases. Calls go to one of three hosts, each with its own
 * body format. The API host takes a JSON body. The content host takes the raw file bytes as the
 * body, with the JSON arguments placed in the Dropbox-API-Arg header. The auth host takes a
 * form-encoded body. All routes end in GetResponse, which deserializes the response body into the
 * requested model type. The auth route skips the status check so that OAuth error bodies can still
 * be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvriLix.CloudIntegration.Integrations.Dropbox.Models;
using EvriLix.Data.Defaults;

namespace EvriLix.CloudIntegration.Integrations.Dropbox {
    public class DropboxClient : IDisposable {
        /// <summary>
        /// A null or whitespace token means requests carry no Authorization header; the
        /// code-for-token exchange relies on this.
        /// </summary>
        private readonly string _token;

        private const string API_URL = "https://api.dropboxapi.com";
        private const string CONTENT_API_URL = "https://content.dropboxapi.com";
        private const string AUTH_URL = "https://api.dropbox.com";

        /// <summary>
        /// Created once in Initialize and shared by every request until Dispose.
        /// </summary>
        private HttpClient httpClient;

        public DropboxClient(string token) {
            _token = token;
            Initialize();
        }

        public async Task<SharedLinkMetadata> ListSharedLinksAsync(string cloudPath) {
            return await GetApiResponse<SharedLinkMetadata>("/2/sharing/list_shared_links",
                new {
                    path = cloudPath
                });
        }

        public async Task<GeneratedSharedLink> CreateSharedLinkWithSettingsAsync(string cloudPath) {
            return await GetApiResponse<GeneratedSharedLink>("/2/sharing/create_shared_link_with_settings",
                new {
                    path = cloudPath
                });
        }

        public async Task<SpaceUsage> GetSpaceUsageAsync() {
            return await GetApiResponse<SpaceUsage>("/2/users/get_space_usage");
        }

        public async Task<AccountInfo> GetCurrentAccountAsync() {
            return await GetApiResponse<AccountInfo>("/2/users/get_current_account");
        }

        #region File Upload

        /// <summary>
        /// Sends the first bytes of an upload session; with closeSession true no further appends
        /// are expected, which is how a whole small file is sent in one request.
        /// </summary>
        public async Task<Session> UploadSessionStartAsync(Stream stream, bool closeSession = false, CancellationToken? token = null) {
            return await GetContentResponse<Session>(
                "/2/files/upload_session/start",
                stream,
                new UploadSessionStartArgs(closeSession),
                token);
        }

        /// <summary>
        /// The offset must equal the number of bytes already sent in this session, e.g. the second
        /// 100-byte chunk is sent at offset 100.
        /// </summary>
        public async Task<UploadError> UploadSessionAppendV2Async(string sessionId, ulong offset, Stream stream, bool closeSession = false, CancellationToken? token = null) {
            return await GetContentResponse<UploadError>(
                "/2/files/upload_session/append_v2",
                stream,
                new UploadSessionAppendArgs(sessionId, offset, closeSession),
                token);
        }

        /// <summary>
        /// The offset here is the total byte count of the session, and the body carries any
        /// remaining bytes.
        /// </summary>
        public async Task<UploadResult> UploadSessionFinishAsync(string sessionId, ulong offset, string filePath, Stream stream, CancellationToken? token = null) {
            return await GetContentResponse<UploadResult>(
                "/2/files/upload_session/finish",
                stream,
                new UploadSessionFinishArgs(
                    sessionId,
                    offset,
                    filePath
                ),
                token);
        }

        /// <summary>
        /// Commits many sessions at once; the result either has Tag "complete" or carries a job id
        /// that must be polled with UploadSessionFinishBatchCheck.
        /// </summary>
        public async Task<UploadBatchResult> UploadSessionFinishBatch(List<UploadSessionFinishArgs> sessions) {
            return await GetApiResponse<UploadBatchResult>(
                "/2/files/upload_session/finish_batch",
                new UploadSessionBatchFinish(sessions));
        }

        /// <summary>
        /// Polls a batch commit started by UploadSessionFinishBatch until it reports completion.
        /// </summary>
        public async Task<UploadBatchResult> UploadSessionFinishBatchCheck(string uploadJobId) {
            return await GetApiResponse<UploadBatchResult>(
                "/2/files/upload_session/finish_batch/check",
                new {
                    async_job_id = uploadJobId
                });
        }
        #endregion

        #region Token
        /// <summary>
        /// The redirect URI must be non-null because ToString is called on it, and it is sent along
        /// with the authorization code and app credentials in the form body.
        /// </summary>
        public async Task<TokenResponse> GetTokenByCode(string code, string apiKey, string apiSecret, Uri dropboxRedirectUri) {
            var parameters = new Dictionary<string, string> {
                { "code", code },
                { "grant_type", "authorization_code" },
                { "redirect_uri", dropboxRedirectUri.ToString() },
                { "client_id", apiKey },
                { "client_secret", apiSecret },
            };

            return await GetAuthFormResponse<TokenResponse>("/oauth2/token", parameters);
        }
        #endregion

        #region Response
        /// <summary>
        /// The body is read before the status check, so when hasToEnsureSuccess is false an error
        /// response is still deserialized into T. When it is true, a non-success status throws from
        /// EnsureSuccessStatusCode and the body is discarded.
        /// </summary>
        private async Task<T> GetResponse<T>(HttpRequestMessage request, CancellationToken? token = null, bool hasToEnsureSuccess = true) {
            HttpResponseMessage response;
            if (token.HasValue) {
                response = await httpClient.SendAsync(request, token.Value);
            } else {
                response = await httpClient.SendAsync(request);
            }

            string json = await response.Content.ReadAsStringAsync();

            if (hasToEnsureSuccess) {
                response.EnsureSuccessStatusCode();
            }

            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Passes false for the status check, so error fields such as error_description reach the
        /// caller instead of an exception.
        /// </summary>
        private async Task<T> GetAuthFormResponse<T>(string endpoint, IDictionary<string, string> data = null, CancellationToken? token = null) {
            var request = GetRequest(new Uri(AUTH_URL + endpoint));

            if (data != null) {
                request.Content = new FormUrlEncodedContent(data);
            }

            return await GetResponse<T>(request, token, false);
        }

        private async Task<T> GetApiResponse<T>(string endpoint, object data = null, CancellationToken? token = null) {
            var request = GetApiRequest(endpoint, data);
            return await GetResponse<T>(request, token);
        }

        /// <summary>
        /// The stream becomes the raw octet-stream body and is read while the request is sent; the
        /// arguments travel only in the header.
        /// </summary>
        private async Task<T> GetContentResponse<T>(string endpoint, Stream stream, object args, CancellationToken? token = null) {
            var request = GetRequest(new Uri(CONTENT_API_URL + endpoint));

            // Content-host calls take their JSON parameters from this header, not from the body.
            request.Headers.Add("Dropbox-API-Arg", JsonConvert.SerializeObject(args));

            request.Content = new StreamContent(stream);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            return await GetResponse<T>(request, token);
        }
        #endregion

        #region Request
        private HttpRequestMessage GetApiRequest(string endpoint, object data) {
            var request = GetRequest(new Uri(API_URL + endpoint));

            if (data != null) {
                request.Content = GetContent(data);
            }

            return request;
        }

        /// <summary>
        /// Every endpoint here is a POST; the bearer header is added only when a non-blank token
        /// exists.
        /// </summary>
        private HttpRequestMessage GetRequest(Uri uri) {
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, uri);

            if (!string.IsNullOrWhiteSpace(_token)) {
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
            }

            return req;
        }
        #endregion

        #region Helpers
        private StringContent GetContent(object data) {
            return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        }
        #endregion

        #region Static
        /// <summary>
        /// Both timeouts come from Constants: ReadWriteTimeout bounds individual stream reads and
        /// writes, while Timeout bounds the whole request.
        /// </summary>
        private void Initialize() {
            httpClient = new HttpClient(new WebRequestHandler {
                ReadWriteTimeout = Constants.ReadWriteTimeOutMs
            }) {
                Timeout = Constants.TimeoutTime
            };
        }
        #endregion

        public void Dispose() {
            httpClient?.Dispose();
        }
    }
}
