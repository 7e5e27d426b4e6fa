/*
 * Gives the client gRPC calls for Windows Hello: checking whether it is supported and whether it
 * is on for the current user, turning it on or off, and unlocking the keychain with it. Turning it
 * on hands the unlocked keychain's secret to the biometric service under the user's id. Logging in
 * asks that service for the secret and passes it to the keychain unlock service. Each call catches
 * exceptions, logs them and returns false or a failed Result, usually with an empty message.
 */
using Melranex.Authentication.Interfaces;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Languages;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using Melranex.SecureData;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Melranex.Authentication.Services
{
    [GrpcService(typeof(IGrpcService<IBiometricAuthenticationGrpcService>), scope: Scope.Singleton, registrationScope: RegistrationScope.ClientServer)]
    public class BiometricAuthenticationGrpcService : IGrpcService<IBiometricAuthenticationGrpcService>, IBiometricAuthenticationGrpcService
    {
        private readonly IBiometricAuthenticationService _biometricAuthenticationService;
        private readonly CurrentUser _currentUser;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly IKeyChainUnlockService _keyChainUnlockService;
        private readonly IMelranexLogger _logger;

        public BiometricAuthenticationGrpcService(
            IBiometricAuthenticationService biometricAuthenticationService,
            CurrentUser currentUser,
            IKeyChainManager keyChainManager,
            IKeyChainLockService keyChainLockService,
            IKeyChainUnlockService keyChainUnlockService,
            IMelranexLogger logger)
        {
            _biometricAuthenticationService = biometricAuthenticationService;
            _currentUser = currentUser;
            _keyChainManager = keyChainManager;
            _keyChainLockService = keyChainLockService;
            _keyChainUnlockService = keyChainUnlockService;
            _logger = logger;
        }
    
        public async Task<bool> IsWindowsHelloAvailable()
        {
            try
            {
                // Any error while checking support is read as not available.
                return await _biometricAuthenticationService.IsWindowsHelloSupported();
            }
            catch (Exception e)
            {
                _logger.Error("Error while trying to acquire Windows Hello availability.", e);
                return false;
            }
        }

        public async Task<bool> IsWindowsHelloEnabled()
        {
            try
            {
                // The && stops before GetUserId when no user is authenticated, so on this path the
                // id is never read from a missing user.
                return _currentUser.IsAuthenticated 
                       && await _biometricAuthenticationService.IsWindowsHelloEnabled(GetUserId());
            }
            catch (Exception e)
            {
                _logger.Error("Error while trying to acquire Windows Hello status.", e);
                return false;
            }
        }

        public async Task<Result> EnableWindowsHelloLogin()
        {
            try
            {
                // The precondition here is a set keychain secret, not the session flag. GetUserId
                // still expects a current user and throws otherwise, which the catch turns into a
                // failure.
                if (!_keyChainManager.IsKeyChainSecretSet())
                {
                    return Result.Fail(Errors.UserUnauthenticatedErrorMessage);
                }

                // The secret is disposed when the method ends, after SetUp has finished with it.
                using var userSecret = _keyChainLockService.GetUnlockedKeyChain().GetSecret();
                await _biometricAuthenticationService.SetUp(GetUserId(), userSecret);
                return Result.Ok();
            }
            catch (Exception e)
            {
                _logger.Error("Error while trying to enable Windows Hello login.", e);
                return Result.Fail("");
            }
        }

        public async Task<Result> DisableWindowsHelloLogin()
        {
            try
            {
                // This is the same keychain-secret check used when enabling, so Windows Hello can
                // only be turned off while that secret is set.
                if (!_keyChainManager.IsKeyChainSecretSet())
                {
                    return Result.Fail(Errors.UserUnauthenticatedErrorMessage);
                }

                await _biometricAuthenticationService.Disable(GetUserId());
                return Result.Ok();
            }
            catch (Exception e)
            {
                _logger.Error("Error while trying to acquire Windows Hello status.", e);
                return Result.Fail("");
            }
        }

        public async Task<Result> LoginWithWindowsHello()
        {
            try
            {
                if (!_currentUser.IsAuthenticated)
                {
                    return Result.Fail(Errors.UserUnauthenticatedErrorMessage);
                }

                // A failed biometric check forwards its own error. Only a returned secret reaches
                // the keychain unlock, and that unlock's Result is returned as is.
                var secretResult = await _biometricAuthenticationService.AuthenticateUser(GetUserId());
                if (!secretResult.Success)
                {
                    return Result.Fail(secretResult.Error);
                }

                return await _keyChainUnlockService.UnlockKeyChainWithSecretAsync(secretResult.Value);
            }
            catch (Exception e)
            {
                _logger.Error("Error while trying to login with Windows Hello.", e);
                return Result.Fail("");
            }
        }

        /// <summary>
        /// Uses the null-forgiving operator, so a missing user throws NullReferenceException. Every
        /// caller runs it inside a try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string GetUserId() => 
            _currentUser.User!.Id.ToString();
    }
}
