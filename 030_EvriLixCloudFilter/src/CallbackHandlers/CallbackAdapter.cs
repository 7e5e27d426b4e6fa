/*
 * Turns native cloud filter callbacks into managed CallbackData records and publishes each kind on
 * its own R3 stream. Every callback method first copies the native CF_CALLBACK_INFO fields through
 * MapCallbackData, so the published record holds strings, byte arrays and struct copies rather
 * than pointers into native memory. Callbacks that act on a placeholder's data or name then check
 * two things: the identity blob must be exactly FileIdentityV4-sized, and a path must exist. A
 * failure is answered at once with InvalidPlaceholderMetadataException instead of being published,
 * and for dehydrate, delete and rename the placeholder is also reverted. The migration variants
 * never publish and answer only from the migration lock state.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.CloudFilter.Utilities;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;
using EvriLix.Shared.Utility.Extensions.Logging;
using EvriLix.Shared.Utility.Handles;
using R3;
using System.Runtime.CompilerServices;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.System.CorrelationVector;

namespace EvriLix.CloudFilter.CallbackHandlers;

/// <summary>
/// Each callback method feeds one subject below, except MigrationRename and MigrationDelete, which
/// answer the callback themselves and publish nothing.
/// </summary>
internal class CallbackAdapter : ICallbacksSource
{
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly IMigrationSyncRootLock _migrationSyncRootLock;
    private readonly ILogger<CallbackAdapter> _logger;
    private readonly IExceptionHandler<CallbackAdapter> _exceptionHandler;

    /// <summary>
    /// One subject per callback kind; the public properties hand out only the AsObservable view, so
    /// consumers can subscribe but cannot push values into these streams.
    /// </summary>
    private readonly Subject<CallbackData<FetchDataCallbackParameters>> _fetchDataSubject = new();
    private readonly Subject<CallbackData> _cancelFetchDataSubject = new();
    private readonly Subject<CallbackData> _dehydrateSubject = new();
    private readonly Subject<CallbackData> _fileOpenSubject = new();
    private readonly Subject<CallbackData> _fileCloseSubject = new();
    private readonly Subject<CallbackData<DeleteCallbackParameters>> _deleteSubject = new();
    private readonly Subject<CallbackData> _deleteCompletionSubject = new();
    private readonly Subject<CallbackData<RenameCallbackParameters>> _renameSubject = new();
    private readonly Subject<CallbackData<RenameCompletionCallbackParameters>> _renameCompletionSubject = new();
    private readonly Subject<CallbackData<ValidateDataCallbackParameters>> _validateDataSubject = new();

    public CallbackAdapter(
        ICloudFilterApiV4 cloudFilterApi,
        IMigrationSyncRootLock migrationSyncRootLock,
        ILogger<CallbackAdapter> logger,
        IExceptionHandler<CallbackAdapter> exceptionHandler)
    {
        _cloudFilterApi = cloudFilterApi;
        _migrationSyncRootLock = migrationSyncRootLock;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    public Observable<CallbackData<FetchDataCallbackParameters>> FetchDataSource => _fetchDataSubject.AsObservable();

    /// <summary>
    /// Despite the Subject suffix in the name, this returns the read-only observable view like the
    /// other properties.
    /// </summary>
    public Observable<CallbackData> CancelFetchDataSubject => _cancelFetchDataSubject.AsObservable();

    public Observable<CallbackData> DehydrateSubject => _dehydrateSubject.AsObservable();

    public Observable<CallbackData> OpenSource => _fileOpenSubject.AsObservable();

    public Observable<CallbackData> CloseSource => _fileCloseSubject.AsObservable();

    public Observable<CallbackData<DeleteCallbackParameters>> DeleteSource => _deleteSubject.AsObservable();

    public Observable<CallbackData> DeleteCompletionSource => _deleteCompletionSubject.AsObservable();

    public Observable<CallbackData<RenameCallbackParameters>> RenameSource => _renameSubject.AsObservable();
    public Observable<CallbackData<RenameCompletionCallbackParameters>> RenameCompletionSource => _renameCompletionSubject.AsObservable();

    public Observable<CallbackData<ValidateDataCallbackParameters>> ValidateDataSource => _validateDataSubject.AsObservable();

    public unsafe void FetchData(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_FETCH_DATA
        var fetchParams = callbackParameters->Anonymous.FetchData;
        // Mapping runs before validation because the rejection path needs the mapped record to
        // respond. The native fetch ranges are copied into the parameters object as they are.
        var fetchData = MapCallbackData(
            callbackInfo,
            CallbackType.FetchData,
            new FetchDataCallbackParameters
            {
                RequiredFileOffset = fetchParams.RequiredFileOffset,
                RequiredLength = fetchParams.RequiredLength,
                OptionalFileOffset = fetchParams.OptionalFileOffset,
                OptionalLength = fetchParams.OptionalLength
            });

        // MapCallbackData accepts any blob at least as long as FileIdentityV4, but this check
        // demands an exact match. For example, a blob one byte longer is read during mapping yet
        // still rejected here. A null FileIdentity leaves FileIdentityLength to decide, and a null
        // path reaches here as Path "".
        if (callbackInfo->FileIdentityLength != (uint)sizeof(FileIdentityV4) ||
            callbackInfo->NormalizedPath.Value is null)
        {
            CallbackResponder.RespondToCallback(fetchData, new InvalidPlaceholderMetadataException());
            return;
        }

        // Only records that passed both checks reach subscribers; R3's Subject.OnNext invokes
        // observers directly, so they run inside this call.
        _fetchDataSubject.OnNext(fetchData);
    }

    public unsafe void CancelFetchData(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_CANCEL_FETCH_DATA
        var result = MapCallbackData(callbackInfo, CallbackType.CancelFetchData);

        // No identity or path check is made here, so a cancel whose NormalizedPath was null is
        // still published, with Path set to "".
        _cancelFetchDataSubject.OnNext(result);
    }

    public unsafe void ValidateData(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_VALIDATE_DATA
        var validateDataParams = callbackParameters->Anonymous.ValidateData;
        // Only the required range is carried; unlike FetchData there is no optional range for this
        // callback.
        var validateData = MapCallbackData(
            callbackInfo,
            CallbackType.ValidateData,
            new ValidateDataCallbackParameters
            {
                RequiredFileOffset = validateDataParams.RequiredFileOffset,
                RequiredLength = validateDataParams.RequiredLength
            });

        // Same exact-length identity and non-null path rule as FetchData.
        if (callbackInfo->FileIdentityLength != (uint)sizeof(FileIdentityV4) ||
            callbackInfo->NormalizedPath.Value is null)
        {
            CallbackResponder.RespondToCallback(validateData, new InvalidPlaceholderMetadataException());
            return;
        }

        _validateDataSubject.OnNext(validateData);
    }

    public unsafe void Dehydrate(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_DEHYDRATE
        var dehydrate = MapCallbackData(callbackInfo, CallbackType.Dehydrate);

        if (callbackInfo->FileIdentityLength != (uint)sizeof(FileIdentityV4) ||
            callbackInfo->NormalizedPath.Value is null)
        {
            CallbackResponder.RespondToCallback(dehydrate, new InvalidPlaceholderMetadataException());
            // The revert is attempted after the rejection has been sent, and its failure is only
            // logged, so it cannot change the response.
            TryRevertPlaceholder(dehydrate.Path);
            return;
        }

        _dehydrateSubject.OnNext(dehydrate);
    }

    internal unsafe void FileOpenCompletion(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_NOTIFY_FILE_OPEN_COMPLETION
        if (callbackInfo->FileIdentity is null || callbackInfo->NormalizedPath.Value is null)
        {
            // Open notifications without identity or path are dropped silently: nothing is mapped,
            // published or answered.
            return;
        }
        // Because the null checks come first, MapCallbackData's missing-identity warning is never
        // logged for this callback.
        var fileOpen = MapCallbackData(callbackInfo, CallbackType.FileOpenCompletion);

        _fileOpenSubject.OnNext(fileOpen);
    }

    public unsafe void FileCloseCompletion(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_NOTIFY_FILE_CLOSE_COMPLETION
        if (callbackInfo->FileIdentity is null || callbackInfo->NormalizedPath.Value is null)
        {
            // Same silent drop as FileOpenCompletion when identity or path is missing.
            return;
        }
        var fileClose = MapCallbackData(callbackInfo, CallbackType.FileCloseCompletion);

        _fileCloseSubject.OnNext(fileClose);
    }

    public unsafe void Delete(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_DELETE
        var deleteParams = callbackParameters->Anonymous.Delete;
        // Only the delete flags are copied from the native parameters.
        var delete = MapCallbackData(
            callbackInfo,
            CallbackType.Delete,
            new DeleteCallbackParameters
            {
                Flags = deleteParams.Flags,
            });

        if (callbackInfo->FileIdentityLength != (uint)sizeof(FileIdentityV4) ||
            callbackInfo->NormalizedPath.Value is null)
        {
            CallbackResponder.RespondToCallback(delete, new InvalidPlaceholderMetadataException());
            TryRevertPlaceholder(delete.Path);
            return;
        }

        _deleteSubject.OnNext(delete);
    }

    public unsafe void DeleteCompletion(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_NOTIFY_DELETE_COMPLETION
        var deleteCompletion = MapCallbackData(callbackInfo, CallbackType.DeleteCompletion);

        // Published without any identity or path check, unlike Delete.
        _deleteCompletionSubject.OnNext(deleteCompletion);
    }

    public unsafe void Rename(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_NOTIFY_RENAME
        var renameParams = callbackParameters->Anonymous.Rename;
        // The target path is resolved against the same volume DOS name as the source path. The
        // null-forgiving operator means a null target string is passed on unchecked.
        var rename = MapCallbackData(
            callbackInfo,
            CallbackType.Rename,
            new RenameCallbackParameters
            {
                TargetPath = CloudFilterHelper.ResolveVolumePath(
                    callbackInfo->VolumeDosName.ToString(),
                    renameParams.TargetPath.ToString()!),
                Flags = renameParams.Flags,
            });

        if (callbackInfo->FileIdentityLength != (uint)sizeof(FileIdentityV4) ||
            callbackInfo->NormalizedPath.Value is null)
        {
            CallbackResponder.RespondToCallback(rename, new InvalidPlaceholderMetadataException());
            TryRevertPlaceholder(rename.Path);
            return;
        }

        _renameSubject.OnNext(rename);
    }

    public unsafe void RenameCompletion(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_NOTIFY_RENAME_COMPLETION
        var renameCompletionParams = callbackParameters->Anonymous.RenameCompletion;
        // Rename completion is published without the identity and path checks that Rename applies.
        var renameCompletion = MapCallbackData(
            callbackInfo,
            CallbackType.RenameCompletion,
            new RenameCompletionCallbackParameters
            {
                SourcePath = CloudFilterHelper.ResolveVolumePath(
                    callbackInfo->VolumeDosName.ToString(),
                    renameCompletionParams.SourcePath.ToString()!),
            });

        _renameCompletionSubject.OnNext(renameCompletion);
    }

    public unsafe void MigrationRename(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_NOTIFY_RENAME
        var renameCallback = MapCallbackData(callbackInfo, CallbackType.Rename);

        // The lock state is read once per callback. When locked, the rename is refused with
        // SyncRootLockedForMigrationException; otherwise the responder receives a null exception.
        var exception = _migrationSyncRootLock.IsLocked
            ? new SyncRootLockedForMigrationException()
            : null;

        CallbackResponder.RespondToCallback(renameCallback, exception);
    }

    public unsafe void MigrationDelete(CF_CALLBACK_INFO* callbackInfo, CF_CALLBACK_PARAMETERS* callbackParameters)
    {
        // CF_CALLBACK_TYPE_DELETE
        var deleteCallback = MapCallbackData(callbackInfo, CallbackType.Delete);

        // Same rule as MigrationRename, applied to deletes: refused only while the migration lock
        // is held.
        var exception = _migrationSyncRootLock.IsLocked
            ? new SyncRootLockedForMigrationException()
            : null;

        CallbackResponder.RespondToCallback(deleteCallback, exception);
    }

    /// <summary>
    /// Opens the item at path and asks the cloud filter API to revert its placeholder. It is used
    /// after a callback has been rejected for a bad identity or missing path.
    /// </summary>
    private void TryRevertPlaceholder(string path)
    {
        try
        {
            // FileShare.None asks for exclusive access while reverting. backupSemantics is set so
            // that directory placeholders can be opened as well as files.
            using var handle = new SafeWin32FileHandle(path, DesiredAccess.GenericWrite, FileShare.None, overlapped: false, backupSemantics: true);
            _cloudFilterApi.RevertPlaceholder(handle);
        }
        catch (Exception ex)
        {
            // Every failure, whether opening the handle or reverting, is logged as a warning and
            // swallowed, so the calling callback still returns normally.
            _exceptionHandler.HandleAsWarning(ex, $"Failed to revert V3 placeholder `{path}`");
        }
    }

    /// <summary>
    /// Builds the typed payload for callbacks that carry parameters. A null NormalizedPath is only
    /// reported as a warning, and Path becomes an empty string, so the callback method's own
    /// checks reject it.
    /// </summary>
    private unsafe CallbackData<TParameters> MapCallbackData<TParameters>(
        CF_CALLBACK_INFO* callbackInfo,
        CallbackType callbackType,
        TParameters parameters)
    {
        try
        {
            // The correlation vector pointer is optional; dereferencing copies the struct, so
            // nothing points back into native memory afterwards.
            CORRELATION_VECTOR? correlationVector = callbackInfo->CorrelationVector is not null
                ? *callbackInfo->CorrelationVector
                : null;

            // Process details are copied into managed strings only when the native process info
            // pointer is present; otherwise ProcessInfo stays null.
            var processInfo = callbackInfo->ProcessInfo is not null
                ? new ProcessInfo
                {
                    ProcessId = callbackInfo->ProcessInfo->ProcessId,
                    SessionId = callbackInfo->ProcessInfo->SessionId,
                    PackageName = callbackInfo->ProcessInfo->PackageName.ToString(),
                    ImagePath = callbackInfo->ProcessInfo->ImagePath.ToString()
                }
                : null;

            // A null path is reported but does not stop mapping; the record is still built so the
            // caller can respond with it.
            var path = callbackInfo->NormalizedPath.ToString();
            if (path is null)
            {
                _exceptionHandler.HandleAsWarning(
                    new ArgumentNullException("path", $"Callback {callbackType} has null NormalizedPath. FileId: 0x{callbackInfo->FileId:X16}"),
                    $"Error during parsing callback {callbackType}");
            }

            // The identity stays default when FileIdentity is null or the blob is shorter than
            // FileIdentityV4. Only the null case logs a warning; a short blob is dropped quietly
            // and caught later by the exact-length checks.
            var identity = new FileIdentityV4();
            if (callbackInfo->FileIdentity is null)
            {
                // Sync engine can deliver a callback with FileIdentity == NULL for items it
                // has only metadata-corrupt visibility into. Treat it like a corrupt placeholder.
                _logger.LogWarning("Callback {CallbackType} for FileId 0x{FileId:X16} has no placeholder identity; responding as metadata-corrupt", callbackType, callbackInfo->FileId);
            }
            else if (callbackInfo->FileIdentityLength >= (uint)sizeof(FileIdentityV4))
            {
                // Reinterprets the native blob in place as FileIdentityV4, only when the blob is
                // long enough. FetchData, ValidateData, Dehydrate, Delete and Rename still check
                // the exact length after mapping.
                identity = Unsafe.AsRef<FileIdentityV4>(callbackInfo->FileIdentity);
            }

            // Absent correlation data becomes version 0 and an empty array, and a null path
            // becomes "" instead of being resolved. ConnectionKey is cast to long from the native
            // key.
            var result = new CallbackData<TParameters>
            {
                CallbackType = callbackType,
                FileId = (FileId)callbackInfo->FileId,
                FileSize = callbackInfo->FileSize,
                ConnectionKey = (long)callbackInfo->ConnectionKey,
                TransferKey = callbackInfo->TransferKey,
                RequestKey = callbackInfo->RequestKey,
                CorrelationVectorVersion = correlationVector?.Version.Value ?? 0,
                CorrelationVector = correlationVector?.Vector.ToByteArray() ?? [],
                Identity = identity,
                Path = path is null ? "" : CloudFilterHelper.ResolveVolumePath(
                    callbackInfo->VolumeDosName.ToString(),
                    path),
                ProcessInfo = processInfo,
                PriorityHint = callbackInfo->PriorityHint,
                Parameters = parameters
            };

            return result;
        }
        catch (Exception ex)
        {
            // The failure is logged as an error and rethrown, so the callback method stops before
            // validating or publishing anything.
            _exceptionHandler.HandleAsError(ex, $"Failed when processing callback of type {callbackType}");
            throw;
        }
    }

    /// <summary>
    /// Mirrors the generic overload for callbacks without parameters. FileSize is not set on this
    /// record and there is no Parameters field.
    /// </summary>
    private unsafe CallbackData MapCallbackData(
        CF_CALLBACK_INFO* callbackInfo,
        CallbackType callbackType)
    {
        try
        {
            CORRELATION_VECTOR? correlationVector = callbackInfo->CorrelationVector is not null
                ? *callbackInfo->CorrelationVector
                : null;

            var processInfo = callbackInfo->ProcessInfo is not null
                ? new ProcessInfo
                {
                    ProcessId = callbackInfo->ProcessInfo->ProcessId,
                    SessionId = callbackInfo->ProcessInfo->SessionId,
                    PackageName = callbackInfo->ProcessInfo->PackageName.ToString(),
                    ImagePath = callbackInfo->ProcessInfo->ImagePath.ToString()
                }
                : null;

            var path = callbackInfo->NormalizedPath.ToString();
            if (path is null)
            {
                _exceptionHandler.HandleAsWarning(
                    new ArgumentNullException("path", $"Callback {callbackType} has null NormalizedPath. FileId: 0x{callbackInfo->FileId:X16}"),
                    $"Error during parsing callback {callbackType}");
            }

            var identity = new FileIdentityV4();
            if (callbackInfo->FileIdentity is null)
            {
                // Sync engine can deliver a callback with FileIdentity == NULL for items it
                // has only metadata-corrupt visibility into. Treat it like a corrupt placeholder.
                _logger.LogWarning("Callback {CallbackType} for FileId 0x{FileId:X16} has no placeholder identity; responding as metadata-corrupt", callbackType, callbackInfo->FileId);
            }
            else if (callbackInfo->FileIdentityLength >= (uint)sizeof(FileIdentityV4))
            {
                // Assigning the dereferenced reference to the local copies the struct, so identity
                // does not alias the native blob once the callback returns.
                identity = Unsafe.AsRef<FileIdentityV4>(callbackInfo->FileIdentity);
            }

            var result = new CallbackData
            {
                CallbackType = callbackType,
                FileId = (FileId)callbackInfo->FileId,
                ConnectionKey = (long)callbackInfo->ConnectionKey,
                TransferKey = callbackInfo->TransferKey,
                RequestKey = callbackInfo->RequestKey,
                CorrelationVectorVersion = correlationVector is null ? (sbyte)0 : correlationVector.Value.Version.Value,
                CorrelationVector = correlationVector?.Vector.ToByteArray() ?? [],
                Identity = identity,
                Path = path is null ? "" : CloudFilterHelper.ResolveVolumePath(
                    callbackInfo->VolumeDosName.ToString(),
                    path),
                ProcessInfo = processInfo,
                PriorityHint = callbackInfo->PriorityHint
            };

            return result;
        }
        catch (Exception ex)
        {
            // Same handling as the generic overload: log as error, then rethrow to the calling
            // callback method.
            _exceptionHandler.HandleAsError(ex, $"Failed when processing callback of type {callbackType}");
            throw;
        }
    }
}
