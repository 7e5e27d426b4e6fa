/*
 * When an item is saved for a user who holds an organization key and the item has no organization
 * key UUID yet, seals the item's value and secret private keys to the organization's public keys
 * and signs each sealed key. The results are written onto the VaultItem's organization fields, and
 * the method returns an already completed task, so all the work happens synchronously.
 */
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.UserSession;
using EvriLix.Data.Models.Vault;
using EvriLix.Infrastructure.Keys.Contracts.VaultItems;
using EvriLix.Infrastructure.Models;

namespace EvriLix.Organization.Services
{
    public class OrganizationItemService : IVaultItemModifyService
    {
        private readonly ICurrentUser _currentUser;

        public OrganizationItemService(ICurrentUser currentUser)
        {
            _currentUser = currentUser;
        }

        public  Task ModifyItemFields(VaultItem item, EncryptedItemValueModel encryptedValue, EncryptedItemValueModel encryptedSecret)
        {
            // Items already tied to an organization key are left as they are, so saving them again
            // does not reseal their keys.
            if (!IsValid(item))
            {
                return Task.CompletedTask;
            }

            // These secret bytes are the signing keys for the two signatures below and are
            // disposed when the method exits.
            using var encryptedValueBytes = encryptedValue.KeyChain.GetSecretBytes();
            using var encryptedSecretBytes = encryptedSecret.KeyChain.GetSecretBytes();

            item.OrganizationKeyUuid = _currentUser.User.OrganizationKey.Uuid;
            item.OrganizationEncryptedItemPrivateKey = MySodium.SealCurvedEncrypt(encryptedValue.KeyPair.PrivateKey, _currentUser.User.OrganizationKey.ItemPublicKey).Value;
            item.OrganizationItemSignature = MySodium.SignData(item.OrganizationEncryptedItemPrivateKey.ToBase64(), encryptedValueBytes.Buffer);
            item.OrganizationEncryptedSecretPrivateKey = MySodium.SealCurvedEncrypt(encryptedSecret.KeyPair.PrivateKey, _currentUser.User.OrganizationKey.SecretPublicKey).Value;
            item.OrganizationSecretSignature = MySodium.SignData(item.OrganizationEncryptedSecretPrivateKey.ToBase64(), encryptedSecretBytes.Buffer);
            return Task.CompletedTask;
        }

        /// <summary>
        /// GetValueOrDefault turns a null OrganizationKeyUuid into Guid.Empty, so both null and
        /// empty count as not yet assigned.
        /// </summary>
        private bool IsValid(VaultItem item)
        {
            return _currentUser.User.OrganizationKey != null &&
                   item.OrganizationKeyUuid.GetValueOrDefault().IsEmpty();
        }
    }
}
