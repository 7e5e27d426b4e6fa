/*
 * Wraps the CredentialManagement library to check, read, write and delete generic credentials in
 * the Windows credential store. Credentials are keyed by a target string, and the stored text sits
 * in the credential's password field. Every operation builds its own Credential object. Saves,
 * loads and deletes report success as a Boolean, and deletion can be retried with a short delay.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Melranex.Authentication.Interfaces;
using EvriLix.SystemBase.Utils;
using CredentialManagement;

namespace Melranex.Authentication.Services
{
    // Wrapper for CredentialManagement.dll
    [AppScope(Scope.SingleInstance, true, AppUsing.Biometric)]
    public class WindowsCredentialService : IWindowsCredentialService
    {
        private const Int32 TOKEN_DELETE_RETRY_COUNT = 2;
        private const Int32 TOKEN_DELETE_RETRY_DELAY_MS = 100;

        private const CredentialType CREDENTIAL_TYPE = CredentialType.Generic;
        /// <summary>
        /// LocalComputer persistence keeps the credential on this machine across logon sessions.
        /// </summary>
        private const PersistanceType CREDENTIAL_PERSISTENCE_TYPE = PersistanceType.LocalComputer;

        public Boolean CredentialExists(String identifier) => new Credential { Target = identifier }.Exists();

        /// <summary>
        /// On failure, result is String.Empty rather than null.
        /// </summary>
        public Boolean TryGetCredential(String identifier, out String result)
        {
            result = String.Empty;

            using var credential = new Credential { Target = identifier };
            if (!credential.Load())
            {
                return false;
            }

            result = credential.Password;
            return true;
        }


        public Boolean SaveCredential(String identifier, String value)
        {
            // The user name is left empty, value is stored as the password and identifier as the
            // target.
            using var credential = new Credential(String.Empty, value, identifier)
            {
                Type = CREDENTIAL_TYPE,
                PersistanceType = CREDENTIAL_PERSISTENCE_TYPE
            };
            return credential.Save();
        }

        public Boolean DeleteCredential(String identifier)
        {
            using var credential = new Credential { Target = identifier };
            return credential.Delete();
        }

        /// <summary>
        /// Makes at most 2 attempts and waits 100 ms before the second one, stopping as soon as an
        /// attempt succeeds. For example, a failed first delete followed by a successful second
        /// returns true after about 100 ms.
        /// </summary>
        public async Task<Boolean> DeleteCredentialWithRetry(String identifier)
        {
            var deleted = false;

            for (var retry = 0; !deleted && retry < TOKEN_DELETE_RETRY_COUNT; retry++)
            {
                if (retry > 0)
                {
                    await Task.Delay(TOKEN_DELETE_RETRY_DELAY_MS);
                }

                deleted = DeleteCredential(identifier);
            }

            return deleted;
        }
    }
}
