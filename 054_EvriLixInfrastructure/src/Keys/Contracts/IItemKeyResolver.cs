/*
 * Resolves the active key for a sharable vault item; the method returns nothing.
 */
using EvriLix.Data.Models.Vault;

namespace EvriLix.Infrastructure.Keys.Contracts
{
    public interface IItemKeyResolver
    {
        void ResolveActiveItemKey(VaultSharableItem item);
    }
}
