/*
 * Checks a master password by hashing it with the user's salt through MySodium and using that
 * derived value as the key to decrypt the keychain's encrypted private key. A non-empty decrypted
 * result counts as success, so ExtendPassword must stay the same derivation that produced the
 * stored ciphertext.
 */
using System;
using Melranex.Authentication.Interfaces;
using Melranex.SecureData;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.Data.Tray.Models;

namespace Melranex.Authentication.Services
{
    public class KeychainService : IKeychainService
    {
        public SecureValue ExtendPassword(SecureValue password, IUser user)
        {
            return MySodium.ArgonHashToSecureValue(password, user.Salt);
        }

        public Result ValidateMasterPassword(SecureValue password, IUser user, UserKeyChain keychain)
        {
            try
            {
                var extendedPassword = ExtendPassword(password, user);

                var decryptedSecret = MySodium.SecretDecrypt(keychain.EncryptedPrivateKey, extendedPassword);

                // A null or empty decrypted value fails with an empty message.
                return decryptedSecret != null && decryptedSecret.Length > 0
                    ? Result.Ok()
                    : Result.Fail("");
            }
            catch (Exception)
            {
                // Any exception during hashing or decryption becomes a failure result instead of
                // propagating to the caller.
                return Result.Fail("Failed to decrypt secret.");
            }
        }
    }
}
