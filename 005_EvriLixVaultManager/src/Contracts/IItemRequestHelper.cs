using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.VaultManager.Models.Delete;
using EvriLix.VaultManager.Models.Update;
using Melranex.SecureData;

namespace EvriLix.VaultManager.Contracts;

/// <summary>
/// Builds update and delete requests for existing items; the timestamp passed here is placed in the
/// request.
/// </summary>
internal interface IItemRequestHelper
{
    /// <summary>
    /// Utility method to generate an <c>ItemUpdateRequest</c> request based on a custom encrypted folder value and a vault item.
    /// </summary>
    /// <param name="content">Folder value with new updated contents that where encrypted</param>
    public ItemUpdateRequest GetItemUpdateRequest(VaultItem item, object content, DateTimeOffset timestamp);

    /// <summary>
    /// Utility method to generate an <c>ItemDeleteRequest</c> request based on a vault item.
    /// </summary>
    public ItemDeleteRequest GetItemDeleteRequest(VaultItem item, DateTimeOffset timestamp);

    /// <summary>
    /// Encrypts the serialized content with the given value key and returns the ciphertext bytes.
    /// </summary>
    public byte[] EncryptObject(object content, SecureValue valueKey);
}
