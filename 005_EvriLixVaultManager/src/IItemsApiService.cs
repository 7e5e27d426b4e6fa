/*
 * Asynchronous contract for item storage calls. It fetches one item by id, with or without
 * secrets, and lists items of the given types for an identity, with or without values. It also
 * creates, updates and deletes items in batches; update and delete take a single timestamp for the
 * whole batch.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.VaultManager.Models.Create;
using EvriLix.VaultManager.Models.Delete;
using EvriLix.VaultManager.Models.Get;
using EvriLix.VaultManager.Models.Get.WithoutValues;
using EvriLix.VaultManager.Models.Update;

namespace EvriLix.VaultManager;

internal interface IItemsApiService
{
    Task<BackendItemWithSecrets> GetItemWithSecretsById(Guid itemId);

    Task<BackendItem> GetItemById(Guid itemId);

    Task<BackendItemWithSecrets[]> GetItems(ItemType[] types, Guid identityId);

    Task<BackendItemWithoutValue[]> GetItemsWithoutValues(ItemType[] types, Guid identityId);

    Task UpdateItems(IEnumerable<ItemUpdateRequest> items, DateTimeOffset timestamp);

    Task CreateItems(ItemCreateRequest[] items);

    Task DeleteItems(ItemDeleteRequest[] items, DateTimeOffset timestamp);
}
