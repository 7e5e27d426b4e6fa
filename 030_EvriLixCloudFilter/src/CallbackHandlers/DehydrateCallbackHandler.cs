/*
 * Answers the cloud filter's dehydrate callback by deciding whether the file may be dehydrated and
 * acknowledging with CfExecute. The file identity and correlation vector are first copied into
 * unmanaged memory this handler owns. The decision is then made asynchronously: directories are
 * always allowed, while files are checked by the dehydration guard using the file and locker ids
 * read from the identity blob. On refusal, the placeholder is reverted before the acknowledgement.
 * The copied buffers are freed in finally after the acknowledgement or a failure.
 */
using Microsoft.Extensions.Logging;
using EvriLix.CloudFilter.Interfaces;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.System.CorrelationVector;
using ICloudFilterApi = EvriLix.Shared.Contracts.ICloudFilterApi;
using IDehydrationGuard = EvriLix.Shared.Contracts.IDehydrationGuard;
using IFileOperationWrapper = EvriLix.Shared.Contracts.IFileOperationWrapper;
using ExceptionHelper = EvriLix.Shared.Core.ExceptionHelper;

namespace EvriLix.CloudFilter.CallbackHandlers;

internal class DehydrateCallbackHandler(
    IDehydrationGuard dehydrationGuard,
    IFileOperationWrapper fileOperationWrapper,
    ICloudFilterApi cloudFilterApi,
    ILogger<DehydrateCallbackHandler> logger,
    IExceptionHandler<DehydrateCallbackHandler> exceptionHandler,
    IPathHashConverter pathHashConverter) : IDehydrateCallbackHandler
{
    /// <summary>
    /// Because the method is async void, the caller gets control back at the first await and no
    /// task is observed, so every exception must be caught here. The copies are made before the
    /// await, so the pointers used after it refer to memory this method owns until finally.
    /// </summary>
    public async void Handle(CF_CALLBACK_INFO cfCallbackInfo, CF_CALLBACK_PARAMETERS cfCallbackParameters)
    {
        // Both buffers start at zero, so finally can free them even if copying fails early.
        // FreeHGlobal ignores a zero pointer.
        nint fileIdentityBuffer = 0;
        nint correlationVectorBuffer = 0;
        try
        {
            // The returned struct carries the swapped pointers. All later steps must use this
            // reassigned cfCallbackInfo, not the original.
            cfCallbackInfo = CopyFileIdentity(cfCallbackInfo, out fileIdentityBuffer);
            cfCallbackInfo = CopyCorrelationVector(cfCallbackInfo, out correlationVectorBuffer);

            var path = CloudFilterHelper.ResolveVolumePath(
                cfCallbackInfo.VolumeDosName.ToString(),
                cfCallbackInfo.NormalizedPath.ToString()).ToString();

            logger.LogDebug("Dehydration request received for `{File}`", path);

            var canDehydrate = await CanDehydrate(cfCallbackInfo, path);

            var cfOperationInfo =
                OperationInfoProvider.CreateOperationInfo(cfCallbackInfo, CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DEHYDRATE);

            var cfOperationParameters = GetParameters(cfCallbackInfo, cfCallbackParameters, canDehydrate);

            logger.LogDebug("Dehydration request finished for `{File}`. Response: {CanDehydrate}", path, canDehydrate);

            if (!canDehydrate)
            {
                // The file id is read here only for the warning log.
                var fileId = GetFileId(cfCallbackInfo).fileId;

                logger.LogWarning(
                    "Cannot dehydrate the file `{File}`, reverting placeholder. FileId={FileId}",
                    pathHashConverter.GetHashedPath(path),
                    fileId);
                // The placeholder is reverted before the refusal is sent to the platform.
                cloudFilterApi.RevertPlaceholder(path);
            }

            // The acknowledgement reuses the copied identity through cfOperationParameters. It is
            // sent whether or not dehydration was allowed.
            PInvoke.CfExecute(in cfOperationInfo, ref cfOperationParameters);
        }
        catch (Exception e)
        {
            // The original exception becomes the inner exception of a DehydrationFailureException
            // that has an empty stack trace.
            var exception = ExceptionHelper.CreateWithEmptyStackTrace<DehydrationFailureException>(
                "Exception during dehydration",
                e);
            exceptionHandler.HandleAsError(exception);
        }
        finally
        {
            Marshal.FreeHGlobal(fileIdentityBuffer);
            Marshal.FreeHGlobal(correlationVectorBuffer);
        }
    }

    /// <summary>
    /// Allocates exactly FileIdentityLength bytes. A 40-byte identity, for example, gets a 40-byte
    /// buffer and a 40-byte copy.
    /// </summary>
    private static unsafe CF_CALLBACK_INFO CopyFileIdentity(CF_CALLBACK_INFO cfCallbackInfo, out nint buffer)
    {
        buffer = Marshal.AllocHGlobal((int)cfCallbackInfo.FileIdentityLength);
        Buffer.MemoryCopy(
            cfCallbackInfo.FileIdentity,
            (void*)buffer,
            cfCallbackInfo.FileIdentityLength,
            cfCallbackInfo.FileIdentityLength);
        cfCallbackInfo.FileIdentity = (void*)buffer;
        return cfCallbackInfo;
    }

    /// <summary>
    /// A null correlation vector leaves the buffer at zero and the pointer null, so nothing is
    /// allocated or freed.
    /// </summary>
    private static unsafe CF_CALLBACK_INFO CopyCorrelationVector(CF_CALLBACK_INFO cfCallbackInfo, out nint buffer)
    {
        buffer = 0;
        if (cfCallbackInfo.CorrelationVector is not null)
        {
            buffer = Marshal.AllocHGlobal(sizeof(CORRELATION_VECTOR));
            *(CORRELATION_VECTOR*)buffer = *cfCallbackInfo.CorrelationVector;
            cfCallbackInfo.CorrelationVector = (CORRELATION_VECTOR*)buffer;
        }
        return cfCallbackInfo;
    }

    private async Task<bool> CanDehydrate(CF_CALLBACK_INFO cfCallbackInfo, string path)
    {
        // Directories skip the guard and may always be dehydrated.
        if (fileOperationWrapper.DirectoryExists(path))
        {
            return true;
        }

        var (fileId, lockerId) = GetFileId(cfCallbackInfo);
        return await dehydrationGuard.CanDehydrate(fileId, lockerId);
    }

    private unsafe CF_OPERATION_PARAMETERS GetParameters(
        CF_CALLBACK_INFO cfCallbackInfo,
        CF_CALLBACK_PARAMETERS cfCallbackParameters,
        bool canDehydrate)
    {
        // An allowed request maps to Success and a refused one to Unsuccessful, converted to an
        // NTSTATUS.
        var status = canDehydrate ? CfOperationStatus.Success : CfOperationStatus.Unsuccessful;

        var cfOperationParameters = new CF_OPERATION_PARAMETERS();
        cfOperationParameters.Anonymous.AckDehydrate.CompletionStatus = status.ToNtStatus();
        cfOperationParameters.Anonymous.AckDehydrate.FileIdentity = cfCallbackInfo.FileIdentity;
        cfOperationParameters.Anonymous.AckDehydrate.FileIdentityLength = cfCallbackInfo.FileIdentityLength;
        cfOperationParameters.Anonymous.AckDehydrate.Flags = CF_OPERATION_ACK_DEHYDRATE_FLAGS.CF_OPERATION_ACK_DEHYDRATE_FLAG_NONE;
        // ParamSize is set from the marshaled size of the filled struct, as the platform call
        // expects.
        cfOperationParameters.ParamSize =
            (uint)Marshal.SizeOf(cfOperationParameters);
        return cfOperationParameters;
    }

    /// <summary>
    /// Reinterprets the start of the identity blob as a FileIdentity. The blob must have been
    /// written in that layout.
    /// </summary>
    private unsafe (Guid fileId, Guid lockerId) GetFileId(
        CF_CALLBACK_INFO cfCallbackInfo)
    {
        var fileIdentity = (FileIdentity*)cfCallbackInfo.FileIdentity;
        return (fileIdentity->Id, fileIdentity->LockerId);
    }
}
