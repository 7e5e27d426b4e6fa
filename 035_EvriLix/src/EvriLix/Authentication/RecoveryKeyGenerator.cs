/*
 * Builds a 25-character recovery key by mapping cryptographically random bytes onto a 32-symbol
 * alphabet, and returns it wrapped as a SecureValue under CurrentUser scope.
 */
using System.Security.Cryptography;
using EvriLix.Shared.Contracts;
using Melranex.SecureData;

namespace EvriLix.Authentication;

internal class RecoveryKeyGenerator : IRecoveryKeyGenerator
{
    private const int RECOVERY_KEY_LENGTH = 25;

    public SecureValue Generate()
    {
        const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"; // 32 chars
        // Rejection threshold: 255 - (256 % 32) = 255, so with 32 symbols every byte is accepted.
        // The redraw loop only matters if the alphabet length stops dividing 256.
        int maxCharVal = byte.MaxValue - ((byte.MaxValue + 1) % chars.Length);

        using var buffer = new SecureByteArray(RECOVERY_KEY_LENGTH);
        RandomNumberGenerator.Fill(buffer.Buffer);

        byte[] result = new byte[RECOVERY_KEY_LENGTH];
        for (int i = 0; i < RECOVERY_KEY_LENGTH; i++)
        {
            // Taken by ref so that a redraw overwrites the byte in the secure buffer itself.
            ref byte randomByte = ref buffer.Buffer[i];
            while (randomByte > maxCharVal)
            {
                randomByte = RandomNumberGenerator.GetBytes(1)[0];
            }

            result[i] = (byte)chars[randomByte % chars.Length];
        }
        return SecureValue.CreateAndDisposeSource(result, DataProtectionScope.CurrentUser);
    }
}
