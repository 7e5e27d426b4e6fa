/*
 * Contract for building a create request for a new vault item from its content, type, optional
 * folder and two key pairs.
 */
using System;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Models.Create;

namespace EvriLix.VaultManager;

internal interface IItemCreateService
{
    ItemCreateRequest CreateVaultItem(Guid itemId, object content, ItemType itemType, Guid? folderId, SecureKeyPair itemKeyPair, SecureKeyPair secretKeyPair);
}
