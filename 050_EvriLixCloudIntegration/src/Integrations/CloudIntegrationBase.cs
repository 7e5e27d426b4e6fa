/*
 * Runs a cloud upload as a fixed sequence and reports each stage through the ProgressChanged
 * event. Upload first validates the local path, then calls the provider's Initialize with the
 * token, then asks the provider to check free space. UploadToCloud then zips the input into a
 * temporary folder when needed and passes each file to the provider's FileUpload, followed by
 * UploadFinish and PostUpload. Derived classes supply the abstract steps and share the
 * cancellation token stored by Upload through CheckIfCancelled. Failures are reported as error
 * progress messages instead of being thrown, and DisposeClient runs at the end whatever the
 * outcome.
 */
using EvriLix.CloudIntegration.Exceptions;
using EvriLix.CloudIntegration.Helpers;
using EvriLix.CloudIntegration.Integrations.Contracts;
using EvriLix.CloudIntegration.Models;
using EvriLix.Core.Helpers;
using EvriLix.Shared.Core.Helpers;
using EvriLix.SharedLib;
using EvriLix.SystemBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.CloudIntegration.Integrations
{
    public abstract class CloudIntegrationBase : ICloudIntegration
    {
        /// <summary>
        /// Share of the progress bar split evenly across the uploaded files; with 4 files each file
        /// gets 80 / 4 = 20.
        /// </summary>
        private const double FilesPercentMax = 80.0;

        public abstract Task Initialize(string token);

        public abstract void GetToken(string apiSecret, string state);

        public abstract Dictionary<string, string> ParseRedirectUri(Uri uri);

        protected abstract Task CheckForAvailableSpaceOnCloud(string pathToUpload);

        protected abstract Task FileUpload(string fileToUpload, string cloudFilePath, double fileProgressStep);

        public abstract bool IsRedirectUri(Uri uri);

        protected abstract void DisposeClient();

        protected abstract Task UploadFinish();

        public event EventHandler<string> GoogleDriveUserAuthorized;

        public virtual Task GetToken(string state)
        {
            return Task.CompletedTask;
        }

        public virtual Task<string> GetTokenByCode(string code, string apiKey, string apiSecret)
        {
            return Task.FromResult(string.Empty);
        }

        public virtual Task RevokeToken(string token)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Set at the start of Upload and read by CheckIfCancelled and by providers; before Upload
        /// runs it holds the default token, which never reports cancellation.
        /// </summary>
        protected CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Order matters: Initialize must run before the space check and the file uploads, because
        /// providers build their clients from state it sets. Cancellation through the stored token
        /// ends quietly with no message. An InfoMessageException is reported with the info-message
        /// flag set, and any other exception is reported as an error at 100 percent.
        /// </summary>
        public async Task Upload(string token, string pathToUpload, string cloudPath, CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
            try
            {
                SetProgress("Validating files...", 1, false, false, false);
                ValidatePath(pathToUpload);

                SetProgress("Initializing cloud client...", 2, false, false, false);

                await Initialize(token);
                CheckIfCancelled();

                SetProgress("Checking free cloud space...", 2, false, false, false);
                await CheckForAvailableSpaceOnCloud(pathToUpload);
                CheckIfCancelled();

                await UploadToCloud(token, pathToUpload, cloudPath);
                CheckIfCancelled();

                await PostUpload(cloudPath);

                SetProgress("Upload finished...", 100, false, false, false);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Only cancellation from the caller's own token is swallowed here; an
                // OperationCanceledException raised while that token is not cancelled falls
                // through to the general handler.
                return;
            }
            catch (InfoMessageException ime)
            {
                SetError(ime.Message, 100, true);
            }
            catch (Exception ex)
            {
                SetError(ex.Message, 100);
            }
            finally
            {
                DisposeClient();
            }
        }

        /// <summary>
        /// A temporary folder is created on every call, even when nothing is zipped, and the
        /// finally block deletes it recursively whether the upload succeeds, fails or is cancelled.
        /// Exceptions are unwrapped to their innermost cause before being rethrown, so Upload's
        /// handlers can see, for example, an InfoMessageException that arrived wrapped inside
        /// another exception.
        /// </summary>
        protected async Task UploadToCloud(string token, string pathToUpload, string cloudPath)
        {
            string tempDir = GetTemporaryFolder();
            string archiveFile = IO.PathCombine(tempDir, IO.GetFileName(cloudPath));

            try
            {
                string uploadPath = pathToUpload;
                // Compression runs only when the extension of cloudPath equals ".zip" by ordinal
                // string comparison; otherwise the original path is uploaded as it is.
                if (IO.GetExtension(cloudPath) == ".zip")
                {
                    SetProgress("Compressing files...", 10, false, false, false);
                    uploadPath = await Task.Run(() => ZipHelper.CompressPath(pathToUpload, archiveFile));
                }

                var files = GetFilesList(uploadPath).ToList();
                // With no files the division yields positive infinity, but the loop body then
                // never reads it.
                var fileProgressStep = FilesPercentMax / files.Count;
                await BeforeUpload();
                SetProgress("Uploading locker...", 0, false, false, false);

                foreach (var file in files)
                {
                    var cloudFilePath = PathHelper.GetFileUploadPath(uploadPath, file, cloudPath);
                    await FileUpload(file, cloudFilePath, fileProgressStep);
                    CheckIfCancelled();
                }

                await UploadFinish();
            }
            catch (Exception ex)
            {
                throw GetTopException(ex);
            }
            finally
            {
                if (IO.DirectoryExists(tempDir))
                {
                    IO.DeleteDirectory(tempDir, true);
                }
            }
        }

        /// <summary>
        /// Starts with an empty handler, as do the two events below, so raising it with no
        /// subscribers does not throw; GoogleDriveUserAuthorized has no such default and is raised
        /// with ?.Invoke.
        /// </summary>
        public event ProgressHandler ProgressChanged = delegate { };

        public event EventHandler AuthenticationFinished = delegate { };

        public event EventHandler UploadFinished = delegate { };

        protected void OnAuthenticationFinished()
        {
            AuthenticationFinished(this, EventArgs.Empty);
        }

        /// <summary>
        /// The result is passed as the event's sender in place of this instance, so handlers read
        /// it from the sender argument.
        /// </summary>
        protected void OnUploadFinished(object result, EventArgs e)
        {
            UploadFinished(result, e);
        }

        protected long GetFolderSize(string pathToUpload)
        {
            // A single file counts with its own length; a directory with every file under it.
            if (IO.FileExists(pathToUpload))
            {
                return IO.FileInfo(pathToUpload).Length;
            }

            return IO.DirectoryInfo(pathToUpload).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        private void ValidatePath(string pathToUpload)
        {
            if (!IO.FileExists(pathToUpload) && !IO.DirectoryExists(pathToUpload))
            {
                throw new Exception("File or Directory does not exists");
            }
        }

        /// <summary>
        /// Returns the path itself for a single file, otherwise the full names of every file in all
        /// subdirectories; Upload calls ValidatePath first, so a path that is neither is rejected
        /// before reaching this.
        /// </summary>
        public IEnumerable<string> GetFilesList(string path)
        {
            if (IO.FileExists(path))
            {
                return new List<string>
                {
                    path,
                };
            }

            return IO.GetFiles(path, "*", SearchOption.AllDirectories).Select(f => f.FullName);
        }

        /// <summary>
        /// Creates a new temporary folder and return it's new path. The path will be something like {TempPath}/RandomGuid.
        /// </summary>
        /// <returns>Returns the new temporary folder path.</returns>
        public string GetTemporaryFolder()
        {
            // A fresh GUID name on each call keeps concurrent uploads from sharing or deleting
            // each other's temporary files.
            var tempDir = IO.PathCombine(GetTemporaryRootPath(), Guid.NewGuid().ToString());
            IO.CreateDirectory(tempDir);
            return tempDir;
        }

        private string GetTemporaryRootPath()
        {
            return System.IO.Path.GetTempPath();
        }

        public virtual async Task PostUpload(string cloudPath)
        {
        }

        protected virtual async Task BeforeUpload()
        {
        }

        /// <summary>
        /// Throws OperationCanceledException once the stored token is cancelled; callers place it
        /// after each awaited step so a cancelled upload stops between stages.
        /// </summary>
        protected void CheckIfCancelled()
        {
            CancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Any exception from Initialize counts as an invalid token, so a network failure also
        /// yields false.
        /// </summary>
        public async Task<bool> IsTokenValid(string token)
        {
            try
            {
                await this.Initialize(token);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Follows InnerException to the last link: AggregateException wrapping
        /// HttpRequestException wrapping WebException returns the WebException.
        /// </summary>
        private Exception GetTopException(Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            return ex;
        }

        public void SaveGoogleDriveToken(string refreshToken)
        {
            GoogleDriveUserAuthorized?.Invoke(this, refreshToken);
        }

        public void SetProgress(string message, double progressPercent = 0, bool isError = false, bool isLog = false, bool showInfoMessage = false)
        {
            // showInfoMessage is carried in the IsWarningMessageBow property.
            ProgressChanged(new ProgressMessage { Message = message, ProgressPercent = progressPercent, IsError = isError, IsLog = isLog, IsWarningMessageBow = showInfoMessage }, EventArgs.Empty);
        }

        public virtual void SetError(string message, double progressPercent = 0, bool showInfoMessage = false)
        {
            SetProgress(message, progressPercent, true, false, showInfoMessage);
        }

        public virtual void SetLog(string message)
        {
            SetProgress(message, 0, false, true, false);
        }

        public delegate void ProgressHandler(ProgressMessage message, EventArgs e);
    }
}
