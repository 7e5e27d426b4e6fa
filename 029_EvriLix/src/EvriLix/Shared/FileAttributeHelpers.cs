/*
 * Classifies a Windows file handle by its reparse tag. Both public checks go through
 * ReadReparseTag, which asks GetFileInformationByHandleEx for the attribute-and-tag record of the
 * open handle. It returns a tag only when the item carries the reparse-point attribute, and in
 * every other case both checks answer false.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Windows.Win32;
using Windows.Win32.Storage.FileSystem;

namespace EvriLix.Shared;

public static class FileAttributeHelpers
{
    public static bool HasCloudTag(SafeFileHandle handle)
    {
        if (ReadReparseTag(handle) is { } tag)
        {
            // Bits 12 to 15 are cleared before comparing, so tags that differ only in those bits
            // all match: 0x9000F01A masked gives 0x9000001A and returns true.
            return (tag & ~0x0000F000u) == 0x9000001Au;
        }

        return false;
    }

    public static bool HasLinkTarget(SafeFileHandle handle)
    {
        if (ReadReparseTag(handle) is { } tag)
        {
            // An exact match against two tags with no masking, unlike HasCloudTag.
            return tag is 0xA0000003u or 0xA000000Cu;
        }

        return false;
    }

    private static uint? ReadReparseTag(SafeFileHandle handle)
    {
        // The stack buffer is exactly the size of the struct, so MemoryMarshal.Read below fills
        // the whole record from it.
        Span<byte> buffer = stackalloc byte[Unsafe.SizeOf<FILE_ATTRIBUTE_TAG_INFO>()];
        if (!PInvoke.GetFileInformationByHandleEx(handle, FILE_INFO_BY_HANDLE_CLASS.FileAttributeTagInfo, buffer))
        {
            // A failed query throws rather than returning null, so callers get an exception
            // instead of false; in debug builds Debug.Fail stops first.
            Debug.Fail($"{nameof(PInvoke.GetFileInformationByHandleEx)} failed to retrieve file attribute info with error: {Marshal.GetLastPInvokeError()}");
            throw new Win32Exception(Marshal.GetLastPInvokeError());
        }

        var attributeTag = MemoryMarshal.Read<FILE_ATTRIBUTE_TAG_INFO>(buffer);

        // Without the reparse-point attribute the tag field is ignored, and null makes both
        // callers return false.
        if (!((FileAttributes)(int)attributeTag.FileAttributes).HasFlag(FileAttributes.ReparsePoint))
        {
            return null;
        }

        return attributeTag.ReparseTag;
    }
}
