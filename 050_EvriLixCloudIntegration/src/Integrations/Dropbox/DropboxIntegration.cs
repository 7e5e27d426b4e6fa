/*
 * Implements the Dropbox provider on top of CloudIntegrationBase. Sign-in opens the authorize page
 * in a browser and recognises the custom-scheme redirect, and the returned code is then exchanged
 * for a token. Initialize creates one DropboxClient per instance and checks the token with an
 * account call, and the upload members use that client, so Initialize must run first. Each
 * FileUpload sends a file through an upload session and queues its commit arguments in
 * currentSession. UploadFinish commits the queued sessions in one batch and clears the list, and
 * PostUpload then requests a shared link and raises the finished event with its URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Web;
using EvriLix.CloudIntegration.Exceptions;
using EvriLix.CloudIntegration.Integrations.Contracts;
using EvriLix.CloudIntegration.Integrations.Dropbox.Models;
using EvriLix.Core.Helpers;
using EvriLix.Core.Settings;
using EvriLix.SharedLib;
using EvriLix.SystemBase;

namespace EvriLix.CloudIntegration.Integrations.Dropbox {
    public class DropboxIntegration : CloudIntegrationBase {
        /// <summary>
        /// Largest number of bytes sent per request; longer files are split into chunks of this
        /// size.
        /// </summary>
        private const int CHUNK_SIZE = 5242880;

        /// <summary>
        /// Custom-scheme prefix that IsRedirectUri matches. _dropboxRedirectUri comes from global
        /// settings and can stay null.
        /// </summary>
        private readonly Uri _redirectUri;
        private Uri _dropboxRedirectUri;

        private DropboxClient client;
        /// <summary>
        /// Commit arguments for uploaded but uncommitted files; null means no batch is open.
        /// </summary>
        private List<UploadSessionFinishArgs> currentSession;

        public DropboxIntegration() {
            _redirectUri = new Uri("evrilixauth://dropbox/");

            InitializeRedirectUri();
        }

        public override async Task Initialize(string token) {
            await InitializeClient(token);
        }

        /// <summary>
        /// The null-conditional stops the whole chain when GlobalSettings is null, so a missing
        /// settings object or an empty URL both leave the URI null.
        /// </summary>
        void InitializeRedirectUri() {
            string url = SettingsManager.GlobalSettings?.DropboxRedirectUrl.Value;
            _dropboxRedirectUri = !string.IsNullOrEmpty(url) ? new Uri(url) : null;
        }

        #region Client Related
        /// <summary>
        /// Once a client exists, later calls return immediately even with another token. On a blank
        /// token or a failed account call, the client is dropped so a later Initialize can retry.
        /// </summary>
        private async Task InitializeClient(string token) {
            if (client != null)
                return;

            try {
                if (string.IsNullOrWhiteSpace(token)) {
                    throw new Exception("Access token cannot be empty or null");
                }

                client = new DropboxClient(token);
                await client.GetCurrentAccountAsync();
            } catch (Exception ex) {
                DisposeClient();
                throw ex;
            }
        }

        protected override void DisposeClient() {
            if (client != null) {
                client.Dispose();
                client = null;
            }
        }
        #endregion

        #region OAuth
        /// <summary>
        /// The settings lookup is retried here because the URL may have been set after
        /// construction; the authorize URL is opened with Process.Start.
        /// </summary>
        public override void GetToken(string appKey, string state) {
            if (_dropboxRedirectUri == null)
                InitializeRedirectUri();
            
            if (_dropboxRedirectUri == null)
                throw new InvalidOperationException("Redirect Uri is not set.");

            Process.Start($"https://www.dropbox.com/oauth2/authorize?response_type=code&client_id={appKey}&redirect_uri={_dropboxRedirectUri}&state={state}");
        }

        /// <summary>
        /// Uses a throwaway client built with an empty token so no bearer header is sent; a
        /// non-blank error_description is turned into an exception.
        /// </summary>
        public override async Task<string> GetTokenByCode(string code, string apiKey, string apiSecret) {
            var client = new DropboxClient(string.Empty);
            TokenResponse response = await client.GetTokenByCode(code, apiKey, apiSecret, _dropboxRedirectUri);
            if (!string.IsNullOrWhiteSpace(response.Error)) {
                throw new Exception(response.Error);
            }

            return response.Token;
        }

        public override bool IsRedirectUri(Uri uri) {
            if (uri == null)
                return false;
            var uriString = uri.ToString();
            return uriString.StartsWith(_redirectUri.AbsoluteUri);
        }

        /// <summary>
        /// Both keys are always added; a parameter absent from the query is stored with a null
        /// value.
        /// </summary>
        public override Dictionary<string, string> ParseRedirectUri(Uri uri) {
            var result = new Dictionary<string, string>();

            var query = HttpUtility.ParseQueryString(uri.Query);

            result.Add("state", query.Get("state"));
            result.Add("code", query.Get("code"));

            return result;
        }
        #endregion

        /// <summary>
        /// The loop makes three calls, each after a one-second pause. It rethrows only when no
        /// returned link has a URL and the last call failed; a link from an earlier successful call
        /// is kept.
        /// </summary>
        public override async Task PostUpload(string cloudPath) {
            SetProgress("Generating download link...", 5d, false, false, false);

            var i = 0;
            Exception exception = null;
            GeneratedSharedLink link = null;
            while (i < 3) {
                System.Threading.Thread.Sleep(1000);
                try {
                    link = await client.CreateSharedLinkWithSettingsAsync(cloudPath);
                    exception = null;
                } catch (Exception ex) {
                    exception = ex;
                }
                i++;
            }
            if (string.IsNullOrWhiteSpace(link?.Url) && exception != null)
                throw exception;

            OnUploadFinished(link.Url, EventArgs.Empty);
        }

        /// <summary>
        /// Compares the local size of the path with the Dropbox space left. With an individual
        /// allocation, space left is allocated minus used, e.g. 2000 - 500 = 1500. A team with no
        /// per-user limit uses the allocation's own allocated and used figures. Otherwise the
        /// per-user team limit minus the account's used bytes is taken.
        /// </summary>
        protected override async Task CheckForAvailableSpaceOnCloud(string pathToUpload) {
            long folderSize = GetFolderSize(pathToUpload);
            SpaceUsage spaceInfo = await client.GetSpaceUsageAsync();

            ulong availableSpace;

            if (!spaceInfo.Allocation.IsIndividual) {
                availableSpace = spaceInfo.Allocation.AllocatedTeamSpace == 0 ? spaceInfo.Allocation.Allocated - spaceInfo.Allocation.Used : spaceInfo.Allocation.AllocatedTeamSpace - spaceInfo.Used;
            } else {
                availableSpace = spaceInfo.Allocation.Allocated - spaceInfo.Used;
            }

            if ((long)availableSpace < folderSize) {
                throw new InfoMessageException("There’s not enough space in your Dropbox storage.");
            }
        }

        /// <summary>
        /// Only checks that the token still works; a failure throws before any bytes are sent.
        /// </summary>
        protected override async Task BeforeUpload() {
            await client.GetCurrentAccountAsync();
        }

        /// <summary>
        /// A batch holds up to 1000 commit entries; when a new file finds it full, the batch is
        /// committed and a fresh list is started.
        /// </summary>
        protected override async Task FileUpload(string fileName, string cloudFilePath, double fileProgressStep) {
            if (currentSession == null || currentSession.Count == 1000) {
                if (currentSession != null)
                    await UploadFinish();
                currentSession = new List<UploadSessionFinishArgs>();
            }

            using (var stream = IO.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
                // Example: a 12,000,000-byte file gives chunkSize 5242880 and chunks = ceil(2.29)
                // = 3, while a 100-byte file gives chunkSize 100 and one chunk.
                int chunkSize = stream.Length < CHUNK_SIZE ? (int)stream.Length : CHUNK_SIZE;
                // An empty file gives chunkSize 0, so chunks is forced to 1 and the file is sent
                // as an empty closed session with commit offset 0.
                int chunks = chunkSize == 0 ? 1 : (int)Math.Ceiling((double)stream.Length / chunkSize);
                double filePartProgressStep = fileProgressStep / chunks;

                if (chunks == 1) {
                    Session session = await client.UploadSessionStartAsync(stream, true, CancellationToken);
                    // The whole file went in the start call, so the commit offset equals its
                    // length.
                    currentSession.Add(new UploadSessionFinishArgs(session.SessionId, (ulong)chunkSize, cloudFilePath));
                    SetProgress("Uploading locker...", fileProgressStep, false, false, false);
                } else {
                    byte[] chunk = new byte[chunkSize];
                    string sessionId = null;

                    for (int i = 0; i < chunks; i++) {
                        // If this is the last chunk - give it a special request
                        int read = stream.Read(chunk, 0, chunkSize);
                        using (var memStream = new System.IO.MemoryStream(chunk, 0, read)) {
                            if (i == 0) {
                                Session session = await client.UploadSessionStartAsync(memStream, false, CancellationToken);
                                sessionId = session.SessionId;
                                // The commit entry is recorded at the first chunk with the full
                                // file length, because the commit offset is the total bytes the
                                // session will hold.
                                currentSession.Add(new UploadSessionFinishArgs(sessionId, (ulong)stream.Length, cloudFilePath));
                            } else if (i == chunks - 1) {
                                // In the 12,000,000-byte example, chunk 1 goes at offset 5242880
                                // and the last chunk at 10485760, carrying the remaining 1514240
                                // bytes and closing the session.
                                await client.UploadSessionAppendV2Async(sessionId, (ulong)chunkSize * (ulong)i, memStream, true, CancellationToken);
                            } else {
                                await client.UploadSessionAppendV2Async(sessionId, (ulong)chunkSize * (ulong)i, memStream, false, CancellationToken);
                            }
                            SetProgress("Uploading locker...", filePartProgressStep, false, false, false);
                        }
                        // Called after every chunk, so a cancellation takes effect between chunks
                        // of a large file.
                        CheckIfCancelled();
                    }
                }
            }
        }

        /// <summary>
        /// Polls once a second while the batch is not "complete" and a job id is present; clearing
        /// currentSession makes the next FileUpload open a new batch.
        /// </summary>
        protected override async Task UploadFinish() {
            var result = await client.UploadSessionFinishBatch(currentSession);

            while (result.Tag != "complete" && !string.IsNullOrWhiteSpace(result.JobId)) {
                // Wait to let status reach complete state
                System.Threading.Thread.Sleep(1000);
                result = await client.UploadSessionFinishBatchCheck(result.JobId);
            }

            currentSession = null;
        }
    }
}
