/*
 * Makes direct HTTP calls to Google's OAuth endpoints to revoke a token, exchange an authorization
 * code for a token, and check an access token. Each call builds and disposes its own HttpClient
 * with the timeouts from Constants, and no state is kept between calls.
 */
using Google.Apis.Auth.OAuth2;
using Newtonsoft.Json;
using EvriLix.CloudIntegration.Integrations.GoogleDrive.Contracts;
using EvriLix.Core.Settings;
using EvriLix.Data.Defaults;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace EvriLix.CloudIntegration.Integrations.GoogleDrive
{
    public class GoogleDriveClient
    {
        private const string OAUTH_API_URL = "https://oauth2.googleapis.com/";

        /// <summary>
        /// A blank token returns without any request; otherwise the token is posted form-encoded to
        /// the revoke endpoint and the method completes without reading the response status.
        /// </summary>
        public async Task RevokeToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return ;
            }

            using (HttpClient httpClient = new HttpClient(new WebRequestHandler { ReadWriteTimeout = Constants.ReadWriteTimeOutMs }) { Timeout = Constants.TimeoutTime })
            {
                var request = new HttpRequestMessage(HttpMethod.Post, new Uri(OAUTH_API_URL + "revoke"))
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string>()
                    {
                        { "token", token }
                    })
                };
                var response = await httpClient.SendAsync(request);
            }
        }

        public async Task<string> GetTokenByCode(string code, string clientId, string clientSecret, string redirectUri)
        {
            using (HttpClient httpClient = new HttpClient(new WebRequestHandler { ReadWriteTimeout = Constants.ReadWriteTimeOutMs }) { Timeout = Constants.TimeoutTime })
            {
                using (new CancellationTokenSource())
                {
                    // PostAsync is given an empty relative URI below, so the request goes to this
                    // base address.
                    httpClient.BaseAddress = new Uri(OAUTH_API_URL + "token");

                    HttpContent content = GetContent(new GoogleAuthTokenRequest(clientId, clientSecret, code, redirectUri));
                    HttpResponseMessage response = await httpClient.PostAsync(string.Empty, content);
                    // A non-success status throws HttpRequestException before the body is parsed.
                    response.EnsureSuccessStatusCode();

                    var serializedToken = await response.Content.ReadAsStringAsync();
                    var token = JsonConvert.DeserializeObject<GoogleAuthTokenResponse>(serializedToken);
                    // Prefers the refresh token and falls back to the access token when the
                    // response carries no refresh token.
                    return string.IsNullOrWhiteSpace(token.RefreshToken) ? token.AccessToken : token.RefreshToken;
                }
            }
        }

        public async Task ValidateToken(string token)
        {
            using (HttpClient httpClient = new HttpClient(new WebRequestHandler { ReadWriteTimeout = Constants.ReadWriteTimeOutMs }) { Timeout = Constants.TimeoutTime })
            {
                var request = new HttpRequestMessage(HttpMethod.Get, $"https://www.googleapis.com/oauth2/v3/tokeninfo?access_token={token}");
                var result = await httpClient.SendAsync(request);
                // Any non-success answer from the token-info endpoint is turned into an
                // HttpException.
                if (!result.IsSuccessStatusCode)
                {
                    throw new HttpException("Invalid/Expired access token");
                }
            }
        }

        private StringContent GetContent(object data)
        {
            return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        }
    }
}
