/*
 * Writes an encrypted value model and an encrypted secret model into a vault item's fields.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models.Vault;
using EvriLix.Infrastructure.Models;

namespace EvriLix.Infrastructure.Keys.Contracts.VaultItems
{
    public interface IVaultItemModifyService
    {
        Task ModifyItemFields(VaultItem item, EncryptedItemValueModel encryptedValue, EncryptedItemValueModel encryptedSecret);
    }
}
