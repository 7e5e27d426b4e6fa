/*
 * Declares key chain lookups. Organization key chains are returned synchronously as UserKeyChain,
 * and a VaultSharableItem's parent key chains are fetched asynchronously as UnlockedKeyChain.
 */
using System.Threading.Tasks;

using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Data.Tray.Contracts.KeyChain;

public interface IKeyChainRetriever
{
    UserKeyChain RetrieveOrganizationKeyChain();
    UserKeyChain RetrieveOrganizationSecretKeyChain();
    Task<UnlockedKeyChain> RetrieveParentItemKeyChain(VaultSharableItem item);
    Task<UnlockedKeyChain> RetrieveParentItemSecretKeyChain(VaultSharableItem item);
}
