/*
 * Contract that ConfigurationManager implements: crypto-version upgrades of a locker, remotely or
 * in the local file, restoring local config from a vault item, and decrypting container GUIDs and
 * keys with an old keychain.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Core.LockerConfig;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Infrastructure.Configuration.Interfaces
{
    public interface IConfigurationManager
    {
        public Task<Result> UpdateCryptoVersion(Locker locker);

        public void UpdateLocalCryptoVersion(Locker locker);

        public ContainerAccess Restore(Locker locker, ItemContainerKeys item);

        Task<Result<ItemContainerKeys>> GetDecryptedContainerKey(ContainerGuids guids, UnlockedKeyChain oldKeyChain);

        Task<Result<ContainerGuids[]>> GetUserContainerGuids(UnlockedKeyChain oldKeyChain);

        Task<Result<Guid[]>> GetUserItemsGuids();

    }
}
