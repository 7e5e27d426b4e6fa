/*
 * Converts between the shared EvriLix data types and the native Cloud Filter types generated for
 * Windows interop. Pin states and in-sync states are mapped value by value with switch
 * expressions, and a value without a case throws ArgumentOutOfRangeException. The two flag
 * conversions are plain casts, so each pair of enums must keep matching numeric values. The
 * 129-element CHAR buffer is converted to a byte array and back, with the array length fixed at
 * 129.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

internal static class Mapper
{
    /// <summary>
    /// Element count of __CHAR_129. ToChar129 rejects any other length; for example, a 128-byte
    /// array throws ArgumentException.
    /// </summary>
    private const int CHAR_129_LENGTH = 129;

    /// <summary>
    /// A null input passes through as null. Otherwise the file size and the five basic-info fields
    /// are copied into the native struct.
    /// </summary>
    public static CF_FS_METADATA? ToCfFsMetadata(this CfFsMetadata? fileMetadata)
    {
        if (fileMetadata is null)
        {
            return null;
        }

        return new CF_FS_METADATA()
        {
            FileSize = fileMetadata.FileSize,
            BasicInfo = new Windows.Win32.Storage.FileSystem.FILE_BASIC_INFO()
            {
                FileAttributes = fileMetadata.FileInfo.FileAttributes,
                LastAccessTime = fileMetadata.FileInfo.LastAccessTime,
                LastWriteTime = fileMetadata.FileInfo.LastWriteTime,
                ChangeTime = fileMetadata.FileInfo.ChangeTime,
                CreationTime = fileMetadata.FileInfo.CreationTime
            }
        };
    }

    /// <summary>
    /// Returns the value unchanged: CfUpdateFlags keeps the native flag values.
    /// </summary>
    public static CF_UPDATE_FLAGS ToCfUpdateFlags(this CfUpdateFlags updateFlags)
    {
        return (CF_UPDATE_FLAGS)updateFlags;
    }

    /// <summary>
    /// Each of the five native pin states has a case. Any other numeric value cast to CF_PIN_STATE
    /// throws.
    /// </summary>
    public static FilePinState ToFilePinState(CF_PIN_STATE pinState)
    {
        return pinState switch
        {
            CF_PIN_STATE.CF_PIN_STATE_UNSPECIFIED => FilePinState.Unspecified,
            CF_PIN_STATE.CF_PIN_STATE_PINNED => FilePinState.Pinned,
            CF_PIN_STATE.CF_PIN_STATE_UNPINNED => FilePinState.Unpinned,
            CF_PIN_STATE.CF_PIN_STATE_INHERIT => FilePinState.Inherit,
            CF_PIN_STATE.CF_PIN_STATE_EXCLUDED => FilePinState.Excluded,
            _ => throw new ArgumentOutOfRangeException(nameof(pinState), "There's no available mapping to the pin state"),
        };
    }

    /// <summary>
    /// Inverse of ToFilePinState, so a pin state mapped there and back returns the same value.
    /// </summary>
    public static CF_PIN_STATE ToCfFilePinState(FilePinState pinState)
    {
        return pinState switch
        {
            FilePinState.Unspecified => CF_PIN_STATE.CF_PIN_STATE_UNSPECIFIED,
            FilePinState.Pinned => CF_PIN_STATE.CF_PIN_STATE_PINNED,
            FilePinState.Unpinned => CF_PIN_STATE.CF_PIN_STATE_UNPINNED,
            FilePinState.Inherit => CF_PIN_STATE.CF_PIN_STATE_INHERIT,
            FilePinState.Excluded => CF_PIN_STATE.CF_PIN_STATE_EXCLUDED,
            _ => throw new ArgumentOutOfRangeException(nameof(pinState), "There's no available mapping to the cf pin state"),
        };
    }

    /// <summary>
    /// Only the not-in-sync and in-sync states are mapped; any other value throws.
    /// </summary>
    public static FileInSyncState ToFileInSyncState(CF_IN_SYNC_STATE inSyncState)
    {
        return inSyncState switch
        {
            CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_NOT_IN_SYNC => FileInSyncState.NotInSync,
            CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC => FileInSyncState.InSync,
            _ => throw new ArgumentOutOfRangeException(nameof(inSyncState), "There's no available mapping to the in-sync state"),
        };
    }

    /// <summary>
    /// Like ToCfUpdateFlags, this keeps the value: FilePinFlags holds the CF_SET_PIN_FLAGS values.
    /// </summary>
    public static CF_SET_PIN_FLAGS ToCfSetPinFlags(FilePinFlags pinFlags)
    {
        return (CF_SET_PIN_FLAGS)pinFlags;
    }

    /// <summary>
    /// Casts the unsafe 129 chars array into a safe 129 bytes byte array.
    /// </summary>
    /// <returns> The buffer of 129 bytes.</returns>
    public static byte[] ToByteArray(this __CHAR_129 char129)
    {
        // CHAR is one byte wide, so the 129 chars reinterpret as 129 bytes. Copying them into a
        // new array gives a result independent of the struct.
        ReadOnlySpan<byte> span = MemoryMarshal.AsBytes<CHAR>(char129.AsReadOnlySpan());

        var bytes = new byte[span.Length];

        span.CopyTo(bytes);

        return bytes;
    }

    /// <summary>
    /// Casts the safe 129 chars bytes array into a unsafe 129 chars buffer.
    /// </summary>
    /// <returns> The buffer of 129 chars.</returns>
    internal static __CHAR_129 ToChar129(this byte[] byteArray)
    {
        if (byteArray.Length != CHAR_129_LENGTH)
        {
            throw new ArgumentException($"Byte array must be exactly {CHAR_129_LENGTH} bytes long.");
        }

        // Reinterprets the 129 bytes as 129 CHAR values, then converts that span to the fixed-size
        // buffer.
        return (__CHAR_129)MemoryMarshal.Cast<byte, CHAR>(new ReadOnlySpan<byte>(byteArray));
    }
}
