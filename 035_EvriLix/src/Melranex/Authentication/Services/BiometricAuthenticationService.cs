/*
 * Keeps a user secret behind Windows Hello. SetUp asks the Windows Hello service for a new key and
 * a challenge, encrypts the secret with that key using XChaCha20-Poly1305, and saves the challenge
 * and the ciphertext as one credential named after the user. AuthenticateUser reads that
 * credential back, splits it, asks Windows Hello to recreate the key from the stored challenge,
 * and decrypts the secret into a SecureValue. Windows Hello counts as enabled for a user only when
 * the platform supports it, the feature toggle is on and the credential exists. Disable deletes
 * the credential, and AuthenticateUser can only succeed after a SetUp for the same user.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Melranex.Authentication.Interfaces;
using Melranex.Authentication.WindowsHello;
using Melranex.Communication.Ipc.Core.Utils;
using Melranex.SecureData;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;
using EvriLix.SystemBase.Utils;
using Sodium;

namespace Melranex.Authentication.Services
{
    [AppScope(Scope.SingleInstance, true, AppUsing.Tray)]
    public class BiometricAuthenticationService : IBiometricAuthenticationService
    {
        /// <summary>
        /// Joins the two base64url parts of the stored token. The base64url alphabet has no ':', so
        /// a well-formed token splits into exactly two parts.
        /// </summary>
        private const Char TOKEN_SEPARATOR = ':';
        private const Int32 NUMBER_OF_TOKEN_PARTS = 2;
        /// <summary>
        /// Per-user credential target in which {0} is replaced by the user id, so each user id maps
        /// to one token slot.
        /// </summary>
        private const String WINDOWS_HELLO_TOKEN_IDENTIFIER = "EvriLix/WindowsHelloToken/{0}";

        private readonly IWindowsCredentialService _windowsCredentialService;
        private readonly IWindowsHelloService _windowsHelloService;
        private readonly IFeatureToggleService _featureToggleService;

        public BiometricAuthenticationService(
            IWindowsCredentialService windowsCredentialService,
            IWindowsHelloService windowsHelloService,
            IFeatureToggleService featureToggleService)
        {
            _windowsCredentialService = windowsCredentialService;
            _windowsHelloService = windowsHelloService;
            _featureToggleService = featureToggleService;
        }

        /// <summary>
        /// The feature toggle is only queried when the platform reports support, and both checks
        /// must pass.
        /// </summary>
        public async Task<Boolean> IsWindowsHelloSupported()
        {
            var isWindowsHelloSupported = await _windowsHelloService.IsSupported();

            if (isWindowsHelloSupported)
            {
                isWindowsHelloSupported = await _featureToggleService.IsWindowsHelloEnabled();
            }

            return isWindowsHelloSupported;
        }

        /// <summary>
        /// Only checks that a token credential exists for the user. Its content is not parsed here,
        /// so a malformed token still counts as enabled.
        /// </summary>
        public async Task<Boolean> IsWindowsHelloEnabled(String userId)
            => await IsWindowsHelloSupported() &&
               _windowsCredentialService.CredentialExists(GetWindowsHelloTokenIdentifier(userId));

        /// <summary>
        /// The key is created first because its challenge must be stored. AuthenticateUser needs
        /// that same challenge to get the same key back from Windows Hello.
        /// </summary>
        public async Task SetUp(String userId, SecureValue userSecret)
        {
            var key = await _windowsHelloService.CreateNewKey(userId);

            EncryptedData encryptedKey;

            // Both secure byte arrays are disposed as soon as encryption ends. The plaintext
            // secret and the key bytes exist only inside this block.
            using (var userSecretAsByteArray = userSecret.GetSecureByteArray())
            using (var keyAsByteArray = key.SecretKey.GetSecureByteArray())
            {
                encryptedKey = XChaCha20Poly1305Encrypt(userSecretAsByteArray.Buffer, keyAsByteArray.Buffer);
            }

            var encodedChallenge = Base64Url.Encode(key.Challenge);
            // GetBytes gives the single byte form that AuthenticateUser later passes back into the
            // EncryptedData constructor.
            var encodedEncryptedKey = Base64Url.Encode(encryptedKey.GetBytes());
            // The stored token has the form challenge:encryptedKey, for example "abc:xyz", which
            // TryParseWindowsHelloToken splits back into "abc" and "xyz".
            _windowsCredentialService.SaveCredential(GetWindowsHelloTokenIdentifier(userId), GetWindowsHelloToken(encodedChallenge, encodedEncryptedKey));
        }

        public async Task<Result<SecureValue>> AuthenticateUser(String userId)
        {
            // Try to get the Windows Hello token credential for the user.
            if (!_windowsCredentialService.TryGetCredential(GetWindowsHelloTokenIdentifier(userId), out var token) || !TryParseWindowsHelloToken(token, out var encodedChallenge, out var encodedEncryptedUserSecret))
            {
                // A missing credential and a token that does not split into two parts both give
                // the same failure with an empty message.
                return Result.Fail<SecureValue>(String.Empty);
            }

            // Convert elements of the token from base64url to byte arrays.
            var decodedChallenge = Base64Url.Decode(encodedChallenge);
            var decodedEncryptedUserSecret = Base64Url.Decode(encodedEncryptedUserSecret);

            // Initialize EncryptedData class to enable XChaCha20Poly1305Decryption.
            var encryptedKey = new EncryptedData(decodedEncryptedUserSecret);

            // Request the assertion using the same challenge that was used to create the credential.
            var key = await _windowsHelloService.CreateKey(userId, decodedChallenge);

            // These are declared outside the try so that finally can dispose and zero them even
            // when decryption throws. A throw happens when the recreated key does not authenticate
            // the ciphertext, and the exception then leaves AuthenticateUser instead of becoming a
            // failed Result.
            SecureByteArray? keyAsByteArray = null;
            Byte[]? decryptedKeyAsBytes = null;
            try
            {
                keyAsByteArray = key.SecretKey.GetSecureByteArray();
                decryptedKeyAsBytes = XChaCha20Poly1305Decrypt(encryptedKey, keyAsByteArray.Buffer);
                // The decrypted bytes are wrapped for the current user scope, and the finally
                // block zeroes this array after the value is created.
                return Result.Ok(SecureValue.Create(decryptedKeyAsBytes, DataProtectionScope.CurrentUser));
            }
            finally
            {
                keyAsByteArray?.Dispose();
                SecureByteArray.Zero(decryptedKeyAsBytes);
            }
        }

        /// <summary>
        /// Deletion goes through the credential service's retrying delete. Its Boolean result is
        /// not passed on to the caller.
        /// </summary>
        public async Task Disable(String userId) =>
            await _windowsCredentialService.DeleteCredentialWithRetry(GetWindowsHelloTokenIdentifier(userId));

        private static String GetWindowsHelloTokenIdentifier(String userId) =>
            String.Format(WINDOWS_HELLO_TOKEN_IDENTIFIER, userId);

        private static String GetWindowsHelloToken(String challenge, String encryptedKey) =>
            String.Format("{0}{1}{2}", challenge, TOKEN_SEPARATOR, encryptedKey);

        /// <summary>
        /// "a:b" gives two parts and succeeds, while "a" or "a:b:c" give one or three parts and
        /// fail. Empty parts are accepted, so ":b" succeeds with an empty challenge.
        /// </summary>
        private static Boolean TryParseWindowsHelloToken(String token, out String challenge, out String encryptedKey)
        {
            var tokenParts = token.Split(TOKEN_SEPARATOR);
            if (tokenParts.Length != NUMBER_OF_TOKEN_PARTS)
            {
                challenge = null;
                encryptedKey = null;
                return false;
            }

            challenge = tokenParts[0];
            encryptedKey = tokenParts[1];
            return true;
        }

        /// <summary>
        /// Each call generates a fresh random nonce and keeps it beside the ciphertext in
        /// EncryptedData, because decryption needs the same nonce.
        /// </summary>
        private EncryptedData XChaCha20Poly1305Encrypt(Byte[] data, Byte[] key)
        {
            var nonce = SecretAeadXChaCha20Poly1305.GenerateNonce();
            var encrypted = SecretAeadXChaCha20Poly1305.Encrypt(data, nonce, key);
            return new EncryptedData(nonce, encrypted);
        }

        /// <summary>
        /// Unlike the encrypt helper, this one is public and static. It throws from the library
        /// when the key does not authenticate the data.
        /// </summary>
        public static Byte[] XChaCha20Poly1305Decrypt(EncryptedData data, Byte[] key) =>
            SecretAeadXChaCha20Poly1305.Decrypt(data.Data, data.Nonce, key);
    }
}
