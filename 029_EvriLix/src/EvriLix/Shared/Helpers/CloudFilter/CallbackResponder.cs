/*
 * Sends the provider's replies to Windows Cloud Filter callbacks through CfExecute, and reports
 * transfer progress through CfReportProviderProgress2. Each reply fills a CF_OPERATION_INFO that
 * names the connection, transfer and request, plus a CF_OPERATION_PARAMETERS union whose member
 * matches the operation type; ParamSize is set to the full marshaled size just before the call.
 * Caller exceptions become NTSTATUS codes through GetStatus. Callback-driven replies may allocate
 * a native correlation vector and a sync-status buffer, which are released in finally blocks after
 * the call. Preemptive variants take raw connection and transfer keys instead of callback data.
 */
using System;
using System.Runtime.InteropServices;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Extensions;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.System.CorrelationVector;
using CallbackData = EvriLix.Shared.Data.CallbackData;

namespace EvriLix.Shared.Helpers.CloudFilter;

/// <summary>
/// Stateless helpers; every method builds its native structures per call and shares nothing between
/// calls.
/// </summary>
public static class CallbackResponder
{
    /// <summary>
    /// Generic acknowledgement for rename, delete, fetch, dehydrate and validate callbacks; the
    /// callback type picks both the operation type and the union member.
    /// </summary>
    public static unsafe void RespondToCallback<TCallback>(
        TCallback callbackData,
        Exception? exception = null,
        SyncStatus? syncStatus = null)
        where TCallback : CallbackData
    {
        // A failed fetch takes the buffer-carrying overload so that the failure covers the exact
        // range the OS asked for, e.g. RequiredFileOffset 4096 and RequiredLength 8192 are sent
        // with a zero buffer pointer.
        if (callbackData is CallbackData<FetchDataCallbackParameters> parameters && exception is not null)
        {
            RespondToFetchCallback(
                parameters,
                parameters.Parameters.RequiredFileOffset,
                nint.Zero,
                parameters.Parameters.RequiredLength,
                exception,
                syncStatus);

            return;
        }

        // Both natives stay null or zero until allocated, so the finally block can release them
        // whether or not an earlier step threw.
        CloudFilterHelper.SyncStatusBuffer? syncStatusBuffer = null;
        nint correlationVectorPtr = nint.Zero;
        try
        {
            NTSTATUS status = GetStatus(exception);

            CF_OPERATION_INFO info = GetOperationInfo(callbackData, exception);
            // The pointer is captured right after allocation so the finally block frees it even if
            // CreateSyncStatus or CfExecute throws; freeing a zero pointer does nothing.
            correlationVectorPtr = (nint)info.CorrelationVector;
            // The sync-status buffer must outlive CfExecute, which is why it is disposed only in
            // finally.
            if (syncStatus is not null)
            {
                syncStatusBuffer = CloudFilterHelper.CreateSyncStatus(syncStatus.Value);
                info.SyncStatus = syncStatusBuffer.Pointer;
            }

            // GetParameters leaves ParamSize at 0; it is filled on the next line from the
            // marshaled size of the whole structure.
            var callbackParameters = GetParameters(callbackData.CallbackType, status);
            callbackParameters.ParamSize = (uint)Marshal.SizeOf(callbackParameters);

            // A cancelled request is not an error here: the OS has already dropped it, so the
            // reply is silently discarded. Any other failure HRESULT throws.
            HRESULT result = PInvoke.CfExecute(in info, ref callbackParameters);
            if (NativeExceptions.IsWin32Error(result.Value, WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_CANCELED))
            {
                return;
            }

            result.ThrowOnFailure();
        }
        finally
        {
            syncStatusBuffer?.Dispose();
            Marshal.FreeHGlobal(correlationVectorPtr);
        }
    }

    /// <summary>
    ///     Data returned here is given by <see cref="CallbackResponder.PreemptiveRetrieveData"/>.
    /// </summary>
    public static unsafe void RespondToPreemptiveFetch(
        long connectionKey,
        long transferKey,
        ReadOnlySpan<byte> data,
        long offset,
        Exception? exception = null)
    {
        // The span is pinned only within this block, so CfExecute must be called inside it while
        // the native side reads the buffer.
        fixed (void* bufferPtr = &data.GetPinnableReference())
        {
            NTSTATUS status = GetStatus(exception);

            // No request key or correlation vector is set, because preemptive transfers have no
            // originating callback; RequestKey stays 0.
            var info = new CF_OPERATION_INFO
            {
                Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
                ConnectionKey = new CF_CONNECTION_KEY(connectionKey),
                TransferKey = transferKey,
                StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
            };

            var callbackParameters = new CF_OPERATION_PARAMETERS
            {
                ParamSize = 0,
                Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                {
                    TransferData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._TransferData_e__Struct
                    {
                        Flags = CF_OPERATION_TRANSFER_DATA_FLAGS.CF_OPERATION_TRANSFER_DATA_FLAG_NONE,
                        CompletionStatus = status,
                    },
                },
            };

            // The buffer, offset and length are set through a ref into the union so the copy
            // inside callbackParameters is changed, not a local copy.
            ref CF_OPERATION_PARAMETERS._Anonymous_e__Union._TransferData_e__Struct transferData =
                ref callbackParameters.Anonymous.TransferData;
            transferData.Buffer = bufferPtr;
            transferData.Offset = offset;
            transferData.Length = data.Length;

            // ParamSize is measured after the union member is filled; the value is the same either
            // way because it depends only on the structure's type.
            callbackParameters.ParamSize = (uint)Marshal.SizeOf(callbackParameters);

            HRESULT result = PInvoke.CfExecute(in info, ref callbackParameters);
            if (NativeExceptions.IsWin32Error(result.Value, WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_CANCELED))
            {
                return;
            }

            result.ThrowOnFailure();
        }
    }

    /// <summary>
    ///     Should be used when hydration fails. This will allow the OS to immediately abort the request and make it possible
    ///     to retry it later.
    /// </summary>
    public static unsafe void RespondToPreemptiveFetchFailure(
        long connectionKey,
        long transferKey,
        long offset,
        long length,
        Exception exception)
    {
        // A null buffer with a failure status tells the OS that the range from offset for length
        // bytes could not be supplied.
        NTSTATUS status = GetStatus(exception);

        var info = new CF_OPERATION_INFO
        {
            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
            ConnectionKey = new CF_CONNECTION_KEY(connectionKey),
            TransferKey = transferKey,
            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
        };

        var callbackParameters = new CF_OPERATION_PARAMETERS
        {
            ParamSize = 0,
            Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
            {
                TransferData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._TransferData_e__Struct
                {
                    Flags = CF_OPERATION_TRANSFER_DATA_FLAGS.CF_OPERATION_TRANSFER_DATA_FLAG_NONE,
                    CompletionStatus = status,
                    Buffer = null,
                    Offset = offset,
                    Length = length,
                },
            },
        };

        callbackParameters.ParamSize = (uint)Marshal.SizeOf(callbackParameters);

        // As in the other transfer replies, a cancelled request returns quietly and any other
        // failure throws.
        HRESULT result = PInvoke.CfExecute(in info, ref callbackParameters);
        if (NativeExceptions.IsWin32Error(result.Value, WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_CANCELED))
        {
            return;
        }

        result.ThrowOnFailure();
    }

    /// <summary>
    /// Convenience overload that pins managed data and forwards its address and length to the
    /// pointer-based overload.
    /// </summary>
    public static unsafe void RespondToFetchCallback(
        CallbackData<FetchDataCallbackParameters> callbackData,
        ReadOnlySpan<byte> data,
        long offset,
        Exception? exception = null,
        SyncStatus? syncStatus = null)
    {
        // The pointer is valid only inside this fixed block, and the forwarded call finishes
        // before the block ends.
        fixed (void* bufferPtr = &data.GetPinnableReference())
        {
            int length = data.Length;
            RespondToFetchCallback(callbackData, offset, (nint)bufferPtr, length, exception, syncStatus);
        }
    }

    /// <summary>
    /// Sends fetch data or a fetch failure; the caller guarantees that bufferPtr points to at least
    /// length readable bytes for the duration of the call.
    /// </summary>
    public static unsafe void RespondToFetchCallback(
        CallbackData<FetchDataCallbackParameters> callbackData,
        long offset,
        nint bufferPtr,
        long length,
        Exception? exception = null,
        SyncStatus? syncStatus = null)
    {
        CloudFilterHelper.SyncStatusBuffer? syncStatusBuffer = null;
        nint correlationVectorPtr = nint.Zero;
        try
        {
            NTSTATUS status = GetStatus(exception);

            // For a fetch callback, GetOperationInfo yields a TRANSFER_DATA operation, and
            // GetParameters yields the matching TransferData member filled in below.
            CF_OPERATION_INFO info = GetOperationInfo(callbackData, exception);
            correlationVectorPtr = (nint)info.CorrelationVector;
            CF_OPERATION_PARAMETERS parameters = GetParameters(callbackData.CallbackType, status);

            ref CF_OPERATION_PARAMETERS._Anonymous_e__Union._TransferData_e__Struct transferData =
                ref parameters.Anonymous.TransferData;
            // Buffer, offset and length override the zeros GetParameters left, so the OS receives
            // the actual range being transferred.
            transferData.Buffer = bufferPtr.ToPointer();
            transferData.Offset = offset;
            transferData.Length = length;

            parameters.ParamSize = (uint)Marshal.SizeOf(parameters);

            info.StructSize = (uint)Marshal.SizeOf(info);

            // The sync status is attached last and freed in finally, so its pointer stays valid
            // through CfExecute.
            if (syncStatus is not null)
            {
                syncStatusBuffer = CloudFilterHelper.CreateSyncStatus(syncStatus.Value);
                info.SyncStatus = syncStatusBuffer.Pointer;
            }

            HRESULT result = PInvoke.CfExecute(in info, ref parameters);
            if (NativeExceptions.IsWin32Error(result.Value, WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_CANCELED))
            {
                return;
            }

            result.ThrowOnFailure();
        }
        finally
        {
            syncStatusBuffer?.Dispose();
            Marshal.FreeHGlobal(correlationVectorPtr);
        }
    }

    /// <summary>
    ///     Used to inform the OS how much progress was made on the transfer-to-local copy operation initiated in the
    ///     FETCH_DATA operation. It's vital to call this function, otherwise the file would time out
    ///     and have to be restarted. It is not dependent on the data that's being copied to the OS,
    ///     but rather that the OS calls this callback to be informed about the process.
    ///     This function should  only be called with the `CallbackData` given to the FetchData callback.
    /// </summary>
    public static void FetchDataReportProgress(
        long currentBytes,
        CallbackData<FetchDataCallbackParameters> callbackData) =>
        PInvoke.CfReportProviderProgress2(
                new CF_CONNECTION_KEY(callbackData.ConnectionKey),
                callbackData.TransferKey,
                callbackData.RequestKey,
                callbackData.Parameters.RequiredLength,
                currentBytes,
                (uint)(callbackData.ProcessInfo?.SessionId ?? 1))
            .ThrowOnFailure();

    /// <summary>
    ///     Use this together with <see cref="CallbackResponder.PreemptiveRetrieveData"/> to inform OS how much progress
    ///     was done on the data retrieval. It is important to keep informing the OS about the progress,
    ///     as otherwise it times out. When the OS times out, the preemptive fetch would
    ///     have to be restarted.
    /// </summary>
    public static void PreemptiveFetchDataReportProgress(
        long currentBytes,
        long totalBytes,
        long connectionKey,
        long transferKey)
        => PInvoke.CfReportProviderProgress2(
                new CF_CONNECTION_KEY(connectionKey),
                transferKey,
                0,
                totalBytes,
                currentBytes,
                1)
            .ThrowOnFailure();

    /// <summary>
    /// Answers a validate callback by acknowledging the range from offset for length bytes as valid
    /// or not.
    /// </summary>
    public static void RespondToValidateCallback(
        CallbackData<ValidateDataCallbackParameters> callbackData,
        long offset,
        long length,
        bool valid)
    {
        // Zero marks success; a false valid sends the fixed failure status instead.
        NTSTATUS status = valid
            ? new NTSTATUS(0)
            : new NTSTATUS(unchecked((int)0xC000CF0E));

        // The request key ties this acknowledgement to the validate request that triggered it.
        var info = new CF_OPERATION_INFO
        {
            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DATA,
            ConnectionKey = new CF_CONNECTION_KEY(callbackData.ConnectionKey),
            TransferKey = callbackData.TransferKey,
            RequestKey = callbackData.RequestKey,
            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
        };

        var callbackParameters = new CF_OPERATION_PARAMETERS
        {
            Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
            {
                AckData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckData_e__Struct
                {
                    Flags = CF_OPERATION_ACK_DATA_FLAGS.CF_OPERATION_ACK_DATA_FLAG_NONE,
                    CompletionStatus = status,
                    Offset = offset,
                    Length = length,
                },
            },
        };
        callbackParameters.ParamSize = (uint)Marshal.SizeOf(callbackParameters);

        // Unlike the transfer replies, a cancelled request is not treated specially here, so every
        // failure HRESULT throws.
        HRESULT result = PInvoke.CfExecute(in info, ref callbackParameters);
        result.ThrowOnFailure();
    }

    /// <summary>
    /// Pulls data from the OS for an active callback, reusing that callback's keys so the request
    /// is tied to it.
    /// </summary>
    public static unsafe int RetrieveData(CallbackData callbackData, byte* buffer, long offset, int length)
        => RetrieveData(callbackData.ConnectionKey, callbackData.TransferKey, callbackData.RequestKey,
            buffer, offset, length);

    /// <summary>
    ///     Given the process did not start in response to a FetchData callback, AKA if the process
    ///     has no way of knowing the request key beforehand, use this method. As long as there's no requestKey given to the
    ///     provider beforehand, this function can always be used to request data in tasks with no callbacks.
    /// </summary>
    public static unsafe int PreemptiveRetrieveData(long connectionKey, long transferKey, byte* buffer, long offset,
        int length)
        => RetrieveData(connectionKey, transferKey, 0, buffer, offset, length);

    /// <summary>
    /// Same acknowledgement as RespondToValidateCallback, but with raw keys and no request key, for
    /// transfers that did not start from a callback.
    /// </summary>
    public static void PreemptiveAckData(long connectionKey, long transferKey, long offset, long length, bool valid)
    {
        NTSTATUS status = valid
            ? new NTSTATUS(0)
            : new NTSTATUS(unchecked((int)0xC000CF0E));

        // RequestKey is left at its default of 0, as in the other preemptive calls.
        var info = new CF_OPERATION_INFO
        {
            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DATA,
            ConnectionKey = new CF_CONNECTION_KEY(connectionKey),
            TransferKey = transferKey,
            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
        };

        var callbackParameters = new CF_OPERATION_PARAMETERS
        {
            Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
            {
                AckData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckData_e__Struct
                {
                    Flags = CF_OPERATION_ACK_DATA_FLAGS.CF_OPERATION_ACK_DATA_FLAG_NONE,
                    CompletionStatus = status,
                    Offset = offset,
                    Length = length,
                },
            },
        };
        callbackParameters.ParamSize = (uint)Marshal.SizeOf(callbackParameters);

        HRESULT result = PInvoke.CfExecute(in info, ref callbackParameters);
        result.ThrowOnFailure();
    }

    /// <summary>
    /// Shared by both retrieve paths; the caller owns the buffer, which must hold at least length
    /// bytes.
    /// </summary>
    private static unsafe int RetrieveData(
        long connectionKey,
        long transferKey,
        long requestKey,
        byte* buffer,
        long offset,
        int length)
    {
        var info = new CF_OPERATION_INFO
        {
            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_RETRIEVE_DATA,
            ConnectionKey = new CF_CONNECTION_KEY(connectionKey),
            TransferKey = transferKey,
            RequestKey = requestKey,
            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
        };

        var parameters = new CF_OPERATION_PARAMETERS
        {
            Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
            {
                RetrieveData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._RetrieveData_e__Struct
                {
                    Flags = CF_OPERATION_RETRIEVE_DATA_FLAGS.CF_OPERATION_RETRIEVE_DATA_FLAG_NONE,
                    Buffer = buffer,
                    Offset = offset,
                    Length = length,
                    ReturnedLength = 0,
                },
            },
        };
        // CfExecute receives the parameters by ref so it can write back ReturnedLength, which is
        // read after the call.
        parameters.ParamSize = (uint)Marshal.SizeOf(parameters);

        HRESULT result = PInvoke.CfExecute(in info, ref parameters);
        result.ThrowOnFailure();

        // Returns the number of bytes the OS actually copied, which may be less than length; a
        // failure throws before this point.
        return (int)parameters.Anonymous.RetrieveData.ReturnedLength;
    }

    /// <summary>
    /// Builds the acknowledgement union for each callback type with flags NONE and the given
    /// status; an unmapped type throws ArgumentOutOfRangeException. Its cases must stay in step
    /// with the type mapping in GetOperationInfo.
    /// </summary>
    private static CF_OPERATION_PARAMETERS GetParameters(CallbackType callbackType, NTSTATUS status) =>
        callbackType switch
        {
            CallbackType.RenameCompletion => new CF_OPERATION_PARAMETERS
            {
                ParamSize = 0,
                Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                {
                    AckRename = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckRename_e__Struct
                    {
                        Flags = CF_OPERATION_ACK_RENAME_FLAGS.CF_OPERATION_ACK_RENAME_FLAG_NONE,
                        CompletionStatus = status,
                    },
                },
            },
            CallbackType.DeleteCompletion => new CF_OPERATION_PARAMETERS
            {
                ParamSize = 0,
                Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                {
                    AckDelete = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckDelete_e__Struct
                    {
                        Flags = CF_OPERATION_ACK_DELETE_FLAGS.CF_OPERATION_ACK_DELETE_FLAG_NONE,
                        CompletionStatus = status,
                    },
                },
            },

            CallbackType.Fetch => new CF_OPERATION_PARAMETERS
            {
                ParamSize = 0,
                Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                {
                    TransferData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._TransferData_e__Struct
                    {
                        Flags = CF_OPERATION_TRANSFER_DATA_FLAGS.CF_OPERATION_TRANSFER_DATA_FLAG_NONE,
                        CompletionStatus = status,
                    },
                },
            },
            CallbackType.Dehydrate => new CF_OPERATION_PARAMETERS
            {
                ParamSize = 0,
                Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                {
                    AckDehydrate = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckDehydrate_e__Struct
                    {
                        Flags = CF_OPERATION_ACK_DEHYDRATE_FLAGS.CF_OPERATION_ACK_DEHYDRATE_FLAG_NONE,
                        CompletionStatus = status,
                    },
                },
            },
            CallbackType.Validate => new CF_OPERATION_PARAMETERS
            {
                ParamSize = 0,
                Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                {
                    AckData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckData_e__Struct
                    {
                        Flags = CF_OPERATION_ACK_DATA_FLAGS.CF_OPERATION_ACK_DATA_FLAG_NONE,
                        CompletionStatus = status,
                    },
                },
            },
            _ => throw new ArgumentOutOfRangeException(nameof(callbackType)),
        };

    /// <summary>
    /// A null exception gives status 0; otherwise CloudFilterHelper.StatusFrom chooses the code,
    /// which is converted to its int form.
    /// </summary>
    private static NTSTATUS GetStatus(Exception? exception) => new(exception == null
        ? 0
        : (int)CloudFilterHelper.StatusFrom(exception));

    /// <summary>
    /// Fills the operation header from callback data; when a correlation vector is present, the
    /// returned CorrelationVector points to native memory that the caller must free.
    /// </summary>
    private static unsafe CF_OPERATION_INFO GetOperationInfo<TCallback>(TCallback callbackData, Exception? exception)
        where TCallback : CallbackData
    {
        // Maps each callback type to the CfExecute operation that acknowledges it; a fetch is
        // answered with a data transfer rather than an acknowledgement.
        CF_OPERATION_TYPE type = callbackData.CallbackType switch
        {
            CallbackType.RenameCompletion => CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_RENAME,
            CallbackType.DeleteCompletion => CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DELETE,
            CallbackType.Fetch => CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
            CallbackType.Dehydrate => CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DEHYDRATE,
            CallbackType.Validate => CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DATA,
            _ => throw new ArgumentOutOfRangeException(nameof(callbackData.CallbackType),
                callbackData.CallbackType,
                "Unexpected callback type"),
        };

        // An empty correlation vector leaves this pointer null, so no correlation data is sent.
        // Otherwise it points to native memory that the caller frees with Marshal.FreeHGlobal.
        CORRELATION_VECTOR* correlationVector = null;
        // Only a non-empty vector is allocated, and it must then be exactly 129 bytes long, or
        // ToChar129 throws before any native memory is taken.
        if (callbackData.CorrelationVector.Length > 0)
        {
            var vector = new CORRELATION_VECTOR
            {
                Version = new Windows.Win32.Foundation.CHAR(callbackData.CorrelationVectorVersion),
                Vector = ToChar129(callbackData.CorrelationVector),
            };
            // The vector is copied into unmanaged memory because CF_OPERATION_INFO holds it by
            // pointer, which must not point into the movable managed heap.
            correlationVector = (CORRELATION_VECTOR*)Marshal.AllocHGlobal(sizeof(CORRELATION_VECTOR));
            *correlationVector = vector;
        }

        var info = new CF_OPERATION_INFO
        {
            Type = type,
            ConnectionKey = new CF_CONNECTION_KEY(callbackData.ConnectionKey),
            TransferKey = callbackData.TransferKey,
            CorrelationVector = correlationVector,
            RequestKey = callbackData.RequestKey,
            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
            SyncStatus = null,
        };

        return info;
    }

    /// <summary>
    /// Converts the correlation vector bytes into the fixed 129-element CHAR buffer that the native
    /// structure uses.
    /// </summary>
    private static __CHAR_129 ToChar129(byte[] byteArray)
    {
        // Any other length is rejected: a 128-byte or 130-byte array throws, while 129 passes.
        if (byteArray.Length != 129)
        {
            throw new ArgumentException("Byte array must be exactly 129 bytes long.");
        }

        // MemoryMarshal.Cast reinterprets the bytes as CHAR values without converting each
        // element.
        return MemoryMarshal.Cast<byte, Windows.Win32.Foundation.CHAR>(new ReadOnlySpan<byte>(byteArray));
    }
}
