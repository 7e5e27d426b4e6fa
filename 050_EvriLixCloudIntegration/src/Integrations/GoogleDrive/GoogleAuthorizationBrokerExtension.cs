using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Web;
using Google.Apis.Util.Store;

namespace EvriLix.CloudIntegration.Integrations.GoogleDrive
{
    /// <summary>
    /// Keeps a redirect URI and state for the custom code flow; the static fields are shared, so
    /// the latest constructed instance wins for every call.
    /// </summary>
    public class GoogleAuthorizationBrokerExtension : GoogleWebAuthorizationBroker
    {
        private static string _redirectUri;
        private static string _state;

        public GoogleAuthorizationBrokerExtension(string redirectUri, string state)
        {
            _redirectUri = redirectUri;
            _state = state;
        }

        /// <summary>
        /// Opens a browser with the authorization URL using the specified client secrets, scopes, user identifier and
        /// data store. After the user grants access to the application, the application starts receiving access and
        /// refresh tokens. The tokens are saved to the specified <paramref name="dataStore"/>. The next time this
        /// method is called, if the user has already granted access, the end-user credential is returned from the
        /// <paramref name="dataStore"/>.
        ///
        /// Note: After the user grants access, if there is a browser address bar, the browser will redirect to the URI
        /// that was given as redirect_uri in the authorization code flow. The authorization code can be extracted from
        /// the address bar using the <see cref="IAuthorizationCodeReceiver"/>.
        /// </summary>
        /// <param name="clientSecrets">Client secrets to initiate authorization with. Must not be <c>null</c>.</param>
        /// <param name="scopes">Scopes which indicate the API access your application is requesting.</param>
        /// <param name="user">User identifier.</param>
        /// <param name="taskCancellationToken">Cancellation token to terminate the authorization task.</param>
        /// <param name="dataStore">
        /// Data store which is used as the credential cache. If <c>null</c> is passed the default data store
        /// <see cref="FileDataStore"/> is used.
        /// </param>
        /// <returns>User's credential</returns>
        public static async Task<UserCredential> AuthorizeAsync(
            ClientSecrets clientSecrets,
                IEnumerable<string> scopes,
                string user,
                CancellationToken taskCancellationToken,
                IDataStore dataStore = null)
        {
            GoogleAuthorizationCodeFlow.Initializer initializer = new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = clientSecrets,
            };

            return await AuthorizeAsyncCore(initializer, scopes, user, taskCancellationToken, dataStore).ConfigureAwait(false);
        }

        /// <summary>
        /// Without a data store, tokens are cached in a FileDataStore under the base broker's
        /// Folder.
        /// </summary>
        private static async Task<UserCredential> AuthorizeAsyncCore(
            GoogleAuthorizationCodeFlow.Initializer initializer,
            IEnumerable<string> scopes,
            string user,
            CancellationToken taskCancellationToken,
            IDataStore dataStore = null)
        {
            initializer.Scopes = scopes;
            initializer.DataStore = dataStore ?? new FileDataStore(Folder);

            // The custom flow puts the stored redirect URI and state into the authorization URL
            // instead of the receiver's.
            var codeFlow = new AuthorizationCodeFlowExtension(initializer, user, _redirectUri, _state);
            var codeReceiver = new LocalServerCodeReceiver();
            var app = new AuthorizationCodeInstalledApp(codeFlow, codeReceiver);

            // Opens the browser and waits on a local listener for the code, unless the store
            // already holds a credential for this user.
            return await app.AuthorizeAsync(user, taskCancellationToken).ConfigureAwait(false);
        }
    }
}
