/*
 * Reads, creates and updates the user's key chain through IInfraApiClient and reports every
 * outcome as a Result. GetActive prefers the identity list and falls back to
 * GetLegacyUserKeychains when that list is empty, holds no usable key chain, or the request
 * throws. The legacy lookup is the last step and reports its own failure as a failed Result. Each
 * write method converts its input, forwards it to the client and maps any exception to
 * Result.Fail.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Languages;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Api.Contracts;
using EvriLix.Infrastructure.Contracts;
using EvriLix.Infrastructure.Helpers;
using EvriLix.SystemBase.Utils;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.Keys
{
    [AppScope(Scope.Single, true, AppUsing.Yes)]
    public class ApiUserKeyService : IApiUserKeyService
    {
        private readonly IInfraApiClient _infraApiClient;

        public ApiUserKeyService(IInfraApiClient infraApiClient)
        {
            _infraApiClient = infraApiClient;
        }

        public async Task<Result<UserKeyChain>> GetActive(CancellationToken cancellationToken)
        {
            try
            {
                var identities = await _infraApiClient.GetUserIdentities(cancellationToken);
                if (identities.Length == 0)
                {
                    return await GetLegacyUserKeychains(cancellationToken);
                }

                // Identities are checked in order, and the first one that converts to a non-null,
                // active and supported key chain wins. For example, with identities [inactive,
                // active but unsupported, active and supported], the third is returned.
                foreach (var identity in identities)
                {
                    var keyChain = identity.ToKeyChain();

                    if (keyChain?.Active == true && keyChain.IsSupported)
                    {
                        return Result.Ok(keyChain);
                    }
                }

                return await GetLegacyUserKeychains(cancellationToken);
            }
            catch (Exception)
            {
                return await GetLegacyUserKeychains(cancellationToken);
            }
        }

        public async Task<Result<UserKeyChain>> GetLegacyUserKeychains(CancellationToken cancellationToken)
        {
            try
            {
                var keys = await _infraApiClient.GetUserActiveKeyChains(cancellationToken);
                var keyChain = keys.FirstOrDefault(item => item.Active && item.IsSupported);
                // IsLegacy is set only on chains found by this lookup, never on chains built from
                // identities in GetActive.
                if (keyChain != null)
                {
                    keyChain.IsLegacy = true;
                }

                // When no chain is both active and supported, this is still Ok but holds null, so
                // callers must check the value as well as success.
                return Result.Ok((UserKeyChain)keyChain);
            }
            catch (Exception)
            {
                return Result.Fail<UserKeyChain>(Strings.KeysAreNotAvailable);
            }
        }

        public async Task<Result> Create(UnlockedKeyChain keyPair, CancellationToken cancellationToken)
        {
            try
            {
                // The conversion runs inside the try, so a failure in ToIdentity also comes back
                // as Result.Fail instead of an exception.
                var identity = keyPair.ToIdentity();
                await _infraApiClient.CreateIdentity(identity, cancellationToken);

                return Result.Ok();
            }
            catch (Exception exception)
            {
                return Result.Fail(exception);
            }
        }

        public async Task<Result> UpdateKeyChain(UnlockedKeyChain keyPair, CancellationToken cancellationToken)
        {
            try
            {
                var updateIdentityRequest = keyPair.ToUpdateIdentityRequest();
                await _infraApiClient.UpdateIdentity(updateIdentityRequest, cancellationToken);

                return Result.Ok();
            }
            catch (Exception exception)
            {
                return Result.Fail(exception);
            }
        }

        public async Task<Result> UpdateLegacyPassword(UserKeyChain keyChain, CancellationToken cancellationToken)
        {
            try
            {
                await _infraApiClient.UpdateUserPassword(keyChain, cancellationToken);

                return Result.Ok();
            }
            catch (Exception exception)
            {
                return Result.Fail(exception);
            }
        }
    }
}
