/*
 * Manages the user's keychain through the API: fetching the active or legacy keychain, creating or
 * updating one from an unlocked keychain, and updating a legacy keychain's password. Every call is
 * cancellable and reports through Result.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Infrastructure.Contracts
{
    public interface IApiUserKeyService
    {
        public Task<Result<UserKeyChain>> GetActive(CancellationToken cancellationToken);

        public Task<Result<UserKeyChain>> GetLegacyUserKeychains(CancellationToken cancellationToken);

        public Task<Result> Create(UnlockedKeyChain keyPair, CancellationToken cancellationToken);


        Task<Result> UpdateKeyChain(UnlockedKeyChain keyPair, CancellationToken cancellationToken);

        public Task<Result> UpdateLegacyPassword(UserKeyChain keyChain, CancellationToken cancellationToken);
    }
}
