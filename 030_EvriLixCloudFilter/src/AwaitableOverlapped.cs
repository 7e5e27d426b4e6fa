/*
 * Wraps one Win32 overlapped I/O call so it can be awaited. The constructor checks that the handle
 * is valid and opened for asynchronous I/O. It then packs a NativeOverlapped whose completion runs
 * OverlappedOperationCompletedCallback. RunAsync passes that pointer to the supplied function and
 * returns the task owned by _tcs, which the callback settles. If the token is cancelled while the
 * call is in progress, OnCancel calls CancelIoEx. Dispose unpacks and frees the NativeOverlapped.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Windows.Win32;
using Windows.Win32.Foundation;
using EvriLix.Shared;
using EvriLix.Shared.Utility.Handles;

namespace EvriLix.CloudFilter;

internal class AwaitableOverlapped : IDisposable
{
    // Error codes from https://learn.microsoft.com/en-us/windows/win32/debug/system-error-codes
    private const int CODE_OVERLAPPED_IN_PROGRESS = unchecked((int)0x800703E5);
    private const int CODE_OPERATION_ABORTED = 995;
    private const int CODE_NOT_FOUND = 1168;

    /// <summary>
    /// Settled by the completion callback, or faulted by OnCancel. RunAsync hands out its task on
    /// both the success path and the in-progress path.
    /// </summary>
    private readonly TaskCompletionSource _tcs = new TaskCompletionSource();
    private readonly unsafe NativeOverlapped* _overlappedPtr;
    private readonly SafeWin32FileHandle _safeWin32FileHandle;
    private readonly CancellationToken _cancellationToken;
    private readonly Func<IntPtr, HRESULT> _funcToExecute;
    private bool _disposedValue;

    public unsafe AwaitableOverlapped(SafeWin32FileHandle safeWin32FileHandle, Func<IntPtr, HRESULT> funcToExecute, CancellationToken cancellationToken = default)
    {
        if (safeWin32FileHandle.IsInvalid)
        {
            throw new InvalidOperationException("The file handle is invalid");
        }

        if (!safeWin32FileHandle.IsAsync)
        {
            throw new InvalidOperationException("The file handle does not support overlapped operations.");
        }
        _safeWin32FileHandle = safeWin32FileHandle;
        _cancellationToken = cancellationToken;
        _funcToExecute = funcToExecute;

        var overlapped = new Overlapped();
        _overlappedPtr = overlapped.Pack(OverlappedOperationCompletedCallback, null);
    }

    public unsafe Task RunAsync()
    {
        if (_cancellationToken.IsCancellationRequested)
        {
            return Task.FromCanceled(_cancellationToken);
        }

        // The function receives the packed NativeOverlapped as an IntPtr and must start the I/O
        // with it. Its HRESULT decides which of the three return paths is taken.
        var hr = _funcToExecute((IntPtr)_overlappedPtr);
        // Zero means the call started. The returned task still waits for the completion callback
        // rather than being completed here.
        if ((int)hr == 0)
        {
            return _tcs.Task;
        }

        if ((int)hr == CODE_OVERLAPPED_IN_PROGRESS)
        {
            // Cancellation is hooked only once the operation is known to be pending. If the token
            // is cancelled after this, OnCancel runs.
            _cancellationToken.Register(OnCancel);
            return _tcs.Task;
        }

        return Task.FromException(GetException((int)hr));
    }

    private unsafe void OnCancel()
    {
        // Skips if the callback has already settled the task, or if Dispose has already freed the
        // NativeOverlapped that CancelIoEx would be given.
        if (_tcs.Task.IsCompleted || _disposedValue)
        {
            return;
        }

        if (!PInvoke.CancelIoEx((SafeFileHandle)_safeWin32FileHandle, _overlappedPtr))
        {
            int errorCode = Marshal.GetLastPInvokeError();
            // CODE_NOT_FOUND means no matching I/O remained, so the operation already finished and
            // the callback settles the task.
            if (errorCode == CODE_NOT_FOUND)
            {
                return;
            }

            _tcs.SetException(GetException(errorCode));
        }
    }

    private unsafe void OverlappedOperationCompletedCallback(uint errorCode, uint numBytes, NativeOverlapped* nativeOverlapped)
    {
        // An abort counts as cancellation only when the token requested it. An abort without a
        // cancellation request falls through to the exception branch.
        if (errorCode == CODE_OPERATION_ABORTED && _cancellationToken.IsCancellationRequested)
        {
            _tcs.TrySetCanceled();
        }
        else if (errorCode == 0)
        {
            _tcs.TrySetResult();
        }
        else
        {
            // The Try variants are used because OnCancel may already have faulted the task.
            _tcs.TrySetException(GetException((int)errorCode));
        }
    }

    private static Exception GetException(int errorCode)
    {
        // GetExceptionForHR returns null for values that are not failure HRESULTs. For example,
        // the plain Win32 code 995 gets no exception there and becomes a Win32Exception(995)
        // below.
        Exception? ex = Marshal.GetExceptionForHR(errorCode);
        if (ex is not null)
        {
            return ex;
        }

        return new Win32Exception(errorCode);
    }

    #region IDisposable Support

    /// <param name="disposing">True if called from disposal, false if from finalizer.</param>
    protected virtual unsafe void Dispose(bool disposing)
    {
        // The guard keeps a second Dispose from unpacking and freeing the same NativeOverlapped
        // twice.
        if (!_disposedValue)
        {
            Overlapped.Unpack(_overlappedPtr);
            Overlapped.Free(_overlappedPtr);

            _disposedValue = true;
        }
    }

    ~AwaitableOverlapped()
    {
        // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
        Dispose(false);
    }

    /// <summary>
    /// Disposes of the managed and unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
