/*
 * Produces a 25-character recovery key with each character drawn uniformly from a 32-symbol
 * alphabet using cryptographic random bytes. The key is returned as a protected value scoped to
 * the current user.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using EvriLix.Shared.Contracts.Authentication;
using Melranex.SecureData;

namespace EvriLix.Authentication.Services.KeyPair;

internal class RecoveryKeyGenerator : IRecoveryKeyGenerator
{
    private const int RECOVERY_KEY_LENGTH = 25;
    private const string ALLOWED_RECOVERY_SEED_CHARACTERS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public SecureValue Generate()
    {
        int allowedSymbolsCount = ALLOWED_RECOVERY_SEED_CHARACTERS.Length;
        int randomInt;
        // This is the rejection threshold: bytes above it are redrawn so that every symbol stays
        // equally likely. With 32 symbols, 256 % 32 = 0, so the threshold is 255 and every byte is
        // accepted. With 30 symbols it would be 239, keeping 240 = 8 × 30 values.
        int mustBeRemovedFromBytes = 255 - (256 % allowedSymbolsCount); //This calculation removes any unnecessary bytes
        using SecureByteArray secureRandomBytes = new(RECOVERY_KEY_LENGTH, true);
        RandomNumberGenerator.Fill(secureRandomBytes.Buffer);
        byte[] resultBytes = new byte[RECOVERY_KEY_LENGTH];
        for (int i = 0; i < RECOVERY_KEY_LENGTH; i++)
        {
            ref byte randomByte = ref secureRandomBytes.Buffer[i];
            while (randomByte > mustBeRemovedFromBytes)
            {
                randomByte = RandomNumberGenerator.GetBytes(1)[0];
            }

            randomInt = randomByte % allowedSymbolsCount;
            // A byte of 200, for example, gives 200 % 32 = 8, which selects 'J'. Each character is
            // stored as its single-byte code.
            resultBytes[i] = Convert.ToByte(ALLOWED_RECOVERY_SEED_CHARACTERS[randomInt]);
        }

        return SecureValue.CreateAndDisposeSource(resultBytes, DataProtectionScope.CurrentUser);
    }
}
