/*
 * Inspects a reparse point through an open file handle. Both methods return false without any
 * device call when the attributes lack ReparsePoint. Otherwise they read the reparse data into a
 * 1024-byte buffer with FSCTL_GET_REPARSE_POINT and compare its tag. A failed call throws
 * InvalidOperationException with the last platform error message.
 */
using System.Runtime.InteropServices;
using Windows.Wdk.Storage.FileSystem;
using Windows.Win32;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.System.Ioctl;
using Microsoft.Win32.SafeHandles;

namespace EvriLix.Shared.Services.Wrappers.IO;

public static class FileAttributeHelpers
{
    public static unsafe bool HasCloudTag(SafeFileHandle handle)
    {
        var attributes = File.GetAttributes(handle);

        if (!attributes.HasFlag(FileAttributes.ReparsePoint))
        {
            return false;
        }

        byte[] buffer = new byte[1024];
        // The buffer is pinned so its address can be read as a REPARSE_DATA_BUFFER to get the tag.
        fixed (byte* p = buffer)
        {
            var success = PInvoke.DeviceIoControl(
                handle,
                PInvoke.FSCTL_GET_REPARSE_POINT,
                (byte[]?)null,
                buffer,
                null);

            if (!success)
            {
                throw new InvalidOperationException(Marshal.GetLastPInvokeErrorMessage());
            }

            REPARSE_DATA_BUFFER* dataBuffer = (REPARSE_DATA_BUFFER*)p;
            var parseTag = dataBuffer->ReparseTag;

            // The mask clears bits 12–15 before comparing, so tags that differ only in that nibble
            // match too. For example, 0x9000F01A & 0xFFFF0FFF gives 0x9000001A and returns true.
            return (parseTag & 0xFFFF0FFF) == 0x9000001A;
        }
    }

    public static unsafe bool HasLinkTarget(SafeFileHandle handle)
    {
        var attributes = File.GetAttributes(handle);

        if (!attributes.HasFlag(FileAttributes.ReparsePoint))
        {
            return false;
        }

        byte[] buffer = new byte[1024];
        fixed (byte* p = buffer)
        {
            var success = PInvoke.DeviceIoControl(
                handle,
                PInvoke.FSCTL_GET_REPARSE_POINT,
                (byte[]?)null,
                buffer,
                null);

            if (!success)
            {
                throw new InvalidOperationException(Marshal.GetLastPInvokeErrorMessage());
            }

            REPARSE_DATA_BUFFER* dataBuffer = (REPARSE_DATA_BUFFER*)p;
            var tag = dataBuffer->ReparseTag;

            // Unlike HasCloudTag, no mask is applied; only these two exact tag values return true.
            return tag == 0xA000_0003 || tag == 0xA000_000C;
        }
    }
}
