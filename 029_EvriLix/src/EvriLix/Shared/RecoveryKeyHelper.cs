/*
 * Converts a recovery key between its stored 25-byte ASCII form and a display form split into
 * five-character groups by spaces, and back.
 */
using Melranex.SecureData;
using System.Runtime.InteropServices;
using System.Text;

namespace EvriLix.Shared;

public static class RecoveryKeyHelper
{
    /// <summary>
    /// Returns the GCHandle of the created string object. Must be freed manually.
    /// Necessary for security under Windows because .NET string is immutable.
    /// </summary>
    public static (string recoveryKeySecureString, GCHandle recoveryKeyHandle) GetRecoveryKeyInFriendlyFormat(SecureValue recoveryKey)
    {
        char[] recoveryKeyCharArray = [];
        try
        {
            using var recoveryKeyBytes = recoveryKey.GetSecureByteArray(true);

            // Pinned so the runtime cannot move the plaintext before the finally block clears it;
            // the ASCII bytes must fit in these 25 characters or GetChars throws.
            recoveryKeyCharArray = GC.AllocateUninitializedArray<char>(25, pinned: true);

            Encoding.ASCII.GetChars(recoveryKeyBytes.Buffer.AsSpan(), recoveryKeyCharArray);

            // Room for 25 characters plus 4 separators; the string is filled in place through its
            // pinned handle instead of being built from plaintext.
            var recoveryKeyPlaceholder = new string(new char[recoveryKeyCharArray.Length + 4]);
            var gcHandle = GCHandle.Alloc(recoveryKeyPlaceholder, GCHandleType.Pinned);

            var iAscii = 0;
            var iDash = 0;
            while (iAscii < recoveryKeyCharArray.Length)
            {
                Marshal.WriteInt16(gcHandle.AddrOfPinnedObject(), iDash * 2, recoveryKeyCharArray[iAscii]);
                // After every fifth character except the last, a space is written, giving "ABCDE
                // ABCDE ABCDE ABCDE ABCDE".
                if ((iAscii + 1) % 5 == 0 && iAscii + 1 < recoveryKeyCharArray.Length)
                {
                    Marshal.WriteInt16(gcHandle.AddrOfPinnedObject(), ++iDash * 2, ' ');
                }

                iAscii++;
                iDash++;
            }

            return (recoveryKeyPlaceholder, gcHandle);
        }
        finally
        {
            recoveryKeyCharArray.AsSpan().Clear();
        }
    }

    public static byte[] GetRecoveryKeyInUnfriendlyFormat(System.Security.SecureString recoveryKey)
    {
        var ptr = Marshal.SecureStringToGlobalAllocUnicode(recoveryKey);

        var stringBuilder = new StringBuilder();
        for (var i = 0; i < recoveryKey.Length; i++)
        {
            // Each UTF-16 unit is read from the unmanaged copy and spaces are dropped, so the
            // 29-character display form yields 25 bytes.
            var ch = (char)Marshal.ReadInt16(ptr, i * 2);
            if (ch != ' ')
            {
                stringBuilder.Append(ch);
            }
        }

        Marshal.ZeroFreeGlobalAllocUnicode(ptr);
        return Encoding.ASCII.GetBytes(stringBuilder.ToString());
    }
}
