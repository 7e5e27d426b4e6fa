/*
 * Implements the cloud upload steps for Google Drive. Initialize turns a stored token into a
 * UserCredential kept in _credential. The space check and each file upload build DriveService
 * instances from that credential, so Initialize must run first. Each file upload finds or creates
 * an Apps folder with an EvriLix folder inside it, then creates a new folder named after the
 * second segment of the cloud path. The file is sent there in resumable chunks, and UploadFinished
 * is raised with its web link. Other members handle the OAuth side: starting an authorization with
 * a state value, exchanging a code, revoking a token and recognising the app's redirect URI.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Web;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v3;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Google.Apis.Upload;
using EvriLix.CloudIntegration.Exceptions;
using EvriLix.Core.Settings;
using EvriLix.SharedLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using File = Google.Apis.Drive.v3.Data.File;
using Google.Apis.Drive.v3.Data;

namespace EvriLix.CloudIntegration.Integrations.GoogleDrive
{
    /// <summary>
    /// Google Drive provider: uploads under root/Apps/EvriLix/&lt;folder from the cloud path&gt;,
    /// using the drive.file scope.
    /// </summary>
    public class GoogleDriveIntegration : CloudIntegrationBase
    {
        private readonly string _redirectUri;
        private readonly string _clientSecret;
        private readonly string _clientId;
        /// <summary>
        /// 20 × 256 KiB = 5,242,880 bytes; Drive's resumable uploads take chunk sizes in multiples
        /// of 256 KiB.
        /// </summary>
        private const int CHUNK_SIZE = 20 * 256 * 1024;
        private const string APP_FOLDER = "Apps";
        private const string SHARED_FOLDER = "EvriLix";
        private const string MIME_TYPE_FOLDER = "application/vnd.google-apps.folder";
        private const string MIME_TYPE_ARCHIVE = "application/zip";
        private UserCredential _credential;
        private readonly string[] Scopes = { DriveService.Scope.DriveFile };
        private const string ApplicationName = "EvriLix";
        private const string RootFolderAlias = "root";

        private readonly Uri _redirectUriPrefix;
        private readonly GoogleDriveClient _client;

        /// <summary>
        /// Missing global settings leave the client id, secret and redirect URL empty instead of
        /// null.
        /// </summary>
        public GoogleDriveIntegration()
        {
            _clientSecret = SettingsManager.GlobalSettings?.GoogleDriveClientSecret.Value ?? string.Empty;
            _clientId = SettingsManager.GlobalSettings?.GoogleDriveClientId.Value ?? string.Empty;
            _redirectUri = SettingsManager.GlobalSettings?.GoogleDriveRedirectUrl.Value ?? string.Empty;

            // Redirect URIs are matched against this prefix by IsRedirectUri.
            _redirectUriPrefix = new Uri("evrilixauth://gdrive/");
            _client = new GoogleDriveClient();
        }

        public override async Task Initialize(string token)
        {
            await InitializeBroker(token);
        }

        /// <summary>
        /// A null or empty token is rejected up front, which IsTokenValid in the base class reports
        /// as false. The token is placed in an in-memory store under the key "user". The same user
        /// id is passed to the broker, so the broker can take the credential from that store.
        /// </summary>
        public async Task<UserCredential> InitializeBroker(String token)
        {
            if (string.IsNullOrEmpty(token)) throw new ArgumentNullException();
            var store = new MemoryDataStore("user", token);
            _credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(GetClientSecrets(), Scopes, "user", CancellationToken.None, store);
            return _credential;
        }

        /// <summary>
        /// Gets the token from google and save then in a memory
        /// </summary>
        public override async Task GetToken(string state)
        {
            var store = new MemoryDataStore();
            // The extension is constructed only for its side effect. It stores the redirect URI
            // and state in static fields that the static AuthorizeAsync call below reads when
            // building the request URL, so it must come first.
            var flow = new GoogleAuthorizationBrokerExtension(_redirectUri, state);
            await GoogleAuthorizationBrokerExtension.AuthorizeAsync(GetClientSecrets(), Scopes, "user", CancellationToken.None, store);
        }

        public override async Task RevokeToken(string token)
        {
            await _client.RevokeToken(token);
        }

        public override async Task<string> GetTokenByCode(string code, string clientId, string clientSecret)
        {
            // Sends the configured redirect URI, which OAuth requires to match the one used when
            // the code was requested.
            return await _client.GetTokenByCode(code, clientId, clientSecret, _redirectUri);
        }

        /// <summary>
        /// Turns any failure of the token check into false.
        /// </summary>
        private async Task<bool> ValidateToken(string token)
        {
            try
            {
                await _client.ValidateToken(token);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private StringContent GetContent(object data)
        {
            return new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        }

        private async Task<TokenResponse> RetrieveToken(MemoryDataStore mds)
        {
            // Reads the token response stored under the same "user" key that InitializeBroker
            // uses.
            return await mds.GetAsync<TokenResponse>("user");
        }

        private ClientSecrets GetClientSecrets()
        {
            var secrets = new ClientSecrets();
            secrets.ClientId = _clientId;
            secrets.ClientSecret = _clientSecret;
            return secrets;
        }

        /// <summary>
        /// Compares the local size from GetFolderSize with the remaining quota. For example, a
        /// limit of 15 GB, usage of 14.5 GB and an upload of 1 GB gives 0.5 &lt; 1, so an
        /// InfoMessageException is thrown and Upload shows it as an info message. If either quota
        /// value is absent, the nullable subtraction yields null, the comparison is false and the
        /// check passes.
        /// </summary>
        protected override async Task CheckForAvailableSpaceOnCloud(string pathToUpload)
        {
            var length = GetFolderSize(pathToUpload);
            using (var service = new DriveService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = _credential,
                ApplicationName = ApplicationName,
            }))
            {
                var request = service.About.Get();
                request.Fields = "storageQuota(limit, usage)";
                var result = await request.ExecuteAsync();
                if (!(result.StorageQuota.Limit - result.StorageQuota.Usage < length))
                {
                    return;
                }

                throw new InfoMessageException("There’s not enough space in your Google Drive storage.");
            }
        }

        /// <summary>
        /// Each progress event reports the per-chunk step itself as the percent, not a running
        /// total, and then checks the stored cancellation token.
        /// </summary>
        private void Request_ProgressChanged(IUploadProgress uploadProgress, double progress)
        {
            SetProgress("Uploading locker...", progress);
            CheckIfCancelled();
        }

        protected override async Task FileUpload(string fileName, string cloudFilePath, double fileProgressStep)
        {
            var service = new DriveService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = _credential,
                ApplicationName = ApplicationName,
            });

            // The folder chain is resolved on every call, so each uploaded file triggers its own
            // listing and folder creation.
            var parentFolderId = await CreateRemoteFolders(service, cloudFilePath);

            using (var stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open))
            {
                // Example: a 12,582,912-byte file uses the full chunk size, which gives ceil(2.4)
                // = 3 chunks and, with a step of 20, about 6.67 percent per chunk. A file smaller
                // than one chunk counts as a single chunk.
                var length = stream.Length < CHUNK_SIZE ? (int)stream.Length : CHUNK_SIZE;
                var chunkCount = (int)Math.Ceiling((double)stream.Length / length);
                var perFileProgressStep = fileProgressStep / chunkCount;

                // Every file is sent with the zip MIME type, whatever its content, into the folder
                // returned above.
                var request = service.Files.Create(GenerateMetadata(System.IO.Path.GetFileName(fileName), MIME_TYPE_ARCHIVE, new string[] { parentFolderId }), stream, MIME_TYPE_ARCHIVE);
                request.ChunkSize = CHUNK_SIZE;
                // Requesting only webViewLink makes ResponseBody carry the link that is reported
                // through UploadFinished.
                request.Fields = "webViewLink";
                request.ProgressChanged += (IUploadProgress uploadProgress) => Request_ProgressChanged(uploadProgress, perFileProgressStep);
                var progress = await request.UploadAsync(CancellationToken);
                // A failed upload rethrows the library's exception; otherwise UploadFinished is
                // raised once for this file.
                if (progress.Status == UploadStatus.Failed) throw progress.Exception;

                var file = request.ResponseBody;
                OnUploadFinished(file.WebViewLink, EventArgs.Empty);
            }
        }

        private async Task<string> CreateRemoteFolders(DriveService service, string cloudFilePath)
        {
            try
            {
                SetProgress("Generating folders", 10);
                // The folder name is the second '/'-separated segment of the cloud path:
                // "a/b/c.zip" gives "b", and a path without any '/' throws
                // IndexOutOfRangeException.
                var dateFolder = cloudFilePath.Split('/')[1];
                var request = service.Files.List();
                // One query fetches every non-trashed folder named Apps or EvriLix, wherever it
                // sits, and the checks below pick from that single result.
                request.Q = GetFilter();
                request.Fields = "files(id, name, parents)";
                FileList res = await request.ExecuteAsync();
                string app = string.Empty;
                // The first Apps folder found is reused; a new one is created under the Drive root
                // only when none exists.
                if (!res.Files.Any(x => x.Name == APP_FOLDER))
                {
                    File file = await service.Files.Create(GenerateMetadata(APP_FOLDER, MIME_TYPE_FOLDER, new string[] { RootFolderAlias })).ExecuteAsync();
                    app = file.Id;
                }
                else
                {
                    app = res.Files.First(x => x.Name == APP_FOLDER).Id;
                }

                string shared = string.Empty;

                // If there is not EvriLix folder, create
                if (!res.Files.Any(x => x.Name == SHARED_FOLDER && x.Parents.Any(y => y == app)))
                {
                    File folder = await service.Files.Create(GenerateMetadata(SHARED_FOLDER, MIME_TYPE_FOLDER, new string[] { app })).ExecuteAsync();
                    shared = folder.Id;
                }
                else
                {
                    shared = res.Files.First(x => x.Name == SHARED_FOLDER).Id;
                }

                // A new folder is created on every call, even if one with the same name already
                // exists under EvriLix, and its id becomes the parent of the uploaded file.
                File folderDate = await service.Files.Create(GenerateMetadata(dateFolder, MIME_TYPE_FOLDER, new string[] { shared })).ExecuteAsync();

                return folderDate.Id;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override Dictionary<string, string> ParseRedirectUri(Uri uri)
        {
            // Both keys are always added; a parameter missing from the query gives a null value.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            var parsedQueryString = HttpUtility.ParseQueryString(uri.Query);

            dict.Add("state", parsedQueryString.Get("state"));
            dict.Add("code", parsedQueryString.Get("code"));

            return dict;
        }

        public override bool IsRedirectUri(Uri uri)
        {
            // Matches the whole URI (scheme, host and path) by prefix, case-insensitively; a null URI
            // gives false.
            return uri?.AbsoluteUri.StartsWith(_redirectUriPrefix.AbsoluteUri, StringComparison.InvariantCultureIgnoreCase) == true;
        }

        /// <summary>
        /// Generates the file information to be uploaded to Google Drive.
        /// </summary>
        /// <param name="name">Specifies the name of the file of being uploaded to Google Drive.</param>
        /// <param name="mimeType">Specifies the type of file being uploaded to Google Drive.</param>
        /// <param name="parents">Specifies the list of parent directories that will store the file being uploaded.</param>
        /// <returns>Returns an instance of the desired file metadata so it can be uploaded to Google Drive.</returns>
        private File GenerateMetadata(string name, string mimeType, IList<string> parents = null)
        {
            // A null name becomes an empty string, while parents may stay null.
            return new File()
            {
                MimeType = mimeType,
                Name = name ?? string.Empty,
                Parents = parents,
            };
        }

        private string GetFilter()
        {
            // Must stay in step with APP_FOLDER and SHARED_FOLDER, because CreateRemoteFolders
            // looks up both names in this one result.
            return $"(name = '{APP_FOLDER}' or name = '{SHARED_FOLDER}') and mimeType = 'application/vnd.google-apps.folder' and trashed = false";
        }

        /// <summary>
        /// Left empty; the base class calls it after every upload attempt.
        /// </summary>
        protected override void DisposeClient()
        {
        }

        protected override Task UploadFinish()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Empty; the asynchronous GetToken(state) overload performs the authorization.
        /// </summary>
        public override void GetToken(string apiSecret, string state)
        {
        }
    }
}
