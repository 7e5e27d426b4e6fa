/*
 * Declares two ways to build share entries for an item: asynchronously from its id, or
 * synchronously from a loaded vault item.
 */
using EvriLix.Data.Config;
using EvriLix.Data.Models.Vault;
using System;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface ISharableItemDataConverter
{
    Task<SharableItemData[]> Convert(Guid itemId);

    SharableItemData[] Convert(VaultSharableItem vaultItem);
}
