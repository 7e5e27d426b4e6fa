/*
 * Fills the TransferData arm of the CF_OPERATION_PARAMETERS union for a CfExecute transfer: the
 * byte range by offset and length, the source buffer (null when reporting failure), no flags, and
 * the completion status mapped by ToNtStatus, with Success as the default.
 */
using System.Runtime.InteropServices;
using Windows.Win32.Storage.CloudFilters;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums.CloudFilter;

namespace EvriLix.CloudFilter.CallbackHandlers.OperationParamsProviders;

internal static class TransferDataParamsProvider
{
    internal static unsafe CF_OPERATION_PARAMETERS GetOperationParameters(
        long length,
        long offset,
        byte* buffer,
        CfOperationStatus operationStatus = CfOperationStatus.Success)
    {
        // Starting from default zeroes the whole union, so no other member's fields carry stale
        // values.
        CF_OPERATION_PARAMETERS operationParams = default;
        operationParams.Anonymous.TransferData.Length = length;
        operationParams.Anonymous.TransferData.Offset = offset;
        operationParams.Anonymous.TransferData.Buffer = buffer;
        operationParams.Anonymous.TransferData.Flags = CF_OPERATION_TRANSFER_DATA_FLAGS.CF_OPERATION_TRANSFER_DATA_FLAG_NONE;
        operationParams.Anonymous.TransferData.CompletionStatus = operationStatus.ToNtStatus();

        // ParamSize covers the full struct, union included.
        operationParams.ParamSize = (uint)Marshal.SizeOf(operationParams);

        return operationParams;
    }
}
