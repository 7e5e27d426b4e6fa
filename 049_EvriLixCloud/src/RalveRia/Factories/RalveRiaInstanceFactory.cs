/*
 * Hands out wrappers around one process-wide native interface, which is created lazily on first
 * use. The wrappers move through stages: CreateWithAccountSession opens an account session and
 * returns an authenticated wrapper, AddIdentity turns that wrapper into an unlocked one, and
 * AddB2BIdentity adds a business identity to an unlocked one. All native calls made here run under
 * a single static semaphore, so they are serialized across every factory instance. UpdateApiToken,
 * ResetUserData and ShutdownRalveRia act on the shared interface directly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Internal;
using EvriLix.Cloud.RalveRia.Internal.Abstract;
using EvriLix.Core.Functional.Synchronization;

namespace EvriLix.Cloud.RalveRia.Factories
{
    public class RalveRiaInstanceFactory : INLCoreInstanceFactory
    {
        private readonly INLCoreLoggerInitializer _loggerInitializer;
        /// <summary>
        /// Lazy runs RalveriaInterface.Get once, on first access to Value. Whatever Get returns,
        /// including null, is kept for the life of the process, which is why each method checks for
        /// null.
        /// </summary>
        private static readonly Lazy<RalveriaInterface> _ralveRiaInterface = new (() => RalveriaInterface.Get());
        /// <summary>
        /// A count of one makes the semaphore a mutex, and because it is static it is shared by all
        /// factory instances.
        /// </summary>
        private static readonly SemaphoreSlim _instanceSemaphore = new (1, 1);

        public RalveRiaInstanceFactory(INLCoreLoggerInitializer loggerInitializer)
        {
            _loggerInitializer = loggerInitializer;
        }

        public async Task<IAuthenticatedRalveRiaInstance> CreateWithAccountSession(string token,
            BackendEnvironmentType cloudStorageEnvType, BackendEnvironmentType vaultsApiEnvType, BackendEnvironmentType webEnvType)
        {
            var instance = _ralveRiaInterface.Value;

            if (instance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            // Only the session call is made under the lock; the returned wrapper's own methods
            // take no lock here.
            using (await _instanceSemaphore.LockAsync())
            {
                instance.CreateAccountSession(token, cloudStorageEnvType, vaultsApiEnvType, webEnvType);
                return new AuthenticatedRalveRiaInstance(instance);
            }
        }

        public async Task<IUnlockedRalveRiaInstance> AddIdentity(
            IAuthenticatedRalveRiaInstance authenticatedInstance, Guid userUuid, Guid identityKeyId, byte[] publicKey, byte[] privateKey)
        {
            // A wrapper of any other implementation fails the cast and ends in the same
            // not-initialized exception as a missing instance.
            var instance = (authenticatedInstance as AuthenticatedRalveRiaInstance)?.GetInstance();

            if (instance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            using (await _instanceSemaphore.LockAsync())
            {
                // The GUIDs are passed as text in the default hyphenated form, for example
                // 00000000-0000-0000-0000-000000000000.
                instance.AddIdentity(userUuid.ToString(), identityKeyId.ToString(), publicKey, privateKey);
                return new UnlockedRalveRiaInstance(instance);
            }
        }

        public async Task<IUnlockedRalveRiaInstance> AddB2BIdentity(
            IUnlockedRalveRiaInstance unlockedRalveRiaInstance, B2BUserData b2bData)
        {
            var instance = (unlockedRalveRiaInstance as UnlockedRalveRiaInstance)?.GetInstance();

            if (instance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            using (await _instanceSemaphore.LockAsync())
            {
                instance.AddB2BIdentity(b2bData.GetData());
                // A new wrapper is returned around the same native interface that was passed in.
                return new UnlockedRalveRiaInstance(instance);
            }
        }

        public async Task UpdateApiToken(string token)
        {
            var instance = _ralveRiaInterface.Value;

            if (instance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            using (await _instanceSemaphore.LockAsync())
            {
                instance.UpdateToken(token);
            }
        }

        public async Task ResetUserData()
        {
            var instance = _ralveRiaInterface.Value;

            if (instance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            using (await _instanceSemaphore.LockAsync())
            {
                instance.ResetAccountSession();
            }
        }

        public void ShutdownRalveRia()
        {
            var instance = _ralveRiaInterface.Value;

            if (instance == null)
            {
                return;
            }

            // A blocking Wait is used because this method is synchronous; the finally block
            // releases the semaphore even if the reset or the shutdown throws.
            _instanceSemaphore.Wait();
            try
            {
                instance.ResetAccountSession();
                RalveriaInterface.Shutdown();
            }
            finally
            {
                _instanceSemaphore.Release();
            }
        }
    }
}
