/*
 * Turns raw Cloud Filter callback pointers into managed CallbackData records and publishes them to
 * subscribers. Each public handler copies its kind-specific parameters and builds the common
 * record through MapCallbackData. It then either pushes the record into its subject or, when the
 * identity blob size or normalized path is wrong, answers the callback itself with
 * InvalidPlaceholderMetadataException; dehydrate, delete and rename also try to turn the file back
 * into a plain file. Open and close completions without identity or path are dropped with no
 * response, and the two migration handlers answer at once from the migration lock without
 * publishing anything.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using System;
using System.Linq;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter
{
    internal partial class CallbackAdapter : ICallbacksSource
    {
        /// <summary>
        /// AsObservable wraps the subject so consumers can subscribe but cannot push values into it
        /// or complete it.
        /// </summary>
        public Observable<CallbackData<FetchDataCallbackParameters>> FetchDataSource => _fetchDataSubject.AsObservable();
      
        public Observable<CallbackData> CancelFetchDataSubject => _cancelFetchDataSubject.AsObservable();

        public Observable<CallbackData> DehydrateSubject => _dehydrateSubject.AsObservable();

        public Observable<CallbackData> OpenSource => _fileOpenSubject.AsObservable();

        public Observable<CallbackData<CloseCompletionCallbackParameters>> CloseSource => _fileCloseSubject.AsObservable();

        public Observable<CallbackData<DeleteCallbackParameters>> DeleteSource => _deleteSubject.AsObservable();

        public Observable<CallbackData> DeleteCompletionSource => _deleteCompletionSubject.AsObservable();

        public Observable<CallbackData<RenameCallbackParameters>> RenameSource => _renameSubject.AsObservable();

        public Observable<CallbackData<RenameCompletionCallbackParameters>> RenameCompletionSource => _renameCompletionSubject.AsObservable();
       
        public Observable<CallbackData<ValidateDataCallbackParameters>> ValidateDataSource => _validateDataSubject.AsObservable();

        /// <summary>
        /// Handles FETCH_DATA callback (file data is being requested)
        /// </summary>
        public unsafe void FetchData(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            // The range fields are copied into a managed object before validation, so even a
            // rejected fetch carries them in the record used for its response.
            var fetchDataParams = callbackParameters->Anonymous.FetchData;

            var callbackDataParameters = new FetchDataCallbackParameters
            {
                RequiredFileOffset = fetchDataParams.RequiredFileOffset,
                RequiredLength = fetchDataParams.RequiredLength,
                OptionalFileOffset = fetchDataParams.OptionalFileOffset,
                OptionalLength = fetchDataParams.OptionalLength,
            };

            // The record is built before the checks because the rejection path below answers the
            // callback through this record.
            var callbackData = MapCallbackData(callbackInfo, CallbackType.FetchData, callbackDataParameters);

            // Only an identity blob exactly the size of FileIdentityV4 plus a non-null path is
            // accepted. MapCallbackData reads the identity whenever the blob is at least that
            // size, so a blob 8 bytes longer is still read there but rejected here; a missing
            // identity of length 0 is rejected too.
            if ((nint)callbackInfo->FileIdentityLength != sizeof(FileIdentityV4) ||
                callbackInfo->NormalizedPath.Value == null)
            {
                // Answers directly and returns before OnNext, so subscribers never see this
                // record; unlike dehydrate, delete and rename, no placeholder revert is attempted
                // for a fetch.
                CallbackResponder.RespondToCallback(
                    callbackData,
                    new InvalidPlaceholderMetadataException());
                return;
            }
            // Nothing in this handler responds on the accepted path, so answering the fetch is
            // left to the subscribers.
            _fetchDataSubject.OnNext(callbackData);
        }

        public unsafe void CancelFetchData(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            // No identity or path check: cancellations are always forwarded, even with Identity
            // left default and Path null.
            var callbackData = MapCallbackData(callbackInfo, CallbackType.CancelFetchData);
            _cancelFetchDataSubject.OnNext(callbackData);
        }

        public unsafe void ValidateData(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            // Same validation and rejection as FetchData; only the required range is carried.
            var validateDataParams = callbackParameters->Anonymous.ValidateData;

            var callbackDataParameters = new ValidateDataCallbackParameters
            {
                RequiredFileOffset = validateDataParams.RequiredFileOffset,
                RequiredLength = validateDataParams.RequiredLength,
            };

            var callbackData = MapCallbackData(
                callbackInfo,
                CallbackType.ValidateData,
                callbackDataParameters);

            if ((nint)callbackInfo->FileIdentityLength != sizeof(FileIdentityV4) ||
                callbackInfo->NormalizedPath.Value == null)
            {
                CallbackResponder.RespondToCallback(
                    callbackData,
                    new InvalidPlaceholderMetadataException());
                return;
            }

            _validateDataSubject.OnNext(callbackData);
        }

        public unsafe void Dehydrate(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            var callbackData = MapCallbackData(callbackInfo, CallbackType.Dehydrate);

            // Same size-and-path check as FetchData; a dehydrate of a broken placeholder is
            // refused rather than published.
            if ((nint)callbackInfo->FileIdentityLength != sizeof(FileIdentityV4) ||
                callbackInfo->NormalizedPath.Value == null)
            {
                CallbackResponder.RespondToCallback(
                    callbackData,
                    new InvalidPlaceholderMetadataException());
                // The revert runs after the rejection is sent. TryRevertPlaceholder only logs a
                // warning if the revert fails, so its result cannot change the response already
                // given.
                TryRevertPlaceholder(callbackData.FileId);
                return;
            }

            _dehydrateSubject.OnNext(callbackData);
        }

        /// <summary>
        /// Only fires with a real identity and path.
        /// </summary>
        internal unsafe void FileOpenCompletion(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            // Completions without an identity pointer or path are dropped with no response and no
            // log entry.
            if ((nint)callbackInfo->FileIdentity == 0 || callbackInfo->NormalizedPath.Value == null)
            {
                return;
            }

            var callbackData = MapCallbackData(callbackInfo, CallbackType.FileOpenComplete);
            _fileOpenSubject.OnNext(callbackData);
        }

        public unsafe void FileCloseCompletion(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            var flags = callbackParameters->Anonymous.CloseCompletion.Flags;

            // Logged before the identity check below, so a deleted file's close still leaves a
            // debug trace even when the completion is then dropped.
            if (flags.HasFlag(CF_CALLBACK_CLOSE_COMPLETION_FLAGS.CF_CALLBACK_CLOSE_COMPLETION_FLAG_DELETED))
            {
                _logger.LogDebug("DELETED close completion for `{FileId}`, identity={HasIdentity}",
                    (EvriLix.Shared.Data.FileId)callbackInfo->FileId,
                    (nint)callbackInfo->FileIdentity != 0);
            }

            if ((nint)callbackInfo->FileIdentity == 0 || callbackInfo->NormalizedPath.Value == null)
            {
                return;
            }

            // The native flag bits are cast directly to the managed enum, so both enums must keep
            // identical bit values.
            var callbackParams = new CloseCompletionCallbackParameters
            {
                Flags = (CloseCompletionCallbackParameters.CloseCompletionFlags)flags,
            };

            var callbackData = MapCallbackData(callbackInfo, CallbackType.FileCloseComplete, callbackParams);
            _fileCloseSubject.OnNext(callbackData);
        }

        public unsafe void Delete(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            var deleteParams = callbackParameters->Anonymous.Delete;

            // As with the close flags, the native delete flag bits are carried over unchanged by
            // the cast.
            var callbackParams = new DeleteCallbackParameters
            {
                Flags = (DeleteCallbackParameters.DeleteFlags)deleteParams.Flags,
            };

            var callbackData = MapCallbackData(callbackInfo, CallbackType.Delete, callbackParams);

            if ((nint)callbackInfo->FileIdentityLength != sizeof(FileIdentityV4) ||
                callbackInfo->NormalizedPath.Value == null)
            {
                CallbackResponder.RespondToCallback(
                    callbackData,
                    new InvalidPlaceholderMetadataException());
                // As in Dehydrate, the file is reverted to a plain file after the rejection, and a
                // revert failure is only a warning.
                TryRevertPlaceholder(callbackData.FileId);
                return;
            }

            _deleteSubject.OnNext(callbackData);
        }

        public unsafe void DeleteCompletion(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            // No validation: every delete completion is published, whatever its identity or path.
            var callbackData = MapCallbackData(callbackInfo, CallbackType.DeleteCompletion);
            _deleteCompletionSubject.OnNext(callbackData);
        }

        public unsafe void Rename(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            var renameParams = callbackParameters->Anonymous.Rename;
            // The target path is resolved against the volume DOS name in the same way
            // MapCallbackData resolves Path, so source and target arrive in the same form.
            var callbackDataParameters = new RenameCallbackParameters
            {
                TargetPath = CloudFilterHelper.ResolveVolumePath(
                    callbackInfo->VolumeDosName.ToString(),
                    renameParams.TargetPath.ToString()),     
                Flags = (RenameCallbackParameters.RenameFlags)renameParams.Flags,
            };
            var callbackData = MapCallbackData(
                callbackInfo,
                CallbackType.Rename,
                callbackDataParameters);

            if ((nint)callbackInfo->FileIdentityLength != sizeof(FileIdentityV4) ||
                callbackInfo->NormalizedPath.Value == null)
            {
                CallbackResponder.RespondToCallback(
                    callbackData,
                    new InvalidPlaceholderMetadataException());
                TryRevertPlaceholder(callbackData.FileId);
                return;
            }

            _renameSubject.OnNext(callbackData);
        }

        public unsafe void RenameCompletion(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            var renameParams = callbackParameters->Anonymous.RenameCompletion;
            // Every rename completion is published without an identity or path check; SourcePath
            // is resolved like Rename's TargetPath.
            var callbackDataParameters = new RenameCompletionCallbackParameters
            {
                SourcePath = CloudFilterHelper.ResolveVolumePath(callbackInfo->VolumeDosName.ToString(), renameParams.SourcePath.ToString()),
            };

            var callbackData = MapCallbackData(
                callbackInfo,
                CallbackType.RenameCompletion,
                callbackDataParameters);

            _renameCompletionSubject.OnNext(callbackData);
        }

        public unsafe void MigrationRename(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            // Tagged as a plain Rename. The record is only used to answer the callback and is
            // never published.
            var callbackData = MapCallbackData(callbackInfo, CallbackType.Rename);

            // Refuses with SyncRootLockedForMigrationException while the migration lock reports
            // IsLocked; otherwise passes no exception. Identity and path are not checked here.
            var lockException = _migrationSyncRootLock.IsLocked
                ? new SyncRootLockedForMigrationException()
                : null;
            CallbackResponder.RespondToCallback(callbackData, lockException);
        }

        public unsafe void MigrationDelete(
            CF_CALLBACK_INFO* callbackInfo,
            CF_CALLBACK_PARAMETERS* callbackParameters)
        {
            var callbackData = MapCallbackData(callbackInfo, CallbackType.Delete);

            // Same lock-based answer as MigrationRename, tagged as Delete.
            var lockException = _migrationSyncRootLock.IsLocked
                ? new SyncRootLockedForMigrationException()
                : null;
            CallbackResponder.RespondToCallback(callbackData, lockException);
        }

        /// <summary>
        /// Revert a placeholder to a plain regular file.
        /// Used when a V4 placeholder has corrupted or inconsistent metadata.
        /// Does not reconstruct canonical metadata.
        /// </summary>
        private void TryRevertPlaceholder(EvriLix.Shared.Data.FileId fileId)
        {
            try
            {
                // Opens the file by id with write access and no sharing. Backup semantics let
                // directories be opened as well. If another handle conflicts, the open fails and
                // the catch below handles it. The handle is disposed when the try block exits,
                // whether or not the revert succeeds.
                using var fileHandle = _pathProvider.OpenHandle(
                    fileId,
                    access: DesiredAccess.GenericWrite,
                    fileShare: System.IO.FileShare.None,
                    backupSemantics: true);

                _cloudFilterApi.RevertPlaceholder(fileHandle);
            }
            catch (Exception ex)
            {
                // Any failure is only a warning, because the callback has already been answered
                // and the handler returns normally.
                _exceptionHandler.HandleAsWarning(ex, $"Failed to revert V3 placeholder `{fileId}`");
            }
        }

        /// <summary>
        /// Map callback data from Win32 with parameters
        /// </summary>
        private unsafe CallbackData<TParameters> MapCallbackData<TParameters>(
            CF_CALLBACK_INFO* callbackInfo,
            CallbackType callbackType,
            TParameters parameters)
        {
            try
            {
                // When a correlation vector is present, the struct is copied out of native memory;
                // without one, the record gets version 0 and an empty byte array.
                Windows.Win32.System.CorrelationVector.CORRELATION_VECTOR? correlationVector = (nint)callbackInfo->CorrelationVector != 0
                    ? *callbackInfo->CorrelationVector
                    : null;
                ProcessInfo? processInfo = null;

                // Only the first ProcessInfo entry is read, and its strings are copied into
                // managed strings rather than kept as pointers.
                if ((nint)callbackInfo->ProcessInfo != 0)
                {
                    processInfo = new ProcessInfo
                    {
                        ProcessId = callbackInfo->ProcessInfo[0].ProcessId,
                        SessionId = callbackInfo->ProcessInfo[0].SessionId,
                        PackageName = callbackInfo->ProcessInfo[0].PackageName.ToString(),
                        ImagePath = callbackInfo->ProcessInfo[0].ImagePath.ToString()
                    };
                }

                // Get path from callback, resolve against volume DOS name if relative
                string normalizedPath = callbackInfo->NormalizedPath.ToString();
                // A null path is only a warning here; the path is left null and the callers
                // reject the callback.
                if (normalizedPath is null)
                {
                    _exceptionHandler.HandleAsWarning(new ArgumentNullException(
                        "path",
                        $"Callback {callbackType} has null NormalizedPath. " +
                        $"FileId: 0x{callbackInfo->FileId:X16}"), $"Error during parsing callback {callbackType}");
                }

                // Identity stays default when the pointer is null or the blob is shorter than
                // FileIdentityV4; only the null-pointer case is logged.
                FileIdentityV4 fileIdentity = default;
                if ((nint)callbackInfo->FileIdentity == 0)
                {
                    _logger.LogWarning("Callback {CallbackType} for FileId 0x{FileId:X16} has no placeholder identity; responding as metadata-corrupt",
                        callbackType, callbackInfo->FileId);
                }
                else if ((nint)callbackInfo->FileIdentityLength >= sizeof(FileIdentityV4))
                {
                    // Reads the identity as a FileIdentityV4. This is only sound when the blob is
                    // at least that size, which is checked above.
                    fileIdentity = *(FileIdentityV4*)callbackInfo->FileIdentity;
                }

                // Mapper.ToByteArray returning null also yields an empty array, so
                // CorrelationVector is never null. A null path is stored as null through default!
                // despite the non-nullable type.
                return new CallbackData<TParameters>
                {
                    CallbackType = callbackType,
                    FileId = (FileId)callbackInfo->FileId,
                    FileSize = callbackInfo->FileSize,
                    ConnectionKey = callbackInfo->ConnectionKey,
                    TransferKey = callbackInfo->TransferKey,
                    RequestKey = callbackInfo->RequestKey,
                    CorrelationVectorVersion = correlationVector?.Version.Value ?? 0,
                    CorrelationVector = correlationVector is { } cv ? Mapper.ToByteArray(cv.Vector) ?? [] : [],
                    Identity = fileIdentity,
                    Path = normalizedPath is not null
                        ? CloudFilterHelper.ResolveVolumePath(callbackInfo->VolumeDosName.ToString(), normalizedPath)
                        : default!,
                    ProcessInfo = processInfo,
                    PriorityHint = callbackInfo->PriorityHint,
                    Parameters = parameters,
                };
            }
            catch (Exception ex)
            {
                // Reported as critical and rethrown with its original stack. No handler catches
                // it, so the exception leaves the callback method.
                _exceptionHandler.HandleAsError(ex, $"Failed when processing callback of type {callbackType}", critical: true);
                throw;
            }
        }

        /// <summary>
        /// Overload for callbacks with no parameters; as in the generic one, a null path is only a
        /// warning and mapping continues.
        /// </summary>
        private unsafe CallbackData MapCallbackData(
            CF_CALLBACK_INFO* callbackInfo,
            CallbackType callbackType)
        {
            // Same steps as the generic overload but with no parameters, and FileSize is not
            // copied, so these records keep that property's default.
            try
            {
                Windows.Win32.System.CorrelationVector.CORRELATION_VECTOR? correlationVector = (nint)callbackInfo->CorrelationVector != 0
                    ? *callbackInfo->CorrelationVector
                    : null;
                ProcessInfo? processInfo = null;

                if ((nint)callbackInfo->ProcessInfo != 0)
                {
                    processInfo = new ProcessInfo
                    {
                        ProcessId = callbackInfo->ProcessInfo[0].ProcessId,
                        SessionId = callbackInfo->ProcessInfo[0].SessionId,
                        PackageName = callbackInfo->ProcessInfo[0].PackageName.ToString(),
                        ImagePath = callbackInfo->ProcessInfo[0].ImagePath.ToString()
                    };
                }

                // Get path from callback, resolve against volume DOS name if relative
                string normalizedPath = callbackInfo->NormalizedPath.ToString();
                if (normalizedPath is null)
                {
                    // Unlike the generic overload, this call passes the whole text as the only
                    // constructor argument; mapping continues with a null path.
                    _exceptionHandler.HandleAsWarning(new ArgumentNullException(
                        $"Callback {callbackType} has null NormalizedPath. " +
                        $"FileId: 0x{callbackInfo->FileId:X16}"), $"Error during parsing callback {callbackType}");
                }

                FileIdentityV4 fileIdentity = default;
                if ((nint)callbackInfo->FileIdentity == 0)
                {
                    _logger.LogWarning("Callback {CallbackType} for FileId 0x{FileId:X16} has no placeholder identity; responding as metadata-corrupt",
                        callbackType, callbackInfo->FileId);
                }
                else if ((nint)callbackInfo->FileIdentityLength >= sizeof(FileIdentityV4))
                {
                    fileIdentity = *(FileIdentityV4*)callbackInfo->FileIdentity;
                }

                return new CallbackData
                {
                    CallbackType = callbackType,
                    FileId = (FileId)callbackInfo->FileId,
                    ConnectionKey = callbackInfo->ConnectionKey,
                    TransferKey = callbackInfo->TransferKey,
                    RequestKey = callbackInfo->RequestKey,
                    CorrelationVectorVersion = correlationVector?.Version.Value ?? 0,
                    CorrelationVector = correlationVector is { } cv ? Mapper.ToByteArray(cv.Vector) ?? [] : [],
                    Identity = fileIdentity,
                    Path = normalizedPath is not null
                        ? CloudFilterHelper.ResolveVolumePath(callbackInfo->VolumeDosName.ToString(), normalizedPath)
                        : default!,
                    ProcessInfo = processInfo,
                    PriorityHint = callbackInfo->PriorityHint,
                };
            }
            catch (Exception ex)
            {
                // As in the generic overload, the failure is reported as critical and rethrown to
                // the calling handler.
                _exceptionHandler.HandleAsError(ex, $"Failed when processing callback of type {callbackType}", critical: true);
                throw;
            }
        }
    }
}
