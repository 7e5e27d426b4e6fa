/*
 * Declares how share keys are produced for a sharable item, for a temporary identity, group items
 * or trusted public keys, and pending shares for emails.
 */
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Share.Models;
using EvriLix.Share.Models.ShareLockerViaLink;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface IShareKeysRetriever
{
    Task<VaultItemShareKey> GetLockerShareViaLinkKey(
        VaultSharableItem item,
        TemporaryIdentity temporaryIdentity);

    Task<VaultItemShareKey[]> GetShareKeys(
        VaultSharableItem item,
        VaultGroupItem[] groupItems);

    Task<VaultItemShareKey[]> GetShareKeys(
        VaultSharableItem item,
        PublicKeysWithTrust[] keys);

    /// <summary>
    /// The only synchronous member; it takes just an item id and emails, with no key material.
    /// </summary>
    VaultItemPendingShare[] GetNonExistingUsersShareKeys(
        Guid itemId,
        IEnumerable<string> emails);
}
