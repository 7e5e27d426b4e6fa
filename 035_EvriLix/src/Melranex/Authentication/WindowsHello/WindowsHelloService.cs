/*
 * Derives a secret key from Windows Hello: the user's key credential signs a challenge, and the
 * signature is hashed with SHA-256. CreateNewKey makes a fresh random challenge and may create the
 * credential, while CreateKey(userId, challenge) only reopens an existing credential to recreate a
 * key from a stored challenge. Both go through the private CreateKey. It starts a background loop
 * that keeps the Windows Hello dialog in front, obtains the credential, signs, and then cancels
 * the loop. The result is a WindowsHelloKey holding both the challenge and the protected key.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Melranex.Authentication.Exceptions;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using Melranex.SecureData;
using static EvriLix.SystemBase.IO;
using EvriLix.SystemBase.Utils;
using Windows.Security.Credentials;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Melranex.Authentication.WindowsHello
{
    [AppScope(Scope.Tray, usedInTests: true, appUsing: AppUsing.NLA)]
    public class WindowsHelloService : IWindowsHelloService
    {
        /// <summary>
        /// Challenge length in bytes. KEY_SIZE matches the 32-byte output of SHA-256.
        /// </summary>
        public const int CHALLENGE_SIZE = 16;
        public const int KEY_SIZE = 32;

        /// <summary>
        /// The window class and the process name, resolved under the system directory, identify the
        /// Windows Hello dialog that is kept in front.
        /// </summary>
        private const string WINDOWS_HELLO_CLASS_NAME = "Credential Dialog Xaml Host";
        private const string WINDOWS_HELLO_PROCESS_NAME = "CredentialUIBroker.exe";

        private readonly IWindowsHelperService _windowsHelperService;

        public WindowsHelloService(IWindowsHelperService windowsHelperService)
        {
            _windowsHelperService = windowsHelperService;
        }

        public async Task<bool> IsSupported()
        {
            return await KeyCredentialManager.IsSupportedAsync();
        }

        public Task<WindowsHelloKey> CreateNewKey(string userId)
        {
            var challenge = new byte[CHALLENGE_SIZE];

            using (var randomProvider = new RNGCryptoServiceProvider())
            {
                // GetNonZeroBytes gives every byte a value from 1 to 255.
                randomProvider.GetNonZeroBytes(challenge);
            }

            return CreateKey(userId, challenge, mustExist: false);
        }

        /// <summary>
        /// A key built from a stored challenge must reopen the existing credential.
        /// </summary>
        public Task<WindowsHelloKey> CreateKey(string userId, byte[] challenge) => CreateKey(userId, challenge, mustExist: true);

        private async Task<WindowsHelloKey> CreateKey(string userId, byte[] challenge, bool mustExist)
        {
            using (var cts = new CancellationTokenSource())
            {
                try
                {
                    var credentialUser = await RetrieveKeyCredential(userId, mustExist, cts.Token);

                    return await SignChallenge(challenge, credentialUser.Credential);
                }
                finally
                {
                    // The bring-to-front loop also raises the signing prompt, and is stopped once
                    // signing succeeds or fails.
                    cts.Cancel();
                }
            }
        }

        private async Task<KeyCredentialRetrievalResult> RetrieveKeyCredential(string userId, bool mustExist, CancellationToken cancellationToken)
        {
            // The loop is not awaited. It keeps running alongside the creation and signing prompts
            // until CreateKey cancels the token.
            TaskRunner.Run(
                () => _windowsHelperService.BringWindowOnTopRepeated(
                    WINDOWS_HELLO_CLASS_NAME,
                    windowName: null,
                    processFullPath: PathCombine(Environment.SystemDirectory, WINDOWS_HELLO_PROCESS_NAME),
                    cancellationToken: cancellationToken));

            // A key rebuilt from a stored challenge only opens the credential, since a new one
            // would sign to a different key. For a new key, FailIfExists lets an existing
            // credential be reported as CredentialAlreadyExists, and it is then opened instead,
            // so the same user key is reused.
            var credentialUser = mustExist
                ? await KeyCredentialManager.OpenAsync(userId)
                : await KeyCredentialManager.RequestCreateAsync(
                    userId,
                    KeyCredentialCreationOption.FailIfExists);

            // An existing credential found while creating is opened instead. Any other non-success
            // status, such as UserCanceled, throws.
            if (credentialUser.Status == KeyCredentialStatus.CredentialAlreadyExists)
            {
                credentialUser = await KeyCredentialManager.OpenAsync(userId);
            }
            else if (credentialUser.Status != KeyCredentialStatus.Success)
            {
                throw new WindowsHelloException("Unable to acquire user key for signing.");
            }

            return credentialUser;
        }

        private static async Task<WindowsHelloKey> SignChallenge(byte[] challenge, KeyCredential credential)
        {
            var challengeBuffer = CryptographicBuffer.CreateFromByteArray(challenge);

            var keyBytes = new byte[KEY_SIZE];

            try
            {
                // The derived key depends only on the signature bytes, so recreating it needs the
                // same credential signing the same challenge.
                var signatureResult = await credential.RequestSignAsync(challengeBuffer);

                if (signatureResult.Status != KeyCredentialStatus.Success)
                {
                    throw new WindowsHelloException("Unable to sign the challenge with Windows Hello.");
                }

                var signature = signatureResult.Result;

                using (var sha256 = SHA256.Create())
                {
                    // keyBytes now refers to the digest, so the finally clause zeroes the digest.
                    // If signing throws first, it zeroes the initial empty buffer.
                    keyBytes = sha256.ComputeHash(signature.AsStream());
                }

                var secretKey = SecureValue.Create(keyBytes, DataProtectionScope.CurrentUser);

                return new WindowsHelloKey(challenge, secretKey);
            }
            finally
            {
                SecureByteArray.Zero(keyBytes);
            }
        }
    }
}
