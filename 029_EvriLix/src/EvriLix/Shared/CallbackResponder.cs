/*
 * Answers Cloud Filter API callbacks and preemptive hydration requests by filling
 * CF_OPERATION_INFO and CF_OPERATION_PARAMETERS and passing them to CfExecute. Callback replies
 * take their connection, transfer and request keys from CallbackData, while preemptive ones take
 * raw keys and use a request key of 0. GetOperationInfo maps the callback type to an operation
 * type and may allocate an unmanaged correlation vector, which each caller frees in a finally
 * after CfExecute. GetParameters picks the matching union member, and GetStatus turns an optional
 * exception into the completion status. Transfer and callback replies return silently on a
 * canceled request, while data acknowledgements, retrieval and progress reports throw on every
 * failure.
 */
using System.Runtime.InteropServices;
using EvriLix.Shared.Data;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.System.CorrelationVector;
using __CHAR_129 = Windows.Win32.Foundation.__CHAR_129;
using ProcessInfo = EvriLix.Shared.Data.ProcessInfo;

namespace EvriLix.Shared;

public static class CallbackResponder
{
    /// <summary>
    /// Completes a supported callback with the status derived from exception, which is success when
    /// it is null. A failed fetch is diverted to RespondToFetchCallback so the failure covers
    /// exactly the required offset and length with no buffer. Every other case goes through
    /// GetParameters, which for a fetch leaves buffer, offset and length at zero. Callback types
    /// other than rename, delete, fetch, dehydrate and data acknowledgement throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static unsafe void RespondToCallback<TCallback>(
        this TCallback callbackData, Exception? exception = null, SyncStatus? syncStatus = null) where TCallback : CallbackData
    {
        if (callbackData is CallbackData<FetchDataCallbackParameters> fetchCallbackData && exception is not null)
        {
            RespondToFetchCallback(
                fetchCallbackData, fetchCallbackData.Parameters.RequiredFileOffset, IntPtr.Zero,
                fetchCallbackData.Parameters.RequiredLength, exception, syncStatus);
            return;
        }

        // Declared outside the try so the finally can release whatever was allocated before a
        // throw. If GetOperationInfo throws, operationInfo stays default, and its null correlation
        // vector makes FreeHGlobal do nothing.
        CloudFilterHelper.SyncStatusBuffer? syncStatusBuffer = null;
        CF_OPERATION_INFO operationInfo = default;
        try
        {
            NTSTATUS status = GetStatus(exception);
            operationInfo = GetOperationInfo(callbackData, exception);
            if (syncStatus.HasValue)
            {
                syncStatusBuffer = CloudFilterHelper.CreateSyncStatus(syncStatus.Value);
                // The buffer must outlive CfExecute, so it is disposed only in the finally.
                operationInfo.SyncStatus = syncStatusBuffer.Pointer;
            }

            CF_OPERATION_PARAMETERS operationParams = GetParameters(callbackData.CallbackType, status);
            // The initializers leave ParamSize at 0, and CfExecute needs the marshalled size of
            // the parameter struct, so the size is filled in after the struct is complete.
            operationParams.ParamSize = (uint)Marshal.SizeOf(operationParams);

            HRESULT result = PInvoke.CfExecute(operationInfo, ref operationParams);

            // Handle `ERROR_CLOUD_FILE_REQUEST_CANCELED` gracefully, reporting the error is unnecessary in this scenario.
            if (NativeExceptions.IsWin32Error(result.Value, WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_CANCELED))
            {
                return;
            }

            // Any other failing HRESULT becomes an exception; the finally still frees the sync
            // status buffer and the correlation vector.
            result.ThrowOnFailure();
        }
        finally
        {
            syncStatusBuffer?.Dispose();
            // Frees the vector GetOperationInfo allocated; when none was allocated the pointer is
            // null and FreeHGlobal does nothing.
            Marshal.FreeHGlobal((nint)operationInfo.CorrelationVector);
        }
    }

    /// <summary>
    /// Sends data for a preemptive hydration, outside any callback, so the operation carries no
    /// request key and no correlation vector. The span stays pinned for the whole CfExecute call,
    /// and an empty span pins to a null pointer with Length 0. A non-null exception is sent as the
    /// completion status alongside the data range.
    /// </summary>
    public static unsafe void RespondToPreemptiveFetch(
        long connectionKey, long transferKey, ReadOnlySpan<byte> data, long offset, Exception? exception = null
    )
    {
        fixed (byte* buffer = &data.GetPinnableReference())
        {
            NTSTATUS status = GetStatus(exception);
            // RequestKey and CorrelationVector are not set, so they stay 0 and null.
            var operationInfo = new CF_OPERATION_INFO
            {
                Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
                ConnectionKey = new CF_CONNECTION_KEY(connectionKey),
                TransferKey = transferKey,
                StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>()
            };

            var operationParams = new CF_OPERATION_PARAMETERS
            {
                ParamSize = 0,
                Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                {
                    TransferData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._TransferData_e__Struct
                    {
                        Flags = CF_OPERATION_TRANSFER_DATA_FLAGS.CF_OPERATION_TRANSFER_DATA_FLAG_NONE,
                        CompletionStatus = status,
                        Buffer = buffer,
                        Offset = offset,
                        Length = data.Length
                    }
                }
            };

            // ParamSize is 0 in the initializer and is replaced here by the struct's marshalled
            // size, which CfExecute reads.
            operationParams.ParamSize = (uint)Marshal.SizeOf(operationParams);
            HRESULT result = PInvoke.CfExecute(operationInfo, ref operationParams);

            // Handle `ERROR_CLOUD_FILE_REQUEST_CANCELED` gracefully, reporting the error is unnecessary in this scenario.
            if (NativeExceptions.IsWin32Error(result.Value, WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_CANCELED))
            {
                return;
            }

            result.ThrowOnFailure();
        }
    }

    /// <summary>
    /// Reports a preemptive hydration failure for the range starting at offset with the given
    /// length. It sends a null buffer and a status mapped from the required exception, and a
    /// canceled request returns silently, as in the other transfer replies.
    /// </summary>
    public static unsafe void RespondToPreemptiveFetchFailure(
        long connectionKey, long transferKey, long offset, long length, Exception exception
    )
    {
        NTSTATUS status = GetStatus(exception);
        var operationInfo = new CF_OPERATION_INFO
        {
            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
            ConnectionKey = new CF_CONNECTION_KEY(connectionKey),
            TransferKey = transferKey,
            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>()
        };

        var operationParams = new CF_OPERATION_PARAMETERS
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
                    Length = length
                }
            }
        };

        operationParams.ParamSize = (uint)Marshal.SizeOf(operationParams);
        HRESULT result = PInvoke.CfExecute(operationInfo, ref operationParams);

        // Handle `ERROR_CLOUD_FILE_REQUEST_CANCELED` gracefully, reporting the error is unnecessary in this scenario.
        if (NativeExceptions.IsWin32Error(result.Value, WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_CANCELED))
        {
            return;
        }

        result.ThrowOnFailure();
    }

    /// <summary>
    /// Pins the span and forwards its address and length to the pointer overload, so the pointer is
    /// valid only while that call runs. For example, a 4096-byte span becomes a bufferPtr to its
    /// first byte with length 4096.
    /// </summary>
    public static unsafe void RespondToFetchCallback(
        CallbackData<FetchDataCallbackParameters> callbackData, ReadOnlySpan<byte> data, long offset, Exception? exception = null,
        SyncStatus? syncStatus = null
    )
    {
        fixed (byte* buffer = &data.GetPinnableReference())
        {
            var bufferLength = data.Length;
            RespondToFetchCallback(callbackData, offset, (nint)buffer, bufferLength, exception, syncStatus);
        }
    }

    /// <summary>
    ///     Warning: Do not use syncStatus argument unless you are 100% sure why it shouldn't be null.
    /// </summary>
    /// <param name="callbackData">Callback which request was received.</param>
    /// <param name="offset">Starting offset inside the data buffer.</param>
    /// <param name="bufferPtr">Pointer to the buffer with the data itself.</param>
    /// <param name="length">Length of the buffer from the specified offset in bytes.</param>
    /// <param name="exception">Exception which happened.</param>
    /// <param name="syncStatus">Optional sync status of the data buffer.</param>
    /// <exception cref="Win32Exception">Thrown when the operation hot-path finished with win32 error.</exception>
    /// <exception cref="COMException">Thrown when the operation hot-path finished with invalid HRESULT.</exception>
    public static unsafe void RespondToFetchCallback(
        CallbackData<FetchDataCallbackParameters> callbackData, long offset, nint bufferPtr, long length, Exception? exception = null,
        SyncStatus? syncStatus = null
    )
    {
        // Declared before the try so the finally can release both whichever step throws.
        CloudFilterHelper.SyncStatusBuffer? syncStatusBuffer = null;
        CF_OPERATION_INFO operationInfo = default;
        try
        {
            NTSTATUS status = GetStatus(exception);
            operationInfo = GetOperationInfo(callbackData, exception);
            // GetParameters fills the TransferData member for a FETCHDATA callback, so the buffer,
            // offset and length written next land in the matching union member.
            CF_OPERATION_PARAMETERS operationParams = GetParameters(callbackData.CallbackType, status);
            // A zero bufferPtr, as sent by RespondToCallback for a failed fetch, becomes a null
            // buffer with only the range set.
            operationParams.Anonymous.TransferData.Buffer = bufferPtr.ToPointer();
            operationParams.Anonymous.TransferData.Offset = offset;
            operationParams.Anonymous.TransferData.Length = length;

            operationParams.ParamSize = (uint)Marshal.SizeOf(operationParams);
            // GetOperationInfo already set StructSize; it is set again here from the same
            // marshalled size.
            operationInfo.StructSize = (uint)Marshal.SizeOf(operationInfo);

            if (syncStatus.HasValue)
            {
                syncStatusBuffer = CloudFilterHelper.CreateSyncStatus(syncStatus.Value);
                operationInfo.SyncStatus = syncStatusBuffer.Pointer;
            }

            HRESULT result = PInvoke.CfExecute(operationInfo, ref operationParams);

            // Handle `ERROR_CLOUD_FILE_REQUEST_CANCELED` gracefully, reporting the error is unnecessary in this scenario.
            if (NativeExceptions.IsWin32Error(result.Value, WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_CANCELED))
            {
                return;
            }

            result.ThrowOnFailure();
        }
        finally
        {
            syncStatusBuffer?.Dispose();
            Marshal.FreeHGlobal((nint)operationInfo.CorrelationVector);
        }
    }

    /// <summary>
    /// Reports fetch progress as currentBytes of totalBytes for the callback's transfer and
    /// request. It passes the requesting process's session ID, or 1 when no process info was
    /// supplied, and failures throw.
    /// </summary>
    public static void FetchDataReportProgress(
        long currentBytes, long totalBytes, CallbackData<FetchDataCallbackParameters> callbackData
    ) =>
        PInvoke
            .CfReportProviderProgress2(
                new CF_CONNECTION_KEY(callbackData.ConnectionKey), callbackData.TransferKey, callbackData.RequestKey, totalBytes,
                currentBytes, callbackData.ProcessInfo?.SessionId ?? 1)
            .ThrowOnFailure();

    /// <summary>
    /// Progress counterpart for preemptive hydration: there is no callback, so request key 0 and
    /// session ID 1 are passed.
    /// </summary>
    public static void PreemptiveFetchDataReportProgress(long currentBytes, long totalBytes, long connectionKey, long transferKey) =>
        PInvoke
            .CfReportProviderProgress2(new CF_CONNECTION_KEY(connectionKey), transferKey, 0, totalBytes, currentBytes, 1)
            .ThrowOnFailure();

    #region Validate

    /// <summary>
    /// Acknowledges a validate callback's range as valid or not. Unlike the transfer replies, a
    /// canceled request is not tolerated here, and any failing HRESULT throws.
    /// </summary>
    public static void RespondToValidateCallback(
        CallbackData<ValidateDataCallbackParameters> callbackData, long offset, long length, bool valid
    )
    {
        CF_OPERATION_INFO operationInfo = new()
        {
            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DATA,
            ConnectionKey = new CF_CONNECTION_KEY(callbackData.ConnectionKey),
            TransferKey = callbackData.TransferKey,
            RequestKey = callbackData.RequestKey,
            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>()
        };

        // Validity maps to status 0 or a single fixed failure code, with no exception mapping
        // involved.
        NTSTATUS status = valid ? new NTSTATUS(0) : new NTSTATUS(unchecked((int)0xC000CF0E));

        CF_OPERATION_PARAMETERS operationParams = new()
        {
            Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
            {
                AckData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckData_e__Struct
                {
                    Flags = CF_OPERATION_ACK_DATA_FLAGS.CF_OPERATION_ACK_DATA_FLAG_NONE,
                    CompletionStatus = status,
                    Offset = offset,
                    Length = length
                }
            }
        };

        operationParams.ParamSize = (uint)Marshal.SizeOf(operationParams);

        HRESULT result = PInvoke.CfExecute(operationInfo, ref operationParams);
        result.ThrowOnFailure();
    }

    /// <summary>
    ///     Retrieves data for a preemptive hydration callback.
    /// </summary>
    /// <param name="connectionKey">Connection key obtained from cloud file information.</param>
    /// <param name="transferKey">Transfer key obtained from cloud file information.</param>
    /// <param name="buffer">The buffer to be filled with the requested data.</param>
    /// <param name="offset">The requested starting offset of the data to copy from.</param>
    /// <param name="length">The requested length of the data to copy from the offset.</param>
    /// <returns>The amount of retrieved bytes.</returns>
    public static unsafe int PreemptiveRetrieveData(long connectionKey, long transferKey, byte* buffer, long offset, int length) =>
        RetrieveData(connectionKey, transferKey, 0, buffer, offset, length);

    /// <summary>
    ///     Acknowledges the data range of a preemptive hydration as valid or invalid.
    /// </summary>
    /// <param name="connectionKey">Connection key obtained from cloud file information.</param>
    /// <param name="transferKey">Transfer key obtained from cloud file information.</param>
    /// <param name="offset">Starting offset of the acknowledged data.</param>
    /// <param name="length">Length of the requested data in bytes.</param>
    /// <param name="valid">Whether the data is valid.</param>
    public static void PreemptiveAckData(long connectionKey, long transferKey, long offset, long length, bool valid)
    {

        // Built like RespondToValidateCallback but from raw keys, leaving the request key at 0
        // because a preemptive operation has no request.
        CF_OPERATION_INFO operationInfo = new()
        {
            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DATA,
            ConnectionKey = new CF_CONNECTION_KEY(connectionKey),
            TransferKey = transferKey,
            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>()
        };

        NTSTATUS status = valid ? new NTSTATUS(0) : new NTSTATUS(unchecked((int)0xC000CF0E));

        CF_OPERATION_PARAMETERS operationParams = new()
        {
            Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
            {
                AckData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckData_e__Struct
                {
                    Flags = CF_OPERATION_ACK_DATA_FLAGS.CF_OPERATION_ACK_DATA_FLAG_NONE,
                    CompletionStatus = status,
                    Offset = offset,
                    Length = length
                }
            }
        };

        operationParams.ParamSize = (uint)Marshal.SizeOf(operationParams);

        HRESULT result = PInvoke.CfExecute(operationInfo, ref operationParams);
        result.ThrowOnFailure();
    }

    #endregion Validate

    /// <summary>
    /// Shared by both public RetrieveData overloads, which differ only in where the keys come from;
    /// PreemptiveRetrieveData passes request key 0. CfExecute fills buffer from offset for up to
    /// length bytes and writes the count to ReturnedLength through the ref parameter. That count is
    /// read only after ThrowOnFailure succeeds.
    /// </summary>
    private static unsafe int RetrieveData(
        long connectionKey, long transferKey, long requestKey, byte* buffer, long offset, int length
    )
    {
        CF_OPERATION_INFO operationInfo = new()
        {
            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_RETRIEVE_DATA,
            ConnectionKey = new CF_CONNECTION_KEY(connectionKey),
            TransferKey = transferKey,
            RequestKey = requestKey,
            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>()
        };

        CF_OPERATION_PARAMETERS operationParams = new()
        {
            Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
            {
                RetrieveData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._RetrieveData_e__Struct
                {
                    Flags = CF_OPERATION_RETRIEVE_DATA_FLAGS.CF_OPERATION_RETRIEVE_DATA_FLAG_NONE,
                    Buffer = buffer,
                    Offset = offset,
                    Length = length,
                    ReturnedLength = 0
                }
            }
        };

        operationParams.ParamSize = (uint)Marshal.SizeOf(operationParams);
        HRESULT result = PInvoke.CfExecute(operationInfo, ref operationParams);
        result.ThrowOnFailure();
        // Read from operationParams because CfExecute writes the count back through the ref, not
        // into the initializer's value of 0.
        return (int)operationParams.Anonymous.RetrieveData.ReturnedLength;
    }

    /// <summary>
    ///     Retrieves data for a normal callback.
    /// </summary>
    /// <param name="callbackData">Callback info provided by the system.</param>
    /// <param name="buffer">The buffer to be filled with the requested data.</param>
    /// <param name="offset">The requested starting offset of the data to copy.</param>
    /// <param name="length">
    ///     The requested length of the data to copy. If the requested range exceeds the amount of data
    ///     available, an <see cref="Win32Exception" /> exception will be thrown with a name `ERROR_END_OF_MEDIA`.
    /// </param>
    /// <returns>The amount of retrieved bytes.</returns>
    public static unsafe int RetrieveData(CallbackData callbackData, byte* buffer, long offset, int length) =>
        RetrieveData(callbackData.ConnectionKey, callbackData.TransferKey, callbackData.RequestKey, buffer, offset, length);

    /// <summary>
    /// Builds the parameters for a callback reply with only the flags and completion status filled
    /// in. ParamSize stays at 0 for the caller to set, and fetch callers add the buffer and range
    /// afterwards. Types other than these five throw ArgumentOutOfRangeException.
    /// </summary>
    private static CF_OPERATION_PARAMETERS GetParameters(CallbackType callbackType, NTSTATUS status)
    {
        return callbackType switch {
            CallbackType.ACKRENAME => new CF_OPERATION_PARAMETERS
            {
                ParamSize = 0,
                Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                {
                    AckRename = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckRename_e__Struct
                    {
                        Flags = CF_OPERATION_ACK_RENAME_FLAGS.CF_OPERATION_ACK_RENAME_FLAG_NONE,
                        CompletionStatus = status
                    }
                }
            },
            CallbackType.ACKDELETE =>
                new CF_OPERATION_PARAMETERS
                {
                    ParamSize = 0,
                    Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                    {
                        AckDelete = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckDelete_e__Struct
                        {
                            Flags = CF_OPERATION_ACK_DELETE_FLAGS.CF_OPERATION_ACK_DELETE_FLAG_NONE,
                            CompletionStatus = status
                        }
                    }
                },
            CallbackType.FETCHDATA => new CF_OPERATION_PARAMETERS
            {
                ParamSize = 0,
                Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                {
                    TransferData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._TransferData_e__Struct
                    {
                        Flags = CF_OPERATION_TRANSFER_DATA_FLAGS.CF_OPERATION_TRANSFER_DATA_FLAG_NONE,
                        CompletionStatus = status
                    }
                }
            },
            CallbackType.ACKDEHYDRATE =>
                new CF_OPERATION_PARAMETERS
                {
                    ParamSize = 0,
                    Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                    {
                        AckDehydrate = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckDehydrate_e__Struct
                        {
                            Flags = CF_OPERATION_ACK_DEHYDRATE_FLAGS.CF_OPERATION_ACK_DEHYDRATE_FLAG_NONE,
                            CompletionStatus = status
                        }
                    }
                },
            CallbackType.ACKDATA =>
                new CF_OPERATION_PARAMETERS
                {
                    ParamSize = 0,
                    Anonymous = new CF_OPERATION_PARAMETERS._Anonymous_e__Union
                    {
                        AckData = new CF_OPERATION_PARAMETERS._Anonymous_e__Union._AckData_e__Struct
                        {
                            Flags = CF_OPERATION_ACK_DATA_FLAGS.CF_OPERATION_ACK_DATA_FLAG_NONE,
                            CompletionStatus = status
                        }
                    }
                },
            _ => throw new ArgumentOutOfRangeException(nameof(callbackType))
        };
    }

    /// <summary>
    /// No exception gives status 0; otherwise CloudFilterHelper.StatusFrom chooses the code, cast
    /// to int for NTSTATUS.
    /// </summary>
    private static NTSTATUS GetStatus(Exception? exception) =>
        new(exception is null ? 0 : (int)CloudFilterHelper.StatusFrom(exception));

    /// <summary>
    /// Fills the operation info from the callback's keys, with SyncStatus null so callers can
    /// attach one. A correlation vector is built only when the callback carries one, and an empty
    /// one leaves the pointer null, which the callers' FreeHGlobal tolerates.
    /// </summary>
    private static unsafe CF_OPERATION_INFO GetOperationInfo<TCallback>(TCallback callbackData, Exception? exception)
        where TCallback : CallbackData
    {
        CF_OPERATION_TYPE type;
        CORRELATION_VECTOR* correlationVector;
        // Uses the same five types as GetParameters; the two switches must stay in step, or a type
        // will pass one and throw in the other.
        type = callbackData.CallbackType switch {
            CallbackType.ACKRENAME => CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_RENAME,
            CallbackType.ACKDELETE => CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DELETE,
            CallbackType.FETCHDATA => CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
            CallbackType.ACKDEHYDRATE => CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DEHYDRATE,
            CallbackType.ACKDATA => CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DATA,
            _ => throw new ArgumentOutOfRangeException(nameof(callbackData.CallbackType), callbackData.CallbackType,
                "Unexpected callback type")
        };

        correlationVector = null;
        if (callbackData.CorrelationVector.Length > 0)
        {
            // The struct is copied into unmanaged memory, which the caller frees after CfExecute
            // returns.
            CORRELATION_VECTOR correlationVectorStruct = new()
            {
                Version = new CHAR(callbackData.CorrelationVectorVersion),
                Vector = ToChar129(callbackData.CorrelationVector)
            };

            // sizeof gives the unmanaged size of the struct, which is what the block must hold
            // before the struct is copied in through the pointer.
            correlationVector = (CORRELATION_VECTOR*)Marshal.AllocHGlobal(sizeof(CORRELATION_VECTOR));
            *correlationVector = correlationVectorStruct;
        }

        return new CF_OPERATION_INFO
        {
            Type = type,
            ConnectionKey = new CF_CONNECTION_KEY(callbackData.ConnectionKey),
            TransferKey = callbackData.TransferKey,
            CorrelationVector = correlationVector,
            RequestKey = callbackData.RequestKey,
            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
            SyncStatus = null
        };
    }

    /// <summary>
    /// Reinterprets exactly 129 bytes as CHAR values and converts them to the fixed 129-element
    /// buffer. Any other length throws ArgumentException, so a 128-byte vector fails the whole
    /// response. Empty vectors never reach here because the caller checks the length first.
    /// </summary>
    private static __CHAR_129 ToChar129(byte[] byteArray)
    {
        if (byteArray.Length != 129)
        {
            throw new ArgumentException("Byte array must be exactly 129 bytes long.");
        }

        return (__CHAR_129)MemoryMarshal.Cast<byte, CHAR>(new ReadOnlySpan<byte>(byteArray));
    }
}
