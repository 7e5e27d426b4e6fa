/*
 * Migrates content into vault items under a given unlocked keychain, either through
 * MigrateContainers or one item at a time by id, with the item type defaulting to Container.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Infrastructure.KeyChainMigration.Contracts
{
    public interface IMigrationItemCreateService
    {
        Task<Result> MigrateContainers(object content, UnlockedKeyChain keyChain);

        Task<Result> MigrateItem(object content, Guid itemId, UnlockedKeyChain keyChain,
            ItemType itemType = ItemType.Container);
    }
}
