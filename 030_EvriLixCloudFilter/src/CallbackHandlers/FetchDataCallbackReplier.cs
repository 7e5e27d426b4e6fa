/*
 * Replies to Windows Cloud Files fetch-data callbacks through CfExecute transfer-data operations.
 * FetchData pins a managed byte array and hands it over as file content. The failure overloads
 * send a transfer with a null buffer and a non-success completion status. FetchDataReportProgress
 * reports bytes done through CfReportProviderProgress. Each CfExecute reply is built from the
 * callback's connection, transfer and request keys plus a CF_OPERATION_PARAMETERS from
 * TransferDataParamsProvider. FetchData and progress reporting log and then throw on a failed
 * HRESULT, while failure replies only log.
 */
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.System.CorrelationVector;
using Microsoft.Extensions.Logging;
using EvriLix.CloudFilter.CallbackHandlers.OperationParamsProviders;
using EvriLix.CloudFilter.Interfaces;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter.CallbackHandlers;

internal class FetchDataCallbackReplier : IUnsafeFetchDataCallbackReplier
{
    private readonly ILogger<FetchDataCallbackReplier> _logger;

    public FetchDataCallbackReplier(ILogger<FetchDataCallbackReplier> logger)
    {
        _logger = logger;
    }

    public unsafe void FetchData(byte[] buffer, int length, long fileOffset, CallbackInfo callbackInfo)
    {
        // This vector is a local, and operationInfo stores its address, so that pointer is only
        // valid until this method returns; CfExecute is called before then.
        var correlationVectorStruct = new CORRELATION_VECTOR
        {
            Version = new(callbackInfo.CorrelationVectorVersion),
            Vector = callbackInfo.CorrelationVector.ToChar129(),
        };

        CF_OPERATION_INFO operationInfo = new()
        {
            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
            ConnectionKey = new(callbackInfo.ConnectionKey),
            TransferKey = callbackInfo.TransferKey,
            CorrelationVector = &correlationVectorStruct,
            RequestKey = callbackInfo.RequestKey,
        };
        // StructSize is taken from the struct after it is filled, and the API reads it as the
        // struct's size.
        operationInfo.StructSize = (uint)Marshal.SizeOf(operationInfo);

        // Pinning stops the garbage collector from moving the array while CfExecute reads through
        // p, so the call must stay inside this block; a null or empty array yields a null pointer.
        fixed (byte* p = buffer)
        {
            // The first length bytes of the buffer are written at fileOffset in the file, with the
            // default Success status.
            var operationParams = TransferDataParamsProvider.GetOperationParameters(
                length,
                fileOffset,
                p);

            var hResult = PInvoke.CfExecute(ref operationInfo, ref operationParams);

            if (hResult.Failed)
            {
                _logger.LogError(Marshal.GetExceptionForHR(hResult), "Failed to execute data fetch callback.");
            }

            // A failure is logged first and then rethrown, so the caller also sees the exception.
            hResult.ThrowOnFailure();
        }
    }

    /// <summary>
    /// Overload for the managed CallbackInfo copy; the vector address stays valid because
    /// SendFailureResult runs before this frame returns.
    /// </summary>
    public unsafe void SendFailureResultForFetchData(CfOperationStatus status, CallbackInfo callbackInfo, long length, long offset)
    {
        var correlationVectorStruct = new CORRELATION_VECTOR
        {
            Version = new(callbackInfo.CorrelationVectorVersion),
            Vector = callbackInfo.CorrelationVector.ToChar129(),
        };

        CF_OPERATION_INFO operationInfo = new()
        {
            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
            ConnectionKey = new(callbackInfo.ConnectionKey),
            TransferKey = callbackInfo.TransferKey,
            CorrelationVector = &correlationVectorStruct,
            RequestKey = callbackInfo.RequestKey,
        };
        operationInfo.StructSize = (uint)Marshal.SizeOf(operationInfo);

        SendFailureResult(status, operationInfo, length, offset);
    }

    /// <summary>
    /// Overload for the native callback info, reusing that callback's own correlation vector
    /// pointer through OperationInfoProvider.
    /// </summary>
    public void SendFailureResultForFetchData(CfOperationStatus status, CF_CALLBACK_INFO callbackInfo, long length, long offset)
    {
        var operationInfo = OperationInfoProvider.CreateOperationInfo(callbackInfo, CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA);

        SendFailureResult(status, operationInfo, length, offset);
    }

    private unsafe void SendFailureResult(CfOperationStatus status, CF_OPERATION_INFO operationInfo, long length, long offset)
    {
        // A null buffer with a non-success status tells the platform the requested range could not
        // be supplied.
        var operationParams = TransferDataParamsProvider.GetOperationParameters(
            length,
            offset,
            null,
            status);

        var hResult = PInvoke.CfExecute(ref operationInfo, ref operationParams);

        // Unlike FetchData, a failed failure-reply is only logged and never thrown.
        if (hResult.Failed)
        {
            _logger.LogError(Marshal.GetExceptionForHR(hResult), "Failed to execute data fetch callback with failure result.");
        }
    }

    public void FetchDataReportProgress(long currentBytes, long totalBytes, CallbackInfo callbackInfo)
    {
        // The API takes the total before the completed count, so a half-done 1000-byte transfer
        // passes 1000 and then 500.
        var hResult = PInvoke.CfReportProviderProgress(
            new(callbackInfo.ConnectionKey),
            callbackInfo.TransferKey,
            totalBytes,
            currentBytes);

        if (hResult.Failed)
        {
            _logger.LogError(Marshal.GetExceptionForHR(hResult), "Failed to execute report provider progress.");
        }

        hResult.ThrowOnFailure();
    }
}
