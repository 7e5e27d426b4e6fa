/*
 * Builds Google's authorization-code request URL from values fixed at construction, in place of
 * those the base flow passes in.
 */
using System;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Requests;
using System.Linq;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Web;
using Google.Apis.Services;

namespace EvriLix.CloudIntegration.Integrations.GoogleDrive
{
    public class AuthorizationCodeFlowExtension : GoogleAuthorizationCodeFlow
    {
        private readonly string _userId;
        private readonly string _redirectUri;
        private readonly string _state;

        public AuthorizationCodeFlowExtension(Initializer initializer, string userId, string redirectUri, string state) : base(initializer)
        {
            _userId = userId;
            _redirectUri = redirectUri;
            _state = state;
        }

        /// <summary>
        /// The redirectUri argument is ignored in favour of the one given to the constructor, and
        /// the stored state is sent along so the reply can be matched. Offline access together with
        /// the consent prompt asks Google to return a refresh token on every authorization.
        /// </summary>
        public override AuthorizationCodeRequestUrl CreateAuthorizationCodeRequest(string redirectUri)
        {
            return new GoogleAuthorizationCodeRequestUrl(new Uri(AuthorizationServerUrl))
            {
                ClientId = ClientSecrets.ClientId,
                Scope = string.Join(" ", Scopes),
                RedirectUri = _redirectUri,
                State = _state,
                AccessType = "offline",
                ResponseType = "code",
                IncludeGrantedScopes = "true",
                Prompt = "consent",
            };
        }
    }
}
