/*
 * Declares adding a sharable item's recipients into a share request and reporting the outcome as a
 * boolean.
 */
using EvriLix.Data.Models.Vault;
using EvriLix.Share.Models;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface IShareRequestAggregator
{
    Task<bool> Aggregate(
        VaultItemShareRequest shareRequest,
        VaultSharableItem item,
        string[] recipients);
}
