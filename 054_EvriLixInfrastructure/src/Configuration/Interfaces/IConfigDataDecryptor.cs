/*
 * Decrypts container data fetched from the API with the old keychain the caller supplies: the GUID
 * list, and per container its key from the config and share-list data.
 */
using System.Collections.Generic;
using EvriLix.Api.Contracts.Container;
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Infrastructure.Configuration.Interfaces
{
    public interface IConfigDataDecryptor
    {
        Result<ItemContainerKeys> DecryptContainerKey(ContainerGuids guids, UnlockedKeyChain oldKeyChain, ContainerConfigAndShareListItems remoteConfigData);
        Result<ContainerGuids[]> DecryptContainerGuids(IList<EncryptedContainerGuids> containerGuids, UnlockedKeyChain oldKeyChain);
    }
}
