/*
 * Contract that builds an ItemCreateRequest for a new vault item from its content, type, optional
 * folder and two key pairs.
 */
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Enums;
using EvriLix.VaultManager.Models.Create;

namespace EvriLix.VaultManager.Contracts;

internal interface IItemCreateService
{
    public ItemCreateRequest CreateVaultItem(
        Guid itemId,
        object content,
        ItemType itemType,
        Guid? folderId,
        SecureKeyPair itemKeyPair,
        SecureKeyPair secretKeyPair
    );
}
