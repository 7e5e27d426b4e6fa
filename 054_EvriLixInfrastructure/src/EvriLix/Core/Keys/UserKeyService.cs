/*
 * Keeps the user's key chain in step between the remote key service and a local store. Load reads
 * the local copy first, then asks the remote service under a timeout, and overwrites the local
 * copy when it is missing, belongs to another chain or is older. Create and both update methods
 * write to the remote service first and store locally only after that succeeds, so a change the
 * remote rejects never reaches the local store. Failures are logged with the remote error and
 * returned as a localized message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Keys;
using EvriLix.Core.Functional;
using EvriLix.Data.Defaults;
using EvriLix.Data.Languages;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Contracts;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Core.Keys
{
    [AppScope(Scope.PerApplicationLife)]
    public class UserKeyService : IUserKeyService
    {
        private readonly IApiUserKeyService _remoteUserKeyService;
        private readonly ILocalUserKeyService _localUserKeyService;
        private readonly IMelranexLogger _logger;

        public UserKeyService(
            ILocalUserKeyService localKeyService,
            IApiUserKeyService remoteUserKeyService,
            IMelranexLogger logger)
        {
            _localUserKeyService = localKeyService;
            _remoteUserKeyService = remoteUserKeyService;
            _logger = logger;
        }

        public async Task<Result<UserKeyChain>> Load(Guid keypairId)
        {
            // The local result serves as the fallback when the remote request fails, and in that
            // case it is passed on even if it is itself a failure.
            var localKeysResult = _localUserKeyService.Load(keypairId);

            var remotedKeyChainResult = await GetRemoteKeyChain();
            if (!remotedKeyChainResult.Success)
            {
                return localKeysResult;
            }

            //sync required when remote loaded successfully
            if (remotedKeyChainResult.Value != null
                && (!localKeysResult.Success
                    || localKeysResult.Value.Guid != remotedKeyChainResult.Value.Guid
                    || localKeysResult.Value.UpdatedAt < remotedKeyChainResult.Value.UpdatedAt))
            {
                // Example: local and remote share a Guid but the local UpdatedAt is older, so the
                // remote chain is stored. With the same Guid and UpdatedAt nothing is written. A
                // null remote value never overwrites the local copy, yet it is still returned.
                _localUserKeyService.Store(remotedKeyChainResult.Value);
            }

            return remotedKeyChainResult; //earlier return on errors so its safe
        }

        public async Task<Result<UserKeyChain>> GetRemoteKeyChain()
        {
            // The token source cancels after Constants.TimeoutTime. Because the await sits inside
            // the using, the source is disposed only after the remote call has finished.
            using (var cancellationTokenSource = new CancellationTokenSource(Constants.TimeoutTime))
            {
                return await _remoteUserKeyService.GetActive(cancellationTokenSource.Token);
            }
        }

        public async Task<Result> Create(UnlockedKeyChain keys)
        {
            using (var cancellationTokenSource = new CancellationTokenSource(Constants.TimeoutTime))
            {
                var createResult = await _remoteUserKeyService.Create(keys, cancellationTokenSource.Token);

                if (!createResult.Success)
                {
                    _logger.Error($"Failed to create user keys: {createResult.Error}");

                    return Result.Fail(Strings.FailedToCreateUserKeys);
                }

                // This line runs only after the remote service accepted the keys, so the local
                // store follows the server.
                _localUserKeyService.Store(keys);

                return Result.Ok();
            }
        }

        public async Task<Result> UpdateLegacyKeys(UserKeyChain keys)
        {
            using (var cancellationTokenSource = new CancellationTokenSource(Constants.TimeoutTime))
            {
                var result = await _remoteUserKeyService.UpdateLegacyPassword(keys, cancellationTokenSource.Token);

                if (!result.Success)
                {
                    _logger.Error($"Failed updating legacy keys: {result.Error}");

                    return Result.Fail(Strings.FailedToUpdateUserKeys);
                }

                // Same remote-then-local order as Create; only the remote call differs.
                _localUserKeyService.Store(keys);

                return Result.Ok();
            }
        }

        public async Task<Result> UpdateKeys(UnlockedKeyChain keys)
        {
            using (var cancellationTokenSource = new CancellationTokenSource(Constants.TimeoutTime))
            {
                var result = await _remoteUserKeyService.UpdateKeyChain(keys, cancellationTokenSource.Token);

                if (!result.Success)
                {
                    _logger.Error($"Failed updating keys: {result.Error}");

                    return Result.Fail(Strings.FailedToUpdateUserKeys);
                }

                _localUserKeyService.Store(keys);

                return Result.Ok();
            }
        }
    }
}
