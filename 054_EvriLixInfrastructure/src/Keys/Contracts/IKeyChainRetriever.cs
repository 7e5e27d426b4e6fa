/*
 * Declares how callers get unlocked key chains: organization-level ones return synchronously,
 * while folder ones take a VaultSharableItem and return as tasks.
 */
using System.Threading.Tasks;
using EvriLix.Data;
using EvriLix.Data.Models.Vault;

namespace EvriLix.Infrastructure.Keys.Contracts {
    public interface IKeyChainRetriever {
        UnlockedKeyChain RetrieveOrganizationKeyChain();
        UnlockedKeyChain RetrieveOrganizationSecretKeyChain();
        Task<UnlockedKeyChain> RetrieveFolderItemKeyChain(VaultSharableItem folder);
        Task<UnlockedKeyChain> RetrieveFolderItemSecretKeyChain(VaultSharableItem folder);
    }
}
