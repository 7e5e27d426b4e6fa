/*
 * Contract for building delete and update requests for an existing vault item, each stamped with a
 * given timestamp. It also encrypts an arbitrary object with a value key and returns the bytes.
 */
using System;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using EvriLix.VaultManager.Models.Delete;
using EvriLix.VaultManager.Models.Update;

namespace EvriLix.VaultManager;

internal interface IItemRequestHelper
{
    ItemDeleteRequest GetItemDeleteRequest(VaultItem item, DateTimeOffset timestamp);
    ItemUpdateRequest GetItemUpdateRequest(VaultItem item, object content, DateTimeOffset timestamp);
    byte[] EncryptObject(object content, SecureValue valueKey);
}
