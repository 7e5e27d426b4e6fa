/*
 * Builds a CF_OPERATION_INFO for any operation type from a native callback's connection key,
 * transfer key, request key and correlation vector. The vector is copied as a pointer, so the
 * result refers to the same memory as the callback info.
 */
using System.Runtime.InteropServices;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter.CallbackHandlers;

internal static class OperationInfoProvider
{
    internal static unsafe CF_OPERATION_INFO CreateOperationInfo(CF_CALLBACK_INFO CallbackInfo, CF_OPERATION_TYPE OperationType)
    {
        CF_OPERATION_INFO operationInfo = new CF_OPERATION_INFO()
        {
            Type = OperationType,
            ConnectionKey = CallbackInfo.ConnectionKey,
            TransferKey = CallbackInfo.TransferKey,
            CorrelationVector = CallbackInfo.CorrelationVector,
            RequestKey = CallbackInfo.RequestKey,
        };

        operationInfo.StructSize = (uint)Marshal.SizeOf(operationInfo);

        return operationInfo;
    }
}
