using EvriLix.VaultManager.Enums;
using EvriLix.VaultManager.Models.Create;
using EvriLix.VaultManager.Models.Delete;
using EvriLix.VaultManager.Models.Get;
using EvriLix.VaultManager.Models.Get.WithoutValues;
using EvriLix.VaultManager.Models.Update;

namespace EvriLix.VaultManager.Contracts;

/// <summary>
/// API/HTTP service to represent the topmost layer of VaultItem related HTTP calls.
/// </summary>
internal interface IItemsApiService
{
    /// <summary>
    /// Returns a vault item and all it's secrets (excludes the value) that are encrypted (except the item hierarchy key).
    /// </summary>
    public Task<BackendItemWithSecrets> GetItemWithSecretsById(Guid itemId);

    /// <summary>
    /// Returns a vault item.
    /// </summary>
    public Task<BackendItem> GetItemById(Guid itemId);

    /// <summary>
    /// Returns an array of vault items and all they secrets (excludes the value) that are encrypted (except the item hierarchy key).
    /// </summary>
    public Task<BackendItemWithSecrets[]> GetItems(ItemType[] types, Guid identityId);

    /// <summary>
    /// Returns an array of vault items and all they secrets (excludes the value) that are encrypted (except the item hierarchy key), but without its value.
    /// </summary>
    public Task<BackendItemWithoutValue[]> GetItemsWithoutValues(ItemType[] types, Guid identityId);

    /// <summary>
    /// Updates take any enumerable while create and delete need arrays; the timestamp goes with the
    /// whole batch.
    /// </summary>
    public Task UpdateItems(IEnumerable<ItemUpdateRequest> items, DateTimeOffset timestamp);
    /// <summary>
    /// Sends requests built by IItemCreateService in one call.
    /// </summary>
    public Task CreateItems(ItemCreateRequest[] items);
    /// <summary>
    /// Deletes the given items in one batch, stamped with the shared timestamp.
    /// </summary>
    public Task DeleteItems(ItemDeleteRequest[] items, DateTimeOffset timestamp);
}
