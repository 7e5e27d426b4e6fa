/*
 * Drives locker creation for context-menu style requests. It either creates an empty locker at a
 * destination through the cloud app, or converts an existing item: it creates a locker, mounts it,
 * copies the item into the decrypted path and unmounts. The cancellation token and progress
 * handler are stored in fields for each call and read by SetProgress, so one instance should not
 * run overlapping calls. EventCategory and EventLabel may be set by the caller or derived from the
 * path. Analytics events use them, and Create's finally resets them after each call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Analytics;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Analytics.Moose;
using EvriLix.Core.Analytics.Moose.Enums;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Core.Settings;
using EvriLix.Core.Tasks;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Interfaces;
using EvriLix.FileSystem.Operations;
using EvriLix.FileSystem.Structure;
using EvriLix.Data.Languages;
using EvriLix.SharedLib;
using EvriLix.SharedLib.Extensions;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem.LockerCreation
{
    [AppScope(Scope.Account, true)]
    public class LockerCreatorPreparator : ILockerCreatorPreparator
    {
        private readonly ICloudApp _cloudApp;
        /// <summary>
        /// Set at the start of each Create call. It is None when no progress handler is given.
        /// </summary>
        private CancellationToken _token;
        private IFileSystemOperationProgressHandler _progressHandler;
        private readonly CurrentUser _currentUser;
        private readonly IConnectivityClient _connectivityClient;

        public CancellationToken Token => _token;
        /// <summary>
        /// None means the next SetEventCategoryByPath call picks a category from the path.
        /// </summary>
        public AnalyticsCategory EventCategory { get; set; }
        public string EventLabel { get; set; } = string.Empty;

        public LockerCreatorPreparator(ICloudApp cloudApp, CurrentUser currentUser, IConnectivityClient connectivityClient)
        {
            _cloudApp = cloudApp;
            _currentUser = currentUser;
            _connectivityClient = connectivityClient;
        }

        public async Task<Result<LockerCreateResult>> Create(Folder destination,
            bool keepOriginal = false, FileStructureItem file = null,
            IFileSystemOperationProgressHandler progressHandler = null)
        {
            _token = progressHandler?.Token ?? CancellationToken.None;
            _progressHandler = progressHandler;

            try
            {
                // Conversion happens only when keepOriginal is set and the item has a non-blank
                // path. Otherwise a plain locker is created and the item is ignored.
                if (keepOriginal && !string.IsNullOrWhiteSpace(file?.Path))
                {
                    return await ConvertIntoLocker(destination, file);
                }

                var lockerCreateResult = await CreateLocalLocker(destination.Path);
                if (lockerCreateResult.Success)
                {
                    SendAnalytics(DalnerioEventStatus.Success, DalnerioEventTrigger.Manual);
                    // The outer result can succeed while the inner value reports failure. For
                    // example, Success true with Value.Success false becomes a Fail that carries
                    // Value.ErrorMessage and the value, though the analytics event still says
                    // Success.
                    return lockerCreateResult.Value.Success
                        ? Result.Ok(lockerCreateResult.Value)
                        : Result.Fail(lockerCreateResult.Value.ErrorMessage, lockerCreateResult.Value);
                }

                SendAnalytics(DalnerioEventStatus.Failure, DalnerioEventTrigger.Manual);
                // A failed result with no value, such as the no-connection case from
                // CreateLocalLocker, ends as a Fail with an empty message.
                return lockerCreateResult.Value != null
                    ? Result.Fail(lockerCreateResult.Value.ErrorMessage, lockerCreateResult.Value)
                    : Result.Fail<LockerCreateResult>(string.Empty);
            }
            finally
            {
                // Runs on every exit path. SetProgress and the 100 ms delay both throw if the
                // token is already cancelled.
                EventLabel = string.Empty;
                EventCategory = AnalyticsCategory.None;
                SetProgress(100UL);
                await Task.Delay(100, _token);
            }
        }

        private async Task<Result<LockerCreateResult>> ConvertIntoLocker(Folder destination, FileStructureItem file)
        {
            // Used only to tag the file-import analytics as cloud or local.
            bool isCloudLocker = destination.Path.StartsWith(SettingsManager.CloudLockerPath);
            LockerCreateResult lockerCreateResult = null;
            var error = false;

            EventLabel = AnalyticsLabel.ExtensionInFinder.ToDisplayName();
            SetEventCategoryByPath(destination.Path);

            Result<LockerCreateResult> result;
            Result<MountResult> mountResult;

            try
            {
                AnalyticsTriggers.FireEvent(EventCategory, AnalyticsAction.LockExistingFolder, EventLabel);
                var createResult = await CreateLocalLocker(destination.Path);
                if (!createResult.Success || !createResult.Value.Success)
                {
                    SendAnalytics(DalnerioEventStatus.Failure, DalnerioEventTrigger.Manual);
                    error = true;
                    // Uses the error text if there is one, otherwise the description of the error
                    // code. The general catch turns it into FailedCreateLocker, and because error
                    // is set the destination folder is deleted.
                    throw new Exception(createResult.Error ?? ((ErrorCode)createResult.ErrorCode).ToDescription(true));
                }
                SendAnalytics(DalnerioEventStatus.Success, DalnerioEventTrigger.Manual);

                lockerCreateResult = createResult.Value;

                mountResult = await _cloudApp.Mount(lockerCreateResult.Path);
                await Task.Delay(TimeSpan.FromSeconds(1));

                // A failed mount still counts as success: the empty locker is returned and nothing
                // is copied.
                if (!mountResult.Success || mountResult.Value.Result != LockerLoadResult.Success)
                {
                    SetProgress(100UL);
                    result = Result.Ok(lockerCreateResult);
                }
                else
                {
                    // DecryptedPath is filled only after a successful mount, and the unmount step
                    // below checks it.
                    lockerCreateResult.DecryptedPath = mountResult.Value.DecryptedPath;

                    var copyFileOperation = FileSystemManager.Copy(file,
                        new Folder(lockerCreateResult.DecryptedPath));

                    copyFileOperation.ProgressHandler = _progressHandler;
                    // Import analytics fire twice: once with the discovered items and the flag
                    // true, then once after execution with the completed items and the flag false.
                    copyFileOperation.DiscoveryCompleted += (o, items) =>
                    {
                        AnalyticsHelper.FileImportEvent(FileSystemManager.GetFileStatsForGA(items),
                            FileActionType.Lock, isCloudLocker, true, "");
                    };

                    var copyResult = await copyFileOperation.ExecuteAsync();

                    AnalyticsHelper.FileImportEvent(FileSystemManager.GetFileStatsForGA(copyResult.CompletedItems),
                        FileActionType.Lock, isCloudLocker, false, "");

                    WindowsHelper.RefreshWindowsExplorer();

                    // A failed copy that carries an exception is rethrown and becomes
                    // FailedCreateLocker with cleanup. A failed copy without an exception returns
                    // Fail with an empty message and leaves the locker in place.
                    if (!copyResult.Success && copyResult.Exception != null) throw copyResult.Exception; //partial failed

                    if (!copyResult.Success) result = Result.Fail<LockerCreateResult>("");
                    else
                    {
                        // The original is deleted only after a fully successful copy and only when
                        // the user setting is MoveAndDelete.
                        if (_currentUser.Settings.LockerOperationOption == CopyOrMoveEnum.MoveAndDelete)
                            FileSystemManager.Delete(file).ExecuteAsync();

                        result = Result.Ok(lockerCreateResult);
                    }
                }
            }
            catch (OperationCanceledException cancelled)
            {
                error = true;
                result = Result.Fail<LockerCreateResult>(string.Format(Strings.CancelledLockerCreation, cancelled.Message));
            }
            catch (Exception e)
            {
                error = true;
                result = Result.Fail<LockerCreateResult>(string.Format(Strings.FailedCreateLocker, e.Message));
            }

            // Unmounts on both success and failure whenever the mount had succeeded.
            if (lockerCreateResult?.DecryptedPath != null)
            {
                await _cloudApp.Unmount(lockerCreateResult.Path);
            }

            // Error, including cancellation, removes the whole destination folder together with
            // the locker created in it.
            if (error && IO.DirectoryExists(destination.Path))
            {
                IO.DeleteDirectory(destination.Path);
            }

            return result;
        }

        private void SendAnalytics(DalnerioEventStatus status, DalnerioEventTrigger trigger)
        {
            _cloudApp.SendAnalytics(new AnalyticsMessage(message: new GenericEventPayload(
                MooseGenericEventType.LockerItemCreated,
                status,
                trigger
            )));
        }

        private async Task<Result<LockerCreateResult>> CreateLocalLocker(string path)
        {
            SetEventCategoryByPath(path);

            // Returns a Fail without a value, so callers cannot read an ErrorMessage from it.
            if (!await _connectivityClient.IsInternetConnectionAvailable(true))
            {
                return Result.Fail<LockerCreateResult>(Strings.NoInternetConnection);
            }

            var fileCreatedResult = await _cloudApp.LocalCreate(path);

            if (fileCreatedResult.Success && fileCreatedResult.Value.Success)
            {
                // The analytics event fires only when both the outer and the inner result succeed.
                AnalyticsTriggers.FireEvent(EventCategory, AnalyticsAction.LockFolderFinder, EventLabel);
            }

            return fileCreatedResult;
        }

        private void SetEventCategoryByPath(string path)
        {
            var isCloudLocker = path.StartsWith(SettingsManager.CloudLockerPath);
            // A category set by the caller is kept. For example, with None and a path under
            // CloudLockerPath, the category becomes LockerContextMenuCloud.
            if (EventCategory == AnalyticsCategory.None)
            {
                EventCategory = isCloudLocker ? AnalyticsCategory.LockerContextMenuCloud : AnalyticsCategory.LockerContextMenuLocal;
            }
        }

        private void SetProgress(ulong progress)
        {
            // Checks cancellation before reporting, so a cancelled call throws here instead of
            // updating progress.
            _token.ThrowIfCancellationRequested();
            // Passes the same value out of 100 in both progress positions.
            _progressHandler?.OperationProgress(FileSystemOperationStatus.Execution, null, progress, 100UL, progress, 100UL);
        }
    }
}
