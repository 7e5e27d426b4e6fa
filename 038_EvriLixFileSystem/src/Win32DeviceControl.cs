/*
 * Thin wrappers over DeviceIoControl for a drive handle. ControlWithInput sends an unmanaged
 * structure and returns the output bytes, growing its buffer on ERROR_MORE_DATA. ControlWithOutput
 * sends no input and fills the given structure in place. Both pin their arguments with fixed for
 * the duration of the native call and turn failures into Win32Exception.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using EvriLix.Shared;
using EvriLix.Shared.Data;
namespace EvriLix.FileSystem;
internal static class Win32DeviceControl
{
    /// <summary>
    /// Sends `structure` as input and returns the output bytes. If the call fails with
    /// ERROR_MORE_DATA it retries with a larger buffer, doubling its size until the call succeeds. Any other
    /// failure throws Win32Exception. With an initial length of 0 the first call gets an empty
    /// buffer, and `fixed` gives a null pointer for it.
    /// </summary>
    internal static unsafe Span<byte> ControlWithInput<TStructure>(SafeHandleReference driveHandleReference, Win32ControlCode code, ref TStructure structure, int initialBufferLength)
        where TStructure : unmanaged
    {
        uint bytesReturned;
        // A zero length allocates nothing; the retry loop below replaces the empty array with one
        // at least a page long.
        byte[] outputBuffer = initialBufferLength == 0 ? Array.Empty<byte>() : new byte[initialBufferLength];
        // The explicit conversion to nint yields the raw handle value that DeviceIoControl takes.
        HANDLE handle = (HANDLE)(nint)driveHandleReference;
        fixed (void* pStructure = &structure)
        fixed (void* pOutputBuffer = outputBuffer)
        {
            bool success = PInvoke.DeviceIoControl(handle,
                                                   (uint)code,
                                                   pStructure,
                                                   (uint)Marshal.SizeOf(structure),
                                                   pOutputBuffer,
                                                   (uint)outputBuffer.Length,
                                                   &bytesReturned,
                                                   null);
            if (!success)
            {
                int lastError = Marshal.GetLastWin32Error();
                if (NativeExceptions.IsWin32Error(lastError, WIN32_ERROR.ERROR_MORE_DATA))
                {
                    // `bytesReturned` of the failed call does not give the needed size, so the
                    // buffer doubles until the call succeeds; any other failure throws.
                    while (!success)
                    {
                        // Example with a 4096-byte page: an initial length of 0 becomes 4096, then
                        // 8192, then 16384. checked turns a doubling past int.MaxValue into
                        // OverflowException instead of a negative size.
                        outputBuffer = new byte[Math.Max(checked(outputBuffer.Length * 2), Environment.SystemPageSize)];
                        // The new array is a different object, so it is pinned again here; the
                        // outer fixed still covers only the first buffer.
                        fixed (void* pOutputBufferRetried = outputBuffer)
                        {
                            success = PInvoke.DeviceIoControl(handle,
                                                              (uint)code,
                                                              pStructure,
                                                              (uint)Marshal.SizeOf(structure),
                                                              pOutputBufferRetried,
                                                              (uint)outputBuffer.Length,
                                                              &bytesReturned,
                                                              null);
                            if (!success)
                            {
                                int retryError = Marshal.GetLastWin32Error();
                                if (!NativeExceptions.IsWin32Error(retryError, WIN32_ERROR.ERROR_MORE_DATA))
                                {
                                    throw new Win32Exception(retryError);
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new Win32Exception(lastError);
                }
            }
        }
        // bytesReturned comes from the last successful call, so the span covers only the bytes
        // written into the final buffer.
        return outputBuffer.AsSpan(0, (int)bytesReturned);
    }
    /// <summary>
    /// Sends no input buffer and lets the call write up to the size of TStructure into structure.
    /// The returned byte count is not checked, so a short write leaves the rest of structure as the
    /// caller set it.
    /// </summary>
    internal static unsafe void ControlWithOutput<TStructure>(SafeHandleReference driveHandleReference, Win32ControlCode code, ref TStructure structure)
        where TStructure : unmanaged
    {
        HANDLE handle = (HANDLE)(nint)driveHandleReference;
        fixed (void* pStructure = &structure)
        {
            uint bytesReturned = 0;
            bool success = PInvoke.DeviceIoControl(handle,
                                                   (uint)code,
                                                   null,
                                                   0,
                                                   pStructure,
                                                   (uint)Marshal.SizeOf<TStructure>(),
                                                   &bytesReturned,
                                                   null);
            if (!success)
            {
                // Any failure throws; unlike ControlWithInput, there is no retry on
                // ERROR_MORE_DATA.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
