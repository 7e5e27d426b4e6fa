/*
 * Contract that turns a VaultItem into its decrypted locker definition or its decrypted file tree,
 * both asynchronously.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.VaultManager.Models.Values;

namespace EvriLix.VaultManager.Contracts;

internal interface IValueDecryptor
{
    public Task<DecryptedLockerDefinition> GetFolderValue(VaultItem item);

    public Task<DecryptedLockerFileTree> GetFileList(VaultItem item);
}
