/*
 * Offers authentication calls over gRPC to the tray and the client: a login by type, a check of
 * the master password against the keychain, and a server check of the session. Login and password
 * errors come back as failed Results rather than exceptions. The session check lets exceptions
 * from the API client and the cleanup service propagate.
 */
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Api.Contracts;
using EvriLix.Core.Authentication;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Exception;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Tray.Contracts.Cleanup;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using Melranex.SecureData;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melranex.Authentication.Services
{
    /// <summary>
    /// Registered twice as a singleton, once under the tray-facing contract and once under the
    /// client-facing one.
    /// </summary>
    [GrpcService(typeof(IGrpcService<IAuthenticationTrayGrpcService>), scope: Scope.Singleton, registrationScope: RegistrationScope.ClientServer)]
    [GrpcService(typeof(IGrpcService<IAuthenticationClientGrpcService>), scope: Scope.Singleton, registrationScope: RegistrationScope.CLientClient)]
    public class AuthenticationTrayGrpcService : IGrpcService<IAuthenticationTrayGrpcService>, IAuthenticationTrayGrpcService
    {
        private readonly IPersistedAuthenticator _persistedAuthenticator;
        private readonly CurrentUser _currentUser;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IApiClient _apiClient;
        private readonly IMelranexLogger _logger;
        private readonly IDataCleanupService _dataCleanupService;

        public AuthenticationTrayGrpcService(
            IPersistedAuthenticator persistedAuthenticator,
            CurrentUser currentUser,
            IKeyChainLockService keyChainLockService,
            IKeyChainManager keyChainManager,
            IApiClient apiClient,
            IMelranexLogger logger,
            IDataCleanupService dataCleanupService)
        {
            _persistedAuthenticator = persistedAuthenticator;
            _currentUser = currentUser;
            _keyChainLockService = keyChainLockService;
            _keyChainManager = keyChainManager;
            _apiClient = apiClient;
            _logger = logger;
            _dataCleanupService = dataCleanupService;
        }

        public async Task<Result> Authenticate(LoginType loginType)
        {
            try
            {
                // Any exception is turned into a failed Result that carries the exception message.
                return await _persistedAuthenticator.Authenticate(loginType);
            }
            catch (Exception e)
            {
                return Result.Fail(e.Message);
            }
        }

        public Task<Result> ValidateMasterPassword(byte[] password)
        {
            try
            {
                // Needs a user, an authenticated session and a set keychain. Otherwise the call
                // fails with a not-logged-in message and the keychain is never read.
                if (_currentUser.User == null || _currentUser.IsAuthenticated == false || _keyChainManager.IsKeyChainSet() == false)
                {
                    return Result.Fail("User not logged in.").WrapInTask();
                }

                // The password bytes are wrapped for the current Windows user before validation.
                // KeyChain is non-null here because IsKeyChainSet passed above.
                using var securePassword = SecureValue.CreateAndDisposeSource(password, DataProtectionScope.CurrentUser);
                bool unlocked = _keyChainLockService.ValidateMasterPassword(securePassword, _currentUser.User, _keyChainManager.KeyChain!);
                // A wrong password gives a failure with an empty message, so callers can tell it
                // apart only by Success.
                return (unlocked ? Result.Ok() : Result.Fail("")).WrapInTask();
            }
            catch (Exception e)
            {
                _logger.Error("Error while trying to validate user's password.", e);
                return Result.Fail(e).WrapInTask();
            }
            finally
            {
                // This runs on every path, including the early return, so the caller's password
                // array is always zeroed once the call returns, and callers must not reuse it.
                SecureByteArray.Zero(password);
            }
        }

        public async Task<bool> VerifyUserAuthenticated()
        {
            var userAuthenticated = await _apiClient.VerifyUserAuthenticated();
            // When the server reports the user as not authenticated, local data is cleaned up
            // before false is returned.
            if (!userAuthenticated)
            {
                await _dataCleanupService.Unauthenticate();
                return false;
            }
            return true;
        }
    }
}
