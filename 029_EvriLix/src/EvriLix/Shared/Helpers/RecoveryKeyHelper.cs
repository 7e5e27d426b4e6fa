/*
 * Converts a recovery key between its stored bytes and a display form grouped in fives. The
 * display string is built in pinned memory and returned together with its GCHandle, so the caller
 * must free the handle. The reverse path reads a SecureString, drops spaces and returns ASCII
 * bytes.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;
using EvriLix.Resources;
using Melranex.SecureData;

namespace EvriLix.Shared.Helpers;

public static class RecoveryKeyHelper
{
    public static (string RecoveryKeyFriendlyFormat, GCHandle RecoveryKeyPin) GetRecoveryKeyInFriendlyFormat(
        SecureValue recoveryKey)
    {
        char[] encodedKey = [];
        try
        {
            using var keyBytes = recoveryKey.GetSecureByteArray(true);

            encodedKey = GC.AllocateUninitializedArray<char>(25, true);
            _ = Encoding.ASCII.GetChars(keyBytes.Buffer, encodedKey);

            // Makes room for 25 key characters plus 4 separators, then writes the characters into
            // the pinned string through its address.
            string recoveryKeyFriendlyFormat = new string(new char[encodedKey.Length + 4]);
            var secure = GCHandle.Alloc(recoveryKeyFriendlyFormat, GCHandleType.Pinned);
            for (int i = 0, j = 0; i < encodedKey.Length; i++)
            {
                Marshal.WriteInt16(secure.AddrOfPinnedObject(), j * 2, encodedKey[i]);
                // Adds a space after characters 5, 10, 15 and 20 but not after the last one, so
                // the result is five groups of five filling all 29 slots.
                if ((i + 1) % 5 == 0 && i + 1 < encodedKey.Length)
                {
                    Marshal.WriteInt16(secure.AddrOfPinnedObject(), ++j * 2, ' ');
                }

                j++;
            }

            return (recoveryKeyFriendlyFormat, secure);
        }
        finally
        {
            // Clears the temporary characters even when decoding or pinning throws.
            encodedKey.AsSpan().Clear();
        }
    }

    public static byte[] GetRecoveryKeyInUnfriendlyFormat(SecureString recoveryKey)
    {
        // Reads the unmanaged copy as UTF-16 code units of two bytes each. Any non-ASCII character
        // becomes '?' in the returned bytes.
        IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(recoveryKey);
        var builder = new StringBuilder();
        for (int i = 0; i < recoveryKey.Length; i++)
        {
            char next = (char)Marshal.ReadInt16(pointer, i * 2);
            if (next != ' ')
            {
                builder.Append(next);
            }
        }

        Marshal.ZeroFreeGlobalAllocUnicode(pointer);
        return Encoding.ASCII.GetBytes(builder.ToString());
    }
}
